/*
 * Runs CAB50 as its own program. Main reads the app settings and the OracleDB connection string.
 * It puts them, with a report-service client and an empty DataSet, into the parameter dictionary
 * and hands that dictionary to CAB50.SetUp. Only after that does it show the document as the
 * content of a window titled with the document's name.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.OracleClient;
using System.IO;
using System.Windows;

namespace WPFExcelReport
{
    /// <summary>
    /// The start: builds the parameters that the host hands a report document, sets up CAB50
    /// and shows it in a window.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            string excelFile = ConfigurationManager.AppSettings["ExcelFile"];
            Dictionary<string, Object> dicParamater = new Dictionary<string, Object>();
            dicParamater["OracleDB"] = new OracleConnection(ConfigurationManager.ConnectionStrings["OracleDB"].ConnectionString);
            dicParamater["proxy"] = new IntexReptServBLClient();
            dicParamater["dsParamaters"] = new DataSet();
            dicParamater["Company"] = ConfigurationManager.AppSettings["Company"];
            // An empty or missing ExcelFile setting falls back to CAB50.xls beside the executable.
            dicParamater["ExcelFile"] = string.IsNullOrEmpty(excelFile)
                ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CAB50.xls") : excelFile;

            CAB50 document = new CAB50();
            document.SetUp(dicParamater);
            new App().Run(new Window { Title = document.Name, Content = document });
        }
    }
}
