/*
 * Lists open production order positions and shows the chosen position's routing, materials, yarns
 * and comments, then hands the row to an Excel report. SetUp must run before the window loads,
 * because it supplies the Oracle connection, the proxy and m_Data. Window_Loaded first creates
 * empty table shapes in setUI, then fills ABPOS. Each row selection replaces setUI with copies
 * that m_Data returns, adding the related tables. Every query goes through m_Data.Connect2Proxy,
 * which returns a DataSet.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Data.OleDb;
using System.Data.OracleClient;
using ReflectionStudio.Components.UserControls;
using System.Diagnostics;
using ReflectionStudio.Core.Events;

namespace WPFExcelReport
{
    public partial class CAB50 : DocumentBase
    {
        #region property
        public OracleCommand orlReadCommand = new OracleCommand();
        public OracleConnection OracleDB;
        public IntexReptServBLClient proxy;
        private Dictionary<string, Object> dicParamater;
        public DataSet dsResult;
        public DataSet setUI = new DataSet();
        CAB50Data m_Data;
        CAB50Data m_ReportData;
        public DataRow dwABPOS;
        public DataRow dwABKOPF;
        public DataSet dsParamaters;
        string OrderNumber = "";

        #endregion
        #region function
        public CAB50()
        {
            InitializeComponent();
            this.Name = "网络纱线生产单";
        }
        /// <summary>
        /// Init Data  for parameter paasing
        /// </summary>
        public override void SetUp(Dictionary<string, Object> dicParamater)
        {
            // These keys are written into the caller's dictionary before base.SetUp receives it.
            dicParamater["blBuildCellMastrix"] = true;
            dicParamater["DocType"] = "CYARN";

            base.SetUp(dicParamater);
            InitializeComponent();
            this.dicParamater = dicParamater;
            // The dictionary indexer throws if a key is missing, and each cast throws if the
            // stored value has another type.
            OracleDB = (OracleConnection)dicParamater["OracleDB"];
            dsParamaters = (DataSet)dicParamater["dsParamaters"];
            proxy = (IntexReptServBLClient)dicParamater["proxy"];


            orlReadCommand = OracleDB.CreateCommand();
            orlReadCommand.Parameters.Add("OrdNum", OracleType.NVarChar).Value = "";

            // Window_Loaded and the selection handlers all call m_Data, so they depend on this
            // assignment having been made.
            m_Data = new CAB50Data();
            m_Data.OracleDB = OracleDB;
            m_Data.proxy = proxy;
        }

        /// <summary>
        /// Window_Loaded:
        /// 1. Load Runtime Data Table 
        /// 2. Query for RuntimeData
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // This runs first so that setUI already holds the ABPOS and GAAUF tables when the
                // real rows are merged in by name.
                InitDataBinding();
                //从生产单抬头档AB50中获取生产单号
                orlReadCommand = OracleDB.CreateCommand();
                // Selects 'GP' positions whose ABPERLKZ is not 'J' and whose ABPAUFKRS starts with
                // 'C'. WEI is ABPSOLLMENGE5 divided by 100, so 12500 becomes 125. The empty
                // literal columns are placeholders; LoadComments fills COMMENTS and REMARK later.
                orlReadCommand.CommandText = "SELECT Distinct ABPAUFKRS ,ABPAUFLFD,ABPAUFPOS,ABPART,ABPVAR, ABPSOLLMENGE5/100 AS WEI,ABPFARBE,ABPSTARTDAT,ABPENDDAT,'' as COMMENTS,'' as FACTORY,ABPLTVORL,  '' as USAGE,'' as FABRIC ,'' AS REMARK, '' as SBORDER,'' AS DIORDER ,'' AS ADDR FROM INTEX.ABPOS WHERE  ABPAUFART='GP' AND ABPERLKZ <>'J' AND ABPAUFKRS LIKE 'C%' ";
                dsResult = m_Data.Connect2Proxy(orlReadCommand);
                //解决Oracle中文编码问题
                if (dsResult.Tables.Count > 0)
                {
                    // The rename lets Merge add these rows to setUI's existing ABPOS table.
                    dsResult.Tables[0].TableName = "ABPOS";
                    Byte[] buff;
                    string strTemp;
                    foreach (DataRow dr in dsResult.Tables["ABPOS"].Rows)
                    {
                        // Each ISO-8859-1 character maps to one byte, which recovers the raw bytes
                        // of the trimmed text so they can be read again as GB2312.
                        buff = Encoding.GetEncoding("ISO-8859-1").GetBytes(dr["ABPLTVORL"].ToString().Trim());
                        strTemp = Encoding.GetEncoding("gb2312").GetString(buff);
                        dr["ABPLTVORL"] = strTemp;
                    }
                }
                setUI.Merge(dsResult);
                // Marks all merged rows as Unchanged.
                setUI.AcceptChanges();
                
                this.DataContext = setUI;
            }
            catch (Exception exc)
            {
                // Errors are only logged, so the window stays open with whatever data had loaded.
                Tracer.Error(exc.StackTrace, exc);
            }

        }
        private void InitDataBinding()
        {
            setUI.Tables.Add("ABPOS");
            setUI.Tables.Add("GAAUF");
            //用于界面上查看生产单从表ABPOS的结构
            orlReadCommand = OracleDB.CreateCommand();
            // The query returns no rows, only columns. It selects ABPSOLLMENGE5 where the load
            // query selects WEI, so after both merges the table holds both columns.
            orlReadCommand.CommandText = "SELECT Distinct ABPAUFKRS ,ABPAUFLFD,ABPAUFPOS,ABPART,ABPVAR, ABPSOLLMENGE5,ABPFARBE,ABPSTARTDAT,ABPENDDAT,'' as COMMENTS,'' as FACTORY,ABPLTVORL,  '' as USAGE,'' as FABRIC ,'' AS REMARK, '' as SBORDER,'' AS DIORDER ,'' AS ADDR  FROM INTEX.ABPOS WHERE  RowNum<1";
            dsResult = m_Data.Connect2Proxy(orlReadCommand);
            if (dsResult.Tables.Count > 0)
            {
                dsResult.Tables[0].TableName = "ABPOS";
                setUI.Merge(dsResult);
            }
 
            //用于界面上查看纱支结构
            orlReadCommand.CommandText = "SELECT DISTINCT GAART, GAVAR,GAFARBE,GAKG1,GAKG3 FROM INTEX.GAAUF WHERE RowNum<1";
            dsResult = m_Data.Connect2Proxy(orlReadCommand);
            if (dsResult.Tables.Count > 0)
            {
                dsResult.Tables[0].TableName = "GAAUF";
                setUI.Merge(dsResult);
            }
                       
            setUI.AcceptChanges();
            ABPOSDataGrid.DataContext = setUI;
        }
        /// <summary>
        /// depend on the content of selected Row
        /// </summary>
        private void MainDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A pure deselection adds no items, so dwABPOS keeps the previously selected row.
                if (e.AddedItems.Count == 0) return;
                // A non-DataRowView item gives null here, and the next line then throws into the
                // catch below.
                DataRowView row = e.AddedItems[0] as DataRowView;
                dwABPOS = row.Row;
                // Each Reload call replaces setUI with the dataset that m_Data returns.
                ReloadABFOLGE(dwABPOS);
                ReloadABAUFM(dwABPOS);
                LoadComments(dwABPOS);
            }
            catch (Exception exc)
            {
                Tracer.Error(exc.StackTrace, exc);
            }
        }
        /// <summary>
        /// Load Comments after one ABPOS row is selected
        /// </summary>
        private void LoadComments(DataRow dwABPOS)
        {
            try
            {
                txtABPAUFKRS.Text = dwABPOS["ABPAUFKRS"].ToString();
                txtABPAUFLFD.Text = dwABPOS["ABPAUFLFD"].ToString();
                // The order key is the two fields concatenated as text, so "C1" and "234" give
                // "C1234".
                OrderNumber = dwABPOS["ABPAUFKRS"].ToString() + dwABPOS["ABPAUFLFD"].ToString();


                // Comments use type "AB3" keyed by order. Remarks use "ABP" keyed by order plus
                // position, and both are written into the selected row.
                dwABPOS["COMMENTS"] = m_Data.GetCommentsFromTXTIND("AB3", OrderNumber);

                dwABPOS["REMARK"] = m_Data.GetCommentsFromTXTIND("ABP", OrderNumber + dwABPOS["ABPAUFPOS"].ToString());
                Tracer.Speak("注意：" + dwABPOS["REMARK"].ToString());


                // GAAUF loads last, so it loads only if the comment lookups did not throw.
                ReloadGAAUF(dwABPOS);

            }
            catch (Exception exc)
            {
                Tracer.Error(exc.StackTrace, exc);
            }

        }
        private void ReloadABFOLGE(DataRow dwABPOS)
        {
            setUI = m_Data.GetABFOLGE(setUI, dwABPOS);
        }
        private void ReloadABAUFM(DataRow dwABPOS)
        {
            setUI = m_Data.GetABAUFM(setUI, dwABPOS);
        }
        private void ReloadGAAUF(DataRow dwABPOS)
        {
            setUI = m_Data.GetGAAUF(setUI, dwABPOS);
            // Only the yarn list is rebound to the replaced setUI here.
            listGAAUF.DataContext = setUI;
        }

        private void btnQuery_Click(object sender, EventArgs e)
        {
            // Without a selected row there is nothing to report.
            if (dwABPOS == null) return;
            //FromData Data Set
            DataSet dsXL = new DataSet();
            dsXL = m_Data.BuildAB50Data(dsXL, dwABPOS);

            // These keys are written into the shared dictionary, so they persist for later clicks
            // and for anything else that holds it.
            dicParamater["ABPAUFKRS"] = dwABPOS["ABPAUFKRS"].ToString();
            dicParamater["ABPAUFLFD"] = dwABPOS["ABPAUFLFD"].ToString();
            // The report data object is created after the keys are set, so its constructor sees
            // the current order.
            m_ReportData = new CAB50Data(dicParamater);
            m_ReportData.OracleDB = OracleDB;
            m_ReportData.proxy = proxy;

            CAB50Report myExcelReport = new CAB50Report(dicParamater);
            myExcelReport.dsSource = dsXL;
            myExcelReport.exAgent = m_ReportData.exAgent;
            // "EXCEL" is passed as the output mode for the report built from dsXL.
            myExcelReport.GetAB50Report("EXCEL");
        }
        #endregion

    }
}
