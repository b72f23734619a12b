using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Linq;
using System.Text;
using ReflectionStudio.Core.Utility;

namespace WPFExcelReport
{
    /// <summary>
    /// The base of the report data classes: the queries go through the report service (proxy),
    /// and the results are gathered into DataSets.
    /// </summary>
    public class BaseFunction
    {
        public OracleConnection OracleDB;
        public IntexReptServBLClient proxy;
        public OracleCommand orlReadCommand;
        public DataSet dsResult;
        public ExcelAgent exAgent;

        public BaseFunction()
        {
        }

        public BaseFunction(Dictionary<string, object> DicGlobalPara)
        {
            exAgent = new ExcelAgent();
        }

        /// <summary>
        /// Hands the command's text and parameters to the report service; the result is the first
        /// table of the DataSet that comes back.
        /// </summary>
        public DataSet Connect2Proxy(OracleCommand command)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            foreach (OracleParameter parameter in command.Parameters)
            {
                parameters[parameter.ParameterName] = parameter.Value;
            }
            return proxy.GetDataSet(command.CommandText, parameters);
        }

        public void DivideBy100(DataTable table, Queue columns)
        {
            foreach (DataRow dr in table.Rows)
            {
                foreach (string column in columns)
                {
                    dr[column] = Convert.ToDecimal(dr[column]) / 100;
                }
            }
        }

        /// <summary>
        /// Copies the rows of table into the DataSet's table of the same name, which is added when
        /// missing.
        /// </summary>
        public DataSet ImportDataTable(DataSet dsTarget, DataTable table)
        {
            dsTarget.Merge(table);
            return dsTarget;
        }

        /// <summary>
        /// The text lines of TXTIND for a comment type ("AB3" order header, "ABP" position) and
        /// key, in line order, joined with newlines; "" when there are none.
        /// </summary>
        public string GetCommentsFromTXTIND(string type, string key)
        {
            orlReadCommand = OracleDB.CreateCommand();
            orlReadCommand.CommandText = "SELECT TXTITEXT FROM INTEX.TXTIND WHERE TXTIART = :TXTIART AND TXTIKEY = :TXTIKEY ORDER BY TXTIPOS";
            orlReadCommand.Parameters.Add("TXTIART", OracleType.NVarChar).Value = type;
            orlReadCommand.Parameters.Add("TXTIKEY", OracleType.NVarChar).Value = key;
            dsResult = Connect2Proxy(orlReadCommand);
            // The text arrives as GB2312 bytes read as Latin-1 characters.
            return string.Join("\n", dsResult.Tables[0].Rows.Cast<DataRow>().Select(dr =>
                Encoding.GetEncoding("gb2312").GetString(Encoding.GetEncoding("ISO-8859-1").GetBytes(dr[0].ToString().Trim()))));
        }
    }
}
