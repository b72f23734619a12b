/*
 * Fills an Excel template sheet with one order's header and line data from the dsSource tables,
 * then saves and closes the workbook. The constructor takes the order keys, company and template
 * path from a parameter dictionary. GetAB50Report is the entry point: it opens the template,
 * copies the CYarn sheet to a sheet named after the order, writes date and page cells, then calls
 * FillInOrderHead and FillInOrderPos. Both fill methods write named cells through exAgent and
 * share the CellName and CellValue fields as scratch state. Line cells carry a row-number suffix,
 * and allocation cells add a second suffix for each matching GAAUF1 row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Linq;
using System.Windows;
using ReflectionStudio.Core.Events;
using ReflectionStudio.Core.Utility;


namespace WPFExcelReport
{
    /// <summary>
    /// Uses the inherited exAgent and dsSource, and expects dsSource to hold ABKOPF, ABPOS and
    /// GAAUF1 tables when GetAB50Report runs.
    /// </summary>
    class CAB50Report : BaseReport 
    {
        public OracleConnection OracleDB;
        public OracleCommand orlReadCommand = new OracleCommand();
        public IntexReptServBLClient proxy;
        private Dictionary<string , Object> dicParamater;
        public DataSet setUI = new DataSet();
        public DataSet dsResult;
        private string ABPAUFKRS;
        private string ABPAUFLFD;
        private string DocType;
        private string strCompany;
        private string strExcelFile;
        /// <summary>
        /// Scratch fields reused by every write; each step sets both just before SetCellValue, so
        /// their values between calls carry no meaning.
        /// </summary>
        private string CellName = "";
        private string CellValue = "";

        public CAB50Report()
            : base()
        {

        }

        /// <summary>
        /// base(dicParamater) runs before these reads; a key whose value is null makes ToString
        /// throw NullReferenceException.
        /// </summary>
        public CAB50Report(Dictionary < string , Object> dicParamater) : base(dicParamater)
        {
            // All five keys must be present, or the indexer throws.
            ABPAUFKRS = dicParamater["ABPAUFKRS"].ToString().Trim();
            ABPAUFLFD = dicParamater["ABPAUFLFD"].ToString().Trim();
            DocType = dicParamater["DocType"].ToString().Trim();
            strCompany = dicParamater["Company"].ToString().Trim();
            strExcelFile = dicParamater["ExcelFile"].ToString().Trim();
        }

        private void FillInOrderHead(DataTable dtSource)
        {
            try
            {
                // Every row writes the same named cells, so with several ABKOPF rows the last
                // row's values are the ones left.
                foreach (DataRow dw in dtSource.Rows)
                {
                    CellName = "STAFF";
                    CellValue = dw["HRNNAME"].ToString().Trim();
                    exAgent.SetCellValue(CellName, CellValue, true ); 

                    CellName = "TEL";
                    CellValue = dw["HRDTELH"].ToString().Trim();
                    exAgent.SetCellValue(CellName, CellValue, true ); 

                    CellName = "FAX";
                    CellValue = dw["HRDFAX"].ToString().Trim();
                    exAgent.SetCellValue(CellName, CellValue, true ); 

                    CellName = "ORDERDATE";
                    CellValue = dw["ABKAEDAT"].ToString().Trim();
                    exAgent.SetCellValue(CellName, CellValue, true ); 

                    CellName = "COMMENTS";
                    // Unlike the other header fields, newlines and every space are removed here,
                    // not just the ends trimmed.
                    CellValue = dw["COMMENTS"].ToString().Replace("\n", "").Replace(" ", "");
                    exAgent.SetCellValue(CellName, CellValue, true ); 
                }
            }
            catch (Exception e)
            {
                // A failure is logged, and the header cells not yet written stay empty;
                // GetAB50Report still goes on to FillInOrderPos.
                Tracer.Error(e.StackTrace, e);
            }
        }
        /// <summary>
        /// 明细行项目内容
        /// </summary>
        private void FillInOrderPos(DataTable dtSource) 
        {
            try
            {
                string ORDER = "ORDER";
                string CYARN = "CYARN";
                string QTYKG = "QTYKG";
                string CYARNDES = "CYARNDES";
                string FACTORY = "FACTORY";
                string ADDR = "ADDR";
                string FARBIC = "FARBIC";
                string YARN = "YARN";
                string REQQTY = "REQQTY";
                string SBORDER = "SBORDER";
                string DIORDER = "DIORDER";
                string PRICE = "PRICE" ;
                string YSP = "YSP";

                // i is the 1-based line counter that drives the row suffix of every cell name
                // below.
                int i = 0;
                string LineSuffix = "00";

                foreach (DataRow dwSource in dtSource.Rows)
                {
                    i++;
                    // For the third row, "003" and length 2 go to Right, and the result becomes
                    // the suffix shared by all of that row's cells.
                    LineSuffix = Right( "00" + i.ToString() , 2);
                    CellName = ORDER + LineSuffix;
                    // The order reference joins untrimmed ABPAUFKRS, FLFD and FPOS with hyphens,
                    // so values K, 1 and 2 give K-1-2.
                    CellValue = dwSource["ABPAUFKRS"].ToString() + "-" + dwSource["FLFD"].ToString() + "-" + dwSource["FPOS"].ToString();
                    exAgent.SetCellValue(CellName, CellValue, true); 

                    //纱支
                    CellName = CYARN + LineSuffix;
                    CellValue = dwSource["ABPART"].ToString().Trim() + "/" + dwSource["ABPVAR"].ToString().Trim() + "/" + dwSource["ABPFARBE"].ToString().Trim();
                    exAgent.SetCellValue(CellName, CellValue, true); 

                    //重量
                    CellName = QTYKG + LineSuffix;
                    CellValue = dwSource["WEI"].ToString();
                    exAgent.SetCellValue(CellName, CellValue, true); 

                    //品名
                    CellName = CYARNDES + LineSuffix;
                    CellValue = dwSource["GSGARNBEZ"].ToString().Trim();
                    exAgent.SetCellValue(CellName, CellValue, true); 

                    //工厂
                    CellName = FACTORY + LineSuffix;
                    CellValue = dwSource["FACTORY"].ToString();
                    exAgent.SetCellValue(CellName, CellValue, true);

                    //面料
                    CellName = FARBIC + LineSuffix;
                    CellValue = dwSource["FABRIC"].ToString().Trim();
                    exAgent.SetCellValue(CellName, CellValue, true);

                    //单价
                    CellName = PRICE + LineSuffix;
                    CellValue = dwSource["PRICE"].ToString().Trim();
                    exAgent.SetCellValue(CellName, CellValue, true);

                    //地址
                    if (dwSource["ADDR"].ToString().Trim() == "")
                    {
                        // An ADDR that is empty or only whitespace falls back to a fixed default
                        // text; otherwise the trimmed address is written.
                        CellName = ADDR + LineSuffix;
                        CellValue = "明川仓库";
                        exAgent.SetCellValue(CellName, CellValue, true);
                    }
                    else
                    {
                        CellName = ADDR + LineSuffix;
                        CellValue = dwSource["ADDR"].ToString().Trim();
                        exAgent.SetCellValue(CellName, CellValue, true);
                    }

                    //SB订单号
                    CellName = SBORDER + LineSuffix;
                    CellValue = dwSource["SBORDER"].ToString().Trim();
                    exAgent.SetCellValue(CellName, CellValue, true);

                    //DI号
                    CellName = DIORDER + LineSuffix;
                    CellValue = dwSource["DIORDER"].ToString().Trim();
                    exAgent.SetCellValue(CellName, CellValue, true);

                    // j restarts at zero for each line, so allocation numbering starts over on
                    // every line.
                    int j = 0;
                    string AllocationSuffix = "00";
                    
                    // Allocations are the GAAUF1 rows whose GAAUFKRS, GAAUFLFD and GAAUFPOS equal
                    // this line's ABPAUFKRS, ABPAUFLFD and ABPAUFPOS as strings; a line with no
                    // match writes no YARN, REQQTY or YSP cells.
                    foreach (DataRow dwGAAUF in dsSource.Tables["GAAUF1"].AsEnumerable().Where(dwGAAUF => dwGAAUF.Field <string>("GAAUFKRS") == dwSource["ABPAUFKRS"].ToString() && dwGAAUF.Field<string>("GAAUFLFD") == dwSource["ABPAUFLFD"].ToString() && dwGAAUF.Field<string>("GAAUFPOS") == dwSource["ABPAUFPOS"].ToString() ))
                    {
                        j++;
                        AllocationSuffix = Right( "00" + j.ToString() , 2);

                        //纱支
                        CellName = YARN + LineSuffix + AllocationSuffix;
                        CellValue = dwGAAUF["GAART"].ToString().Trim() + "/" + dwGAAUF["GAVAR"].ToString().Trim() + "/" + dwGAAUF["GAFARBE"].ToString().Trim() ;
                        exAgent.SetCellValue(CellName, CellValue, true); 

                        //数量
                        CellName = REQQTY + LineSuffix + AllocationSuffix;
                        CellValue = dwGAAUF["GAKG1"].ToString();
                        exAgent.SetCellValue(CellName, CellValue, true); 
   
                        //预定赛皇号
                        CellName = YSP + LineSuffix + AllocationSuffix;
                        CellValue = dwGAAUF["SPPART"].ToString();
                        exAgent.SetCellValue(CellName, CellValue, true); 
                    }
                } 

            }
            catch (Exception e)
            {
                // An exception stops every remaining line and allocation, and is only logged.
                Tracer.Error(e.StackTrace, e);
            }
        }
        /// <summary>
        /// Only fileType "EXCEL" opens the template and fills it; any other value goes straight to
        /// the save-and-close step below.
        /// </summary>
        public void GetAB50Report(string fileType)
        {
            string Value = "";
            string SaveAsXLSFile = "";
            string InsSheetName = "";
            string OriginalExcelSheet = "CYarn";

            switch (fileType)
            {
                case "EXCEL":

                    exAgent.Open(strExcelFile);
                    exAgent.Company = strCompany;
                    exAgent.strExcelFile = strExcelFile;

                    // The output path and sheet name come from the trimmed order keys; keys AB and
                    // 123 give C:\intex.w\Report\AB123.xls and sheet AB_123.
                    SaveAsXLSFile = "C:\\intex.w\\Report\\" + ABPAUFKRS + ABPAUFLFD + ".xls";
                    InsSheetName = ABPAUFKRS + "_" + ABPAUFLFD;

                    // Called before any cell write, so every SetCellValue below comes after the
                    // CYarn sheet has been copied to the new sheet.
                    exAgent.CreateNewSheet(SaveAsXLSFile, OriginalExcelSheet, InsSheetName, "", "");

                    CellName = "PrintDate";
                    // PrintDate and SENDINGDATE both get today's date in the current culture's
                    // short format.
                    Value = DateTime.Today.ToShortDateString();
                    exAgent.SetCellValue(CellName, Value, true ); 

                    CellName = "SENDINGDATE";
                    Value = DateTime.Today.ToShortDateString();
                    exAgent.SetCellValue(CellName, Value, true);

                    CellName = "PageNum";
                    Value = "1";
                    exAgent.SetCellValue(CellName, Value, true ); 



                    // The header is filled before the lines, and each method catches its own
                    // exceptions, so a header failure does not stop the lines from being filled.
                    FillInOrderHead(dsSource.Tables["ABKOPF"]);
                    FillInOrderPos(dsSource.Tables["ABPOS"]);

                    break;

            }

            // Runs after the switch, whatever the fileType was.
            if (exAgent != null)
            {
                exAgent.Save("");
                exAgent.Close();
            }
 
        }
    }
}
