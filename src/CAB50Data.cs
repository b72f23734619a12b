/*
 * Collects data for one ABPAUFKRS/ABPAUFLFD key into a caller-supplied DataSet. BuildAB50Data
 * reads the ABKOPF row, every qualifying ABPOS row of the series and the series' GAAUF lines, and
 * imports each set as a named table. Every query is built on the inherited orlReadCommand and sent
 * through Connect2Proxy, and its result lands in the shared dsResult field, so each call
 * overwrites the one before. ABPOS rows are filled in place: GetABAUFM follows ABAUFM links by the
 * ABPWAKZ flag to build DIORDER, FABRIC, SBORDER and ADDR, GetABFOLGE sets FACTORY, and comment
 * text comes from GetCommentsFromTXTIND. Text columns are re-decoded from ISO-8859-1 bytes as
 * GB2312, and each step catches and logs its own exceptions through Tracer.
 */
using System;
using System.Data.OracleClient;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using ReflectionStudio.Core.Events;

namespace WPFExcelReport
{
    /// <summary>
    /// Builds on BaseFunction. Every method here relies on its inherited members OracleDB,
    /// orlReadCommand, dsResult, Connect2Proxy, ImportDataTable, DivideBy100 and
    /// GetCommentsFromTXTIND. The class declares no fields of its own, so all state between calls
    /// lives in those inherited members.
    /// </summary>
    public class CAB50Data : BaseFunction
    {
        public CAB50Data()
            : base()
        {
        }

        /// <summary>
        /// Hands the global parameter dictionary straight to the BaseFunction constructor and
        /// stores nothing itself.
        /// </summary>
        public CAB50Data(Dictionary<string, object> DicGlobalPara)
            : base(DicGlobalPara)
        {
        }


        /// <summary>
        /// Reads the GAAUF lines with GASA '713' for exactly one position, keyed by ABPAUFKRS,
        /// ABPAUFLFD and ABPAUFPOS of dwABPOS, and places them in dsTarget as table GAAUF.
        /// GetGAAUF1 runs the same query without the position filter.
        /// </summary>
        public DataSet GetGAAUF(DataSet dsTarget, DataRow dwABPOS)
        {
            // Used both to rename the returned table and to find and clear the matching table in
            // dsTarget.
            String ListName = "GAAUF";

            try
            {
                orlReadCommand = OracleDB.CreateCommand();
                // ZUTEI is outer-joined on all seven key columns, so a line with no ZUTEI rows
                // still comes back, with SPPART null. STRAGG(DISTINCT ZUSPPART) over the partition
                // gathers the distinct ZUSPPART values of each line into SPPART. SELECT DISTINCT
                // then folds the one-row-per-ZUTEI-match result back to one row per line; for
                // example, two ZUTEI rows with parts A and B give a single line whose SPPART holds
                // both.
                orlReadCommand.CommandText = "SELECT DISTINCT " +
                                              "GAAUFKRS,GAAUFLFD,GAAUFPOS,GAART, GAVAR,GAFARBE,GAKG1,GAKG3, " +
                                              " STRAGG(DISTINCT B.ZUSPPART) OVER( PARTITION BY GAAUFKRS,GAAUFLFD,GAAUFPOS,GAART, GAVAR,GAFARBE,GAKG1,GAKG3) AS SPPART " +
                                              " FROM INTEX.GAAUF A,ZUTEI B WHERE  A.GAMANDANT = B.ZUMANDANT(+) AND A.GAAUFKRS = B.ZUAUFKRS(+) " +
                                              " AND A.GAART = B.ZUART(+) AND A.GAVAR = B.ZUVAR(+) AND A.GAFARBE = B.ZUFARBE(+) " +
                                              " AND A.GAAUFLFD = B.ZUAUFLFD(+) AND A.GAAUFPOS = B.ZUAUFPOS(+) " +
                                              " AND GASA = '713' " +
                                              " AND GAAUFKRS = :GAAUFKRS AND GAAUFLFD=:GAAUFLFD AND GAAUFPOS=:GAAUFPOS";

                // Values are bound as NVarChar from the row's ToString(), untrimmed. The row must
                // therefore carry the ABP column names, even though the query filters on GA
                // columns.
                orlReadCommand.Parameters.Add("GAAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                orlReadCommand.Parameters.Add("GAAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                orlReadCommand.Parameters.Add("GAAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();

                // The result is stored in the shared dsResult field, which any later query in this
                // class replaces.
                dsResult = Connect2Proxy(orlReadCommand);

                // The rename and column adjustment run only when a table came back. An empty table
                // still passes this check and simply has no rows to change.
                if (dsResult.Tables.Count > 0)
                {
                    //转换表名为结果集表名
                    dsResult.Tables[0].TableName = ListName;

                    // Names of the columns handed to DivideBy100; only GAKG1 and GAKG3 are listed.
                    Queue NumeralColumns = new Queue();
                    NumeralColumns.Enqueue("GAKG1");
                    NumeralColumns.Enqueue("GAKG3");

                    DivideBy100(dsResult.Tables[ListName], NumeralColumns);
                    // AcceptChanges makes the adjusted values the rows' original state, so they no
                    // longer count as pending modifications.
                    dsResult.AcceptChanges();
                }

                // For each returned table, any GAAUF rows already in dsTarget are cleared before
                // ImportDataTable is given the new table.
                foreach (DataTable dt in dsResult.Tables)
                {
                    if (dsTarget.Tables.Contains(ListName))
                    {
                        dsTarget.Tables[ListName].Clear();
                    }

                    dsTarget = ImportDataTable(dsTarget, dt);
                }
                // Runs after all imports, so every table in dsTarget ends with no pending row
                // changes.
                dsTarget.AcceptChanges();
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing key column in dwABPOS, is only logged, and
                // dsTarget is returned in whatever state it had reached.
                Tracer.Error(ex.StackTrace, ex);
            }
            return dsTarget;
        }

        /// <summary>
        /// Series-wide variant of GetGAAUF. The filter stops at GAAUFKRS and GAAUFLFD, so lines of
        /// every position in the series are returned, in a table named GAAUF1; BuildAB50Data calls
        /// this variant.
        /// </summary>
        public DataSet GetGAAUF1(DataSet dsTarget, DataRow dwABPOS)
        {
            String ListName = "GAAUF1";

            try
            {
                orlReadCommand = OracleDB.CreateCommand();
                // Same join and SPPART aggregation as in GetGAAUF, with only the GAAUFPOS
                // condition left out.
                orlReadCommand.CommandText = "SELECT DISTINCT " +
                                              "GAAUFKRS,GAAUFLFD,GAAUFPOS,GAART, GAVAR,GAFARBE,GAKG1,GAKG3, " +
                                              " STRAGG(DISTINCT B.ZUSPPART) OVER( PARTITION BY GAAUFKRS,GAAUFLFD,GAAUFPOS,GAART, GAVAR,GAFARBE,GAKG1,GAKG3) AS SPPART " +
                                              " FROM INTEX.GAAUF A,ZUTEI B WHERE  A.GAMANDANT = B.ZUMANDANT(+) AND A.GAAUFKRS = B.ZUAUFKRS(+) " +
                                              " AND A.GAART = B.ZUART(+) AND A.GAVAR = B.ZUVAR(+) AND A.GAFARBE = B.ZUFARBE(+) " +
                                              " AND A.GAAUFLFD = B.ZUAUFLFD(+) AND A.GAAUFPOS = B.ZUAUFPOS(+) " +
                                              " AND GASA = '713'" +
                                              " AND GAAUFKRS = :GAAUFKRS AND GAAUFLFD=:GAAUFLFD ";

                // Only two parameters are bound, matching the two placeholders left in the text;
                // ABPAUFPOS of dwABPOS is not read here.
                orlReadCommand.Parameters.Add("GAAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                orlReadCommand.Parameters.Add("GAAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();

                dsResult = Connect2Proxy(orlReadCommand);

                if (dsResult.Tables.Count > 0)
                {
                    //转换表名为结果集表名
                    dsResult.Tables[0].TableName = ListName;

                    Queue NumeralColumns = new Queue();
                    NumeralColumns.Enqueue("GAKG1");
                    NumeralColumns.Enqueue("GAKG3");

                    // Applies the same GAKG1/GAKG3 adjustment as GetGAAUF, now to the table
                    // renamed GAAUF1.
                    DivideBy100(dsResult.Tables[ListName], NumeralColumns);
                    dsResult.AcceptChanges();
                }

                foreach (DataTable dt in dsResult.Tables)
                {
                    // Rows already held in dsTarget's GAAUF1 table are cleared before the new
                    // series' lines are imported.
                    if (dsTarget.Tables.Contains(ListName))
                    {
                        dsTarget.Tables[ListName].Clear();
                    }

                    dsTarget = ImportDataTable(dsTarget, dt);
                }
                dsTarget.AcceptChanges();
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return dsTarget;
        }

        /// <summary>
        /// Looks up the LIEFDAT name of one ABPOS row through ABFOLGE and writes it into
        /// dwABPOS["FACTORY"]. Unlike the other readers, it never imports anything into dsTarget,
        /// which is returned untouched.
        /// </summary>
        public DataSet GetABFOLGE(DataSet dsTarget, DataRow dwABPOS)
        {
            String ListName = "ABFOLGE";

            try
            {
                orlReadCommand = OracleDB.CreateCommand();
                // ListName doubles as the table name in the FROM clause. Rows whose ABFLIEFNR is
                // blank after trimming are excluded, and DISTINCT leaves one row per distinct
                // ABFLIEFNR/LSNAME1 pair.
                orlReadCommand.CommandText = "SELECT distinct ABFAUFKRS,ABFAUFLFD,ABFAUFPOS,ABFLIEFNR" +
                                             ",trim(LSNAME1) as LSNAME1 " +
                                             "  FROM INTEX." + ListName + " , INTEX.LIEFDAT" +
                                             " WHERE  ABFMANDANT = LSMANDANT " +
                                             " AND ABFLIEFNR = LSLIEFNR" +
                                             " AND TRIM(ABFLIEFNR) IS NOT NULL AND " +
                                             " ABFAUFKRS = :ABFAUFKRS AND ABFAUFLFD=:ABFAUFLFD AND ABFAUFPOS=:ABFAUFPOS";

                orlReadCommand.Parameters.Add("ABFAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                orlReadCommand.Parameters.Add("ABFAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                orlReadCommand.Parameters.Add("ABFAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();

                dsResult = Connect2Proxy(orlReadCommand);

                if (dsResult.Tables.Count > 0)
                {
                    //转换表名为结果集表名
                    dsResult.Tables[0].TableName = ListName;
                }

                // Every column of every row is rewritten. The string is trimmed, its characters
                // are turned into bytes one-to-one by ISO-8859-1, and those bytes are decoded as
                // GB2312, which recovers Chinese text that arrived as single-byte characters.
                foreach (DataRow dr in dsResult.Tables[ListName].Rows)
                {
                    foreach (DataColumn dc in dsResult.Tables[ListName].Columns)
                    {
                        Byte[] bytes = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(dr[dc.ColumnName].ToString().Trim());
                        String temp = System.Text.Encoding.GetEncoding("gb2312").GetString(bytes);
                        dr[dc.ColumnName] = temp;
                        // The column has already been decoded when this check runs, so FACTORY
                        // receives the decoded name. If several rows come back, each one
                        // overwrites FACTORY, and the last row read wins.
                        if (dc.ColumnName == "LSNAME1")
                        {
                            dwABPOS["FACTORY"] = dr["LSNAME1"];
                            // Reports the decoded name through Tracer.Speak, prefixed with the
                            // label 网络厂.
                            Tracer.Speak("网络厂：" + temp);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return dsTarget;
        }

        /// <summary>
        /// Builds the ABPOS table for all rows of the series given by ABPAUFKRS and ABPAUFLFD of
        /// dwABPOS. It fills each row through GetABAUFM, GetABFOLGE and GetCommentsFromTXTIND, then
        /// imports the result into dsTarget.
        /// </summary>
        public DataSet GetABPOS(DataSet dsTarget, DataRow dwABPOS)
        {
            String ListName = "ABPOS";

            try
            {
                orlReadCommand = OracleDB.CreateCommand();
                // The inner join keeps only rows with an ABPR entry where ARAFOLGE is '000',
                // limited to keys starting with C, ABPAUFART 'GP' and ABPERLKZ not 'J'; GSDAT and
                // GSCOLOR are outer-joined, so a missing match leaves GSGARNBEZ or GSCBEZ null.
                // WEI rounds ABPSOLLMENGE5/100 (123456 gives 1235), PRICE scales ARWERT by 0.001
                // (12500 gives 12.5), and ORDER BY 3 sorts on the third column, FLFD. The ''
                // columns are null in Oracle and reserve FACTORY, FABRIC, COMMENTS, SBORDER,
                // DIORDER and ADDR for the enrichment steps, which write into them by name.
                orlReadCommand.CommandText = "SELECT Distinct " +
                                              "A.ABPAUFKRS "               /*款号*/
                                              + ",A.ABPAUFLFD"
                                              + ",to_number(abpauflfd) AS FLFD"    /*系列*/
                                              + ",A.ABPAUFPOS"
                                              + ",TO_NUMBER(A.ABPAUFPOS) AS FPOS"  /*色块*/
                                              + ",A.ABPART"
                                              + ",A.ABPVAR"
                                              + ",C.GSGARNBEZ"
                                              + ",D.GSCBEZ"
                                              + ",ROUND(A.ABPSOLLMENGE5/100) AS WEI"/*-- 大货数量*/
                                              + ",A.ABPFARBE"
                                              + ",A.ABPSTARTDAT"  /*开裁日期*/
                                              + ",A.ABPENDDAT"    /*关裁日期*/
                                              + ",A.ABPLTVORL"    /*上线日 */
                                              + ",'' as FACTORY"
                                              + ",'' as FABRIC"
                                              + ",'' as COMMENTS"
                                              + ",'' as SBORDER"
                                              + ",'' AS DIORDER"
                                              + ",'' AS ADDR"
                                              + ",B.ARWERT*0.001 AS PRICE"
                                              + " FROM ABPOS A, ABPR B,GSDAT C,GSCOLOR D " +
                                              "WHERE A.ABPMANDANT = B.ARMANDANT " +
                                              "AND A.ABPAUFKRS = B.ARAUFKRS " +
                                              "AND A.ABPAUFLFD = B.ARAUFLFD " +
                                              "AND A.ABPAUFPOS = B.ARAUFPOS " +
                                              "AND B.ARAFOLGE = '000' " +
                                              "AND A.ABPMANDANT = C.GSMANDANT(+) " +
                                              "AND A.ABPART = C.GSART(+) " +
                                              "AND A.ABPVAR = C.GSVAR(+) " +
                                              "AND A.ABPMANDANT = D.GSCMANDANT(+)  " +
                                              "AND A.ABPART = D.GSCART(+) "
                                              + "AND A.ABPVAR = D.GSCVAR(+) "
                                              + "AND A.ABPFARBE = D.GSCFARBE(+)  "
                                              + "AND A.ABPAUFKRS LIKE 'C%' "
                                              + "AND A.ABPAUFART='GP' "
                                              + "AND A.ABPERLKZ <>'J' "
                                              + "AND ABPAUFKRS = :ABPAUFKRS AND ABPAUFLFD=:ABPAUFLFD "
                                              + " order by 3 ";

                // Only the series key is bound, so every ABPOS row of the series that passes the
                // filters is returned, not just the position in dwABPOS.
                orlReadCommand.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                orlReadCommand.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();

                dsResult = Connect2Proxy(orlReadCommand);

                if (dsResult.Tables.Count > 0)
                {
                    //转换表名为结果集表名
                    dsResult.Tables[0].TableName = ListName;
                }

                // dsResult.Tables is read once when the loop starts, so the nested calls below,
                // which replace dsResult, do not change what this loop walks.
                foreach (DataTable dt in dsResult.Tables)
                {
                    // The table is imported into a fresh DataSet dsT. Enrichment then works on
                    // dsT's ABPOS table rather than on dsResult, which GetABAUFM and GetABFOLGE
                    // reassign on every call.
                    DataSet dsT = new DataSet();
                    dsT = ImportDataTable(dsT, dt);

                    DataTable aDT = dsT.Tables[ListName];

                    //循环订单文件，获取其他信息
                    foreach (DataRow dr in aDT.Rows)
                    {
                        // Both calls receive dsT and the current row. Their useful output is
                        // written into the row's own columns (DIORDER, FABRIC, SBORDER, ADDR,
                        // FACTORY), and each returns dsT unchanged.
                        dsT = GetABAUFM(dsT, dr);
                        dsT = GetABFOLGE(dsT, dr);

                        // The comment key is the three trimmed key parts joined together: 'C100',
                        // '0001' and '002' give 'C1000001002', which is looked up under 'ABP'.
                        String comStr = dr["ABPAUFKRS"].ToString().Trim()
                                            + dr["ABPAUFLFD"].ToString().Trim()
                                            + dr["ABPAUFPOS"].ToString().Trim();

                        // The stored value is whatever GetCommentsFromTXTIND returns, and it is
                        // not decoded in the pass below.
                        dr["COMMENTS"] = GetCommentsFromTXTIND("ABP", comStr);
                    }


                    // Second pass, after all rows are filled. ADDR holds the raw LSNAME1 text
                    // joined by GetABAUFM, and GSGARNBEZ comes straight from the query, so both
                    // get the GB2312 decoding that GetABFOLGE already gave FACTORY. A null ADDR
                    // becomes an empty string here, because DBNull prints as empty.
                    foreach (DataRow dr in dsT.Tables[ListName].Rows)
                    {
                        Byte[] bytes = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(dr["ADDR"].ToString().Trim());
                        String aStr = System.Text.Encoding.GetEncoding("gb2312").GetString(bytes);

                        dr["ADDR"] = aStr;

                        bytes = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(dr["GSGARNBEZ"].ToString().Trim());
                        aStr = System.Text.Encoding.GetEncoding("gb2312").GetString(bytes);

                        dr["GSGARNBEZ"] = aStr;
                    }


                    // Any ABPOS rows already in dsTarget are cleared before the filled table is
                    // imported.
                    if (dsTarget.Tables.Contains(ListName))
                    {
                        dsTarget.Tables[ListName].Clear();
                    }

                    //一次循环只返回一个DataTable表，即ABPOS表
                    //返回该表包含三个部分数据：ABPOS+ABFOLGE+其他部份
                    dsTarget = ImportDataTable(dsTarget, dsT.Tables[ListName]);
                }
                dsTarget.AcceptChanges();
            }
            catch (Exception ex)
            {
                // Exceptions from the nested calls that they do not catch themselves also arrive
                // here; they are logged, and the partly updated dsTarget is returned.
                Tracer.Error(ex.StackTrace, ex);
            }
            return dsTarget;
        }

        /// <summary>
        /// Collects records linked to one ABPOS row through ABAUFM and writes them into dwABPOS as
        /// DIORDER, FABRIC, SBORDER and ADDR. The branch taken for each linked row depends on its
        /// ABPWAKZ flag ('R', 'K' or 'G'), and dsTarget is returned unchanged.
        /// </summary>
        public DataSet GetABAUFM(DataSet dsTarget, DataRow dwABPOS)
        {
            String ListName = "ABAUFM";

            try
            {
                orlReadCommand = OracleDB.CreateCommand();
                // Finds ABAUFM records for the given key (ABAAUF* columns) whose ABAAPOS sorts
                // above '0001' as a string, and joins each to the ABPOS row named by its ABAVKAUF*
                // keys. LIEFDAT is outer-joined, so ADDR is the trimmed LSNAME1 or null. FLFD and
                // FPOS are numeric copies of the key parts, so leading zeros drop out: '0001'
                // becomes 1.
                orlReadCommand.CommandText = "select " +
                                              "a.abaaufkrs,a.abaauflfd,a.abaaufpos," +
                                              "ABPAUFKRS,TO_NUMBER(ABPAUFLFD) AS FLFD," +
                                              "TO_NUMBER(ABPAUFPOS) AS FPOS," +
                                              "ABPAUFLFD,ABPAUFPOS," +
                                              "b.abpwakz,b.ABPART,b.ABPVAR,b.ABPFARBE,'' as SBORDER,'' as " +
                                              "FABRIC,'' AS DIORDER," +
                                              "trim(C.LSNAME1) as ADDR " +
                                              "from abaufm a,abpos b,liefdat c " +
                                              "where a.abamandant = b.abpmandant  and b.ABPMANDANT = c.LSMANDANT(+) " +
                                              "AND b.ABPLIEFNR = c.LSLIEFNR(+) " +
                                              "AND ABAVKAUFKRS=ABPAUFKRS " +
                                              "AND ABAVKAUFLFD=ABPAUFLFD " +
                                              "AND ABAVKAUFPOS=ABPAUFPOS "
                                              + " and ABAAPOS>'0001' AND "
                                              + " ABAAUFKRS = :ABAAUFKRS AND ABAAUFLFD=:ABAAUFLFD AND ABAAUFPOS=:ABAAUFPOS";

                

                orlReadCommand.Parameters.Add("ABAAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                orlReadCommand.Parameters.Add("ABAAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                orlReadCommand.Parameters.Add("ABAAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();

                dsResult = Connect2Proxy(orlReadCommand);

                if (dsResult.Tables.Count > 0)
                {
                    //转换表名为结果集表名
                    dsResult.Tables[0].TableName = ListName;

                    // The accumulators start empty and entries are appended with no separator. Two
                    // 'R' rows C100/0001/0002 and C100/0001/0003 therefore give a DI of
                    // 'C100-1-2C100-1-3'.
                    String SB = "";
                    String FA = "";
                    String DI = "";

                    String ADDR = "";

                    // The row collection is fetched once here. The nested queries that reassign
                    // dsResult inside the loop do not disturb it, so the loop keeps walking the
                    // first query's rows.
                    foreach (DataRow dr in dsResult.Tables[ListName].Rows)
                    {
                        // Flag 'R': the linked row goes into DI as KRS-FLFD-FPOS, its ABPART,
                        // ABPFARBE and ABPVAR go into FA, and its LSNAME1 goes into ADDR. A null
                        // column adds nothing, because DBNull prints as an empty string.
                        if (dr["ABPWAKZ"].ToString() == "R")
                        {
                            DI = DI + dr["ABPAUFKRS"] + "-" + dr["FLFD"] + "-" + dr["FPOS"];
                            FA = FA + dr["ABPART"].ToString().Trim() + "-" + dr["ABPFARBE"].ToString().Trim() + "-" + dr["ABPVAR"].ToString().Trim();

                            ADDR = ADDR + dr["ADDR"];

                            orlReadCommand = OracleDB.CreateCommand();
                            // Reverse lookup: ABPOS rows reached through ABAUFM records whose
                            // ABAVKAUF* keys point at this 'R' row. DISTINCT collapses duplicates
                            // that come from several ABAUFM records.
                            orlReadCommand.CommandText = "select DISTINCT " +
                                                         "b.abpaufkrs,TO_NUMBER(ABPAUFLFD) AS FLFD," +
                                                         "TO_NUMBER(ABPAUFPOS) AS FPOS," +
                                                         "ABPAUFLFD,ABPAUFPOS,ABPWAKZ " +
                                                         " from abaufm a,abpos b where a.abamandant = b.abpmandant " +
                                                         " AND ABAAUFKRS=ABPAUFKRS AND ABAAUFLFD=ABPAUFLFD AND ABAAUFPOS=ABPAUFPOS" +
                                                         " AND " +
                                                         " ABAVKAUFKRS = :ABAVKAUFKRS AND ABAVKAUFLFD=:ABAVKAUFLFD AND ABAVKAUFPOS=:ABAVKAUFPOS";


                            orlReadCommand.Parameters.Add("ABAVKAUFKRS", OracleType.NVarChar).Value = dr["ABPAUFKRS"].ToString();
                            orlReadCommand.Parameters.Add("ABAVKAUFLFD", OracleType.NVarChar).Value = dr["ABPAUFLFD"].ToString();
                            orlReadCommand.Parameters.Add("ABAVKAUFPOS", OracleType.NVarChar).Value = dr["ABPAUFPOS"].ToString();

                            dsResult = Connect2Proxy(orlReadCommand);

                            if (dsResult.Tables.Count > 0)
                            {
                                foreach (DataRow tempdr in dsResult.Tables[0].Rows)
                                {
                                    // Only rows flagged 'K' are appended to SB; other flags leave
                                    // the accumulators as they are.
                                    if (tempdr["ABPWAKZ"].ToString() == "K") 
                                    {
                                        SB = SB + tempdr["ABPAUFKRS"] + "-" + tempdr["FLFD"] + "-" + tempdr["FPOS"];
                                    }
                                    else
                                    {
                                        SB = SB == null ? "" : SB;
                                    }
                                }
                            }
                            else
                            {
                                SB = SB == null ? "" : SB;
                            }


                        }
                        else
                        {
                            // Flag 'K': the same link query as the outer one is run for the 'K'
                            // row's own key. Every row it returns is appended to SB and FA
                            // whatever its flag, and no ADDR is collected on this path.
                            if (dr["ABPWAKZ"].ToString() == "K")
                            {
                                orlReadCommand = OracleDB.CreateCommand();
                                orlReadCommand.CommandText = "select " +
                                                              "a.abaaufkrs,a.abaauflfd,a.abaaufpos," +
                                                              "b.abpaufkrs,TO_NUMBER(ABPAUFLFD) AS FLFD," +
                                                              "TO_NUMBER(ABPAUFPOS) AS FPOS," +
                                                              "ABPAUFLFD,ABPAUFPOS," +
                                                              "b.abpwakz,b.ABPART,b.ABPVAR,b.ABPFARBE,'' as usage,'' as " +
                                                              "fabric," +
                                                              "trim(C.LSNAME1) as ADDR " +
                                                              "from abaufm a,abpos b,LIEFDAT C " +
                                                              "where a.abamandant = b.abpmandant  and b.ABPMANDANT = c.LSMANDANT(+) " +
                                                              "AND b.ABPLIEFNR = c.LSLIEFNR(+) AND " +
                                                              "ABAVKAUFKRS=ABPAUFKRS " +
                                                              "AND ABAVKAUFLFD=ABPAUFLFD " +
                                                              "AND ABAVKAUFPOS=ABPAUFPOS "
                                                              + " and ABAAPOS>'0001' AND "
                                                              + " ABAAUFKRS = :ABAAUFKRS AND ABAAUFLFD=:ABAAUFLFD AND ABAAUFPOS=:ABAAUFPOS";

                                

                                orlReadCommand.Parameters.Add("ABAAUFKRS", OracleType.NVarChar).Value = dr["ABPAUFKRS"].ToString();
                                orlReadCommand.Parameters.Add("ABAAUFLFD", OracleType.NVarChar).Value = dr["ABPAUFLFD"].ToString();
                                orlReadCommand.Parameters.Add("ABAAUFPOS", OracleType.NVarChar).Value = dr["ABPAUFPOS"].ToString();

                                dsResult = Connect2Proxy(orlReadCommand);

                                if (dsResult.Tables.Count > 0)
                                {
                                    foreach (DataRow tempdr in dsResult.Tables[0].Rows)
                                    {
                                        SB = SB + tempdr["ABPAUFKRS"] + "-" + tempdr["FLFD"] + "-" + tempdr["FPOS"];
                                        FA = FA + tempdr["ABPART"].ToString().Trim() + "-" + tempdr["ABPFARBE"].ToString().Trim() + "-" + tempdr["ABPVAR"].ToString().Trim();
                                    }
                                }
                                else
                                {
                                    SB = SB == null ? "" : SB;
                                    FA = FA == null ? "" : FA;
                                    DI = DI == null ? "" : DI;
                                }
                            }
                            else if (dr["ABPWAKZ"].ToString() == "G") //如果是小提款
                            {
                                // Flag 'G' (the code comment calls it 小提款): its links are read
                                // with the same query and then split by their own flag. An 'R'
                                // link one level down still reaches DI, FA and ADDR, and a 'K'
                                // link is followed one level further.
                                orlReadCommand = OracleDB.CreateCommand();
                                orlReadCommand.CommandText = "select " +
                                                              "a.abaaufkrs,a.abaauflfd,a.abaaufpos," +
                                                              "b.abpaufkrs,TO_NUMBER(ABPAUFLFD) AS FLFD," +
                                                              "TO_NUMBER(ABPAUFPOS) AS FPOS," +
                                                              "ABPAUFLFD,ABPAUFPOS," +
                                                              "b.abpwakz,b.ABPART,b.ABPVAR,b.ABPFARBE,'' as usage,'' as " +
                                                              "fabric," +
                                                              "trim(C.LSNAME1) as ADDR " +
                                                              "from abaufm a,abpos b,LIEFDAT C " +
                                                              "where a.abamandant = b.abpmandant  and b.ABPMANDANT = " +
                                                              "c.LSMANDANT(+) " +
                                                              "AND b.ABPLIEFNR = c.LSLIEFNR(+) " +
                                                              "AND ABAVKAUFKRS=ABPAUFKRS " +
                                                              "AND ABAVKAUFLFD=ABPAUFLFD " +
                                                              "AND ABAVKAUFPOS=ABPAUFPOS "
                                                              + " and ABAAPOS>'0001' AND "
                                                              + " ABAAUFKRS = :ABAAUFKRS AND ABAAUFLFD=:ABAAUFLFD AND ABAAUFPOS=:ABAAUFPOS";

                                orlReadCommand.Parameters.Add("ABAAUFKRS", OracleType.NVarChar).Value = dr["ABPAUFKRS"].ToString();
                                orlReadCommand.Parameters.Add("ABAAUFLFD", OracleType.NVarChar).Value = dr["ABPAUFLFD"].ToString();
                                orlReadCommand.Parameters.Add("ABAAUFPOS", OracleType.NVarChar).Value = dr["ABPAUFPOS"].ToString();

                                dsResult = Connect2Proxy(orlReadCommand);

                                if (dsResult.Tables.Count > 0)
                                {
                                    foreach (DataRow tempdr in dsResult.Tables[0].Rows)
                                    {
                                        //写面料订单
                                        if (tempdr["ABPWAKZ"].ToString() == "R") 
                                        {
                                            // An 'R' link under a 'G' row is handled like a direct
                                            // 'R' row: DI, FA and ADDR are extended, then its own
                                            // reverse links are scanned for 'K' rows.
                                            DI = DI + tempdr["ABPAUFKRS"] + "-" + tempdr["FLFD"] + "-" + tempdr["FPOS"];
                                            FA = FA + tempdr["ABPART"].ToString().Trim() + "-" + tempdr["ABPFARBE"].ToString().Trim() + "-" + tempdr["ABPVAR"].ToString().Trim();

                                            ADDR = ADDR + tempdr["ADDR"];

                                            orlReadCommand = OracleDB.CreateCommand();
                                            // Same reverse lookup as for a direct 'R' row, now
                                            // keyed by the nested row tempdr.
                                            orlReadCommand.CommandText = "select DISTINCT " +
                                                                         "b.abpaufkrs,TO_NUMBER(ABPAUFLFD) AS FLFD," +
                                                                         "TO_NUMBER(ABPAUFPOS) AS FPOS," +
                                                                         "ABPAUFLFD,ABPAUFPOS,ABPWAKZ " +
                                                                         " from abaufm a,abpos b where a.abamandant = b.abpmandant " +
                                                                         " AND ABAAUFKRS=ABPAUFKRS AND ABAAUFLFD=ABPAUFLFD AND ABAAUFPOS=ABPAUFPOS" +
                                                                         " AND " +
                                                                         " ABAVKAUFKRS = :ABAVKAUFKRS AND ABAVKAUFLFD=:ABAVKAUFLFD AND ABAVKAUFPOS=:ABAVKAUFPOS";

                                           
                                            orlReadCommand.Parameters.Add("ABAVKAUFKRS", OracleType.NVarChar).Value = tempdr["ABPAUFKRS"].ToString();
                                            orlReadCommand.Parameters.Add("ABAVKAUFLFD", OracleType.NVarChar).Value = tempdr["ABPAUFLFD"].ToString();
                                            orlReadCommand.Parameters.Add("ABAVKAUFPOS", OracleType.NVarChar).Value = tempdr["ABPAUFPOS"].ToString();

                                            // This reassigns dsResult while the loop over the
                                            // previous result's first table is still running. That
                                            // loop already holds its row collection, so it carries
                                            // on unaffected.
                                            dsResult = Connect2Proxy(orlReadCommand);

                                            if (dsResult.Tables.Count > 0)
                                            {
                                                foreach (DataRow ttempdr in dsResult.Tables[0].Rows)
                                                {
                                                    // Only 'K' rows reached from this nested 'R' row
                                                    // extend SB.
                                                    if (ttempdr["ABPWAKZ"].ToString() == "K") //写小提订单
                                                    {
                                                        SB = SB + ttempdr["ABPAUFKRS"] + "-" + ttempdr["FLFD"] + "-" + ttempdr["FPOS"];
                                                    }
                                                    else
                                                    {
                                                        SB = SB == null ? "" : SB;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                SB = SB == null ? "" : SB;
                                            }


                                        }
                                        else if (tempdr["ABPWAKZ"].ToString() == "K") //如果小提列表中还有小提
                                        {
                                            // A 'K' link under a 'G' row: its own links are read
                                            // without LIEFDAT, and every returned row extends SB
                                            // and FA. This is the deepest level walked; no further
                                            // flags are checked.
                                            orlReadCommand = OracleDB.CreateCommand();
                                            orlReadCommand.CommandText = " select " +
                                                                          "a.abaaufkrs,a.abaauflfd,a.abaaufpos," +
                                                                          "b.abpaufkrs,TO_NUMBER(ABPAUFLFD) AS FLFD," +
                                                                          "TO_NUMBER(ABPAUFPOS) AS FPOS," +
                                                                          "ABPAUFLFD,ABPAUFPOS," +
                                                                          "b.abpwakz,b.ABPART,b.ABPVAR,b.ABPFARBE,'' as usage,'' as " +
                                                                          "fabric " +
                                                                          "from abaufm a,abpos b where a.abamandant = b.abpmandant " +
                                                                          "AND ABAVKAUFKRS=ABPAUFKRS " +
                                                                          "AND ABAVKAUFLFD=ABPAUFLFD " +
                                                                          "AND ABAVKAUFPOS=ABPAUFPOS "
                                                                          + " and ABAAPOS>'0001' AND "
                                                                          + " ABAAUFKRS = :ABAAUFKRS AND ABAAUFLFD=:ABAAUFLFD AND ABAAUFPOS=:ABAAUFPOS";

                                            

                                            orlReadCommand.Parameters.Add("ABAAUFKRS", OracleType.NVarChar).Value = tempdr["ABPAUFKRS"].ToString();
                                            orlReadCommand.Parameters.Add("ABAAUFLFD", OracleType.NVarChar).Value = tempdr["ABPAUFLFD"].ToString();
                                            orlReadCommand.Parameters.Add("ABAAUFPOS", OracleType.NVarChar).Value = tempdr["ABPAUFPOS"].ToString();

                                            dsResult = Connect2Proxy(orlReadCommand);

                                            if (dsResult.Tables.Count > 0)
                                            {
                                                foreach (DataRow ttempdr in dsResult.Tables[0].Rows)
                                                {
                                                    SB = SB + ttempdr["ABPAUFKRS"] + "-" + ttempdr["FLFD"] + "-" + ttempdr["FPOS"];
                                                    FA = FA + ttempdr["ABPART"].ToString().Trim() + "-" + ttempdr["ABPFARBE"].ToString().Trim() + "-" + ttempdr["ABPVAR"].ToString().Trim();
                                                }
                                            }
                                            else
                                            {
                                                SB = SB == null ? "" : SB;
                                                FA = FA == null ? "" : FA;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    FA = FA == null ? "" : FA;
                                    SB = SB == null ? "" : SB;
                                    DI = DI == null ? "" : DI;

                                    ADDR = ADDR == null ? "" : ADDR;
                                }
                            }
                            else
                            {

                                FA = FA == null ? "" : FA;
                                DI = DI == null ? "" : DI;
                                SB = SB == null ? "" : SB;

                                ADDR = ADDR == null ? "" : ADDR;
                            }


                        }
                    }

                    // Runs once, after all linked rows are processed, and only when the first
                    // query returned a table. dwABPOS must have DIORDER, FABRIC, SBORDER and ADDR
                    // columns, which GetABPOS's query supplies.
                    dwABPOS["DIORDER"] = DI;
                    dwABPOS["FABRIC"] = FA;
                    dwABPOS["SBORDER"] = SB;
                    dwABPOS["ADDR"] = ADDR;
                }
            }
            catch (Exception ex)
            {
                // On failure the accumulated strings are dropped, and dwABPOS keeps its earlier
                // values for any field not yet written.
                Tracer.Error(ex.StackTrace, ex);
            }
            return dsTarget;
        }

        /// <summary>
        /// Reads the ABKOPF row for ABPAUFKRS and ABPAUFLFD of dwABPOS, with the HRSTAMM entry
        /// whose HRBENID equals ABKARTSB. It imports the result as table ABKOPF with comment text
        /// attached.
        /// </summary>
        public DataSet GetABKOPF(DataSet dsTarget, DataRow dwABPOS)
        {

            String ListName = "ABKOPF";

            try
            {
                orlReadCommand = OracleDB.CreateCommand();
                // The join on HRBENID is an inner join, so an ABKOPF row without a matching
                // HRSTAMM entry is not returned. DISTINCT removes duplicate join rows, and
                // COMMENTS starts as '' (null in Oracle).
                orlReadCommand.CommandText = "SELECT DISTINCT " +
                                              "ABKAUFKRS"   /*--款号*/
                                              + ",ABKAUFLFD"  /*系列----0001*/
                                              + ",HRNNAME"    /*工艺人员*/
                                              + ",HRDTELH"
                                              + ",HRDFAX"
                                              + ",ABKAEDAT"
                                              + ",'' as COMMENTS"
                                              + " FROM INTEX.HRSTAMM, INTEX." + ListName +
                                              " WHERE " +
                                              " HRBENID=ABKARTSB " +
                                              " AND ABKAUFKRS = :ABKAUFKRS AND ABKAUFLFD=:ABKAUFLFD";

                orlReadCommand.Parameters.Add("ABKAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                orlReadCommand.Parameters.Add("ABKAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();

                dsResult = Connect2Proxy(orlReadCommand);

                if (dsResult.Tables.Count > 0)
                {
                    //转换表名为结果集表名
                    dsResult.Tables[0].TableName = ListName;

                    dsResult.AcceptChanges();
                }

                // All columns are decoded from ISO-8859-1 to GB2312 as in GetABFOLGE. This runs
                // before COMMENTS is filled, so the comment text is not decoded a second time.
                foreach (DataRow dr in dsResult.Tables[ListName].Rows)
                {
                    foreach (DataColumn dc in dsResult.Tables[ListName].Columns)
                    {
                        Byte[] bytes = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(dr[dc.ColumnName].ToString().Trim());
                        String temp = System.Text.Encoding.GetEncoding("gb2312").GetString(bytes);
                        dr[dc.ColumnName] = temp;
                    }
                }

                foreach (DataTable dt in dsResult.Tables)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // The comment key is KRS plus LFD, trimmed and joined: 'C100' and '0001'
                        // give 'C1000001', looked up under 'AB3' rather than the 'ABP' used for
                        // ABPOS rows.
                        String comStr = dr["ABKAUFKRS"].ToString().Trim()
                                            + dr["ABKAUFLFD"].ToString().Trim();

                        dr["COMMENTS"] = GetCommentsFromTXTIND("AB3", comStr);
                    }

                    // Any ABKOPF rows already in dsTarget are cleared before the new rows are
                    // imported.
                    if (dsTarget.Tables.Contains(ListName))
                    {
                        dsTarget.Tables[ListName].Clear();
                    }

                    dsTarget = ImportDataTable(dsTarget, dt);
                }
                dsTarget.AcceptChanges();
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return dsTarget;
        }

        /// <summary>
        /// Entry point: fills dsTarget for the series of dwABPOS with the ABKOPF, ABPOS and GAAUF1
        /// tables, each call receiving the DataSet returned by the one before.
        /// </summary>
        public DataSet BuildAB50Data(DataSet dsTarget, DataRow dwABPOS)
        {
            try
            {
                // Each Get method catches and logs its own exceptions, so a failure in one step
                // still lets the following steps run, and the outer catch only sees what escapes
                // them. None of the three writes to dwABPOS; each reads only its ABPAUFKRS and
                // ABPAUFLFD columns.
                dsTarget = GetABKOPF(dsTarget, dwABPOS);
                dsTarget = GetABPOS(dsTarget, dwABPOS);
                dsTarget = GetGAAUF1(dsTarget, dwABPOS);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return dsTarget;
        }
    }
}
