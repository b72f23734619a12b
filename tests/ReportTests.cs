/*
 * Runs the Excel export of btnQuery_Click from start to finish on PostgreSQL test rows and reads
 * the saved workbook back with NPOI. BuildAB50Data gathers the order into dsXL. CAB50Report then
 * writes dsXL through the ExcelAgent of a CAB50Data built from the same parameters. Each cell is
 * read through the workbook's defined name, at the template address on the new sheet, just as
 * ExcelAgent.SetCellValue writes it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using Xunit;

namespace WPFExcelReport.Tests
{
    public class ReportTests
    {
        [Fact]
        public void WritesHeaderAndBothLinesOfTheOrderIntoANewSheet()
        {
            Db.Clear();
            string abpos = "abpos(abpmandant, abpaufkrs, abpauflfd, abpaufpos, abpaufart, abperlkz, abpwakz, abpart, abpvar, abpfarbe, abpsollmenge5, abpliefnr)";
            // There are two GP positions of C1; the list row chosen below is position 001, yet the
            // sheet is expected to hold both lines, 01 and 02.
            Db.Insert(abpos, "00", "C1", "0001", "001", "GP", "N", "G", "Y1", "001", "RED", 12345, "");
            Db.Insert(abpos, "00", "C1", "0001", "002", "GP", "N", "G", "Y2", "002", "BLU", 2000, "");
            // ARWERT of 12500 is expected as 12.5 in PRICE01, while ABPSOLLMENGE5 of 12345 is
            // expected as 123 in QTYKG01.
            Db.Insert("abpr(armandant, araufkrs, arauflfd, araufpos, arafolge, arwert)", "00", "C1", "0001", "001", "000", 12500);
            Db.Insert("abpr(armandant, araufkrs, arauflfd, araufpos, arafolge, arwert)", "00", "C1", "0001", "002", "000", 8000);
            Db.Insert("gsdat(gsmandant, gsart, gsvar, gsgarnbez)", "00", "Y1", "001", Db.Oracle("棉纱"));
            // ABKARTSB U1 ties the header to the HRSTAMM row whose decoded name is expected in
            // STAFF; ABKAEDAT is expected in ORDERDATE as its digits.
            Db.Insert("abkopf(abkaufkrs, abkauflfd, abkartsb, abkaedat)", "C1", "0001", "U1", 20261201);
            Db.Insert("hrstamm(hrbenid, hrnname, hrdtelh, hrdfax)", "U1", Db.Oracle("张三"), "0571-1", "0571-2");
            // The header comment contains a space that the COMMENTS cell is expected to drop.
            Db.Insert("txtind(txtiart, txtikey, txtipos, txtitext)", "AB3", "C10001", 1, Db.Oracle("加急 发货"));
            Db.Insert("txtind(txtiart, txtikey, txtipos, txtitext)", "ABP", "C10001001", 1, Db.Oracle("位置备注"));
            Db.Insert("abfolge(abfmandant, abfaufkrs, abfauflfd, abfaufpos, abfliefnr)", "00", "C1", "0001", "001", "L1");
            Db.Insert("liefdat(lsmandant, lsliefnr, lsname1)", "00", "L1", Db.Oracle("网络厂甲"));
            // Line 2 is made from the raw-material order D1-2-3, delivered by L2.
            Db.Insert("abaufm(abamandant, abaaufkrs, abaauflfd, abaaufpos, abaapos, abavkaufkrs, abavkauflfd, abavkaufpos)", "00", "C1", "0001", "002", "0002", "D1", "0002", "003");
            Db.Insert(abpos, "00", "D1", "0002", "003", "VK", "N", "R", "F1", "002", "BLU", 0, "L2");
            Db.Insert("liefdat(lsmandant, lsliefnr, lsname1)", "00", "L2", Db.Oracle("仓库乙"));
            string gaauf = "gaauf(gamandant, gaaufkrs, gaauflfd, gaaufpos, gaart, gavar, gafarbe, gakg1, gakg3, gasa)";
            Db.Insert(gaauf, "00", "C1", "0001", "001", "G1", "01", "WHT", 12345, 500, "713");
            Db.Insert(gaauf, "00", "C1", "0001", "002", "G2", "02", "BLK", 2000, 100, "713");
            Db.Insert("zutei(zumandant, zuaufkrs, zuauflfd, zuaufpos, zuart, zuvar, zufarbe, zusppart)", "00", "C1", "0001", "001", "G1", "01", "WHT", "SP1");
            Dictionary<string, object> dicParamater = Db.Parameters();
            CAB50Data m_Data = Db.Data(dicParamater);
            DataRow dwABPOS = Db.OrderList(m_Data).Select("ABPAUFPOS = '001'").Single();
            // The saved file is named from series plus run, C1 and 0001; it is deleted in the
            // finally block even when an assertion fails.
            string saved = "C:\\intex.w\\Report\\C10001.xls";

            // btnQuery_Click
            DataSet dsXL = m_Data.BuildAB50Data(new DataSet(), dwABPOS);
            // CAB50Data and CAB50Report are built only after the order's series and run are added
            // to the parameters.
            dicParamater["ABPAUFKRS"] = dwABPOS["ABPAUFKRS"].ToString();
            dicParamater["ABPAUFLFD"] = dwABPOS["ABPAUFLFD"].ToString();
            CAB50Data m_DataX = new CAB50Data(dicParamater);
            CAB50Report report = new CAB50Report(dicParamater);
            report.dsSource = dsXL;
            report.exAgent = m_DataX.exAgent;
            try
            {
                report.GetAB50Report("EXCEL");

                Assert.Equal("位置备注", dsXL.Tables["ABPOS"].Select("ABPAUFPOS = '001'").Single()["COMMENTS"]);
                HSSFWorkbook workbook;
                using (FileStream fs = File.OpenRead(saved))
                {
                    workbook = new HSSFWorkbook(fs);
                }
                ISheet sheet = workbook.GetSheet("C1_0001");
                Func<string, string> cell = name =>
                {
                    CellReference reference = new CellReference(workbook.GetName(name).RefersToFormula);
                    // ExcelAgent writes every value as text, so StringCellValue works for each
                    // cell and PRICE01 has to be parsed back into a decimal.
                    return sheet.GetRow(reference.Row).GetCell(reference.Col).StringCellValue;
                };
                // PrintDate is expected to be today's short date, computed when the test runs.
                Assert.Equal(DateTime.Today.ToShortDateString(), cell("PrintDate"));
                Assert.Equal("张三", cell("STAFF"));
                Assert.Equal("20261201", cell("ORDERDATE"));
                Assert.Equal("加急发货", cell("COMMENTS"));
                Assert.Equal(new[] { "C1-1-1", "Y1/001/RED", "123", "棉纱", "网络厂甲", "明川仓库", "G1/01/WHT", "123.45", "SP1" },
                    new[] { "ORDER01", "CYARN01", "QTYKG01", "CYARNDES01", "FACTORY01", "ADDR01", "YARN0101", "REQQTY0101", "YSP0101" }.Select(cell));
                Assert.Equal(12.5m, decimal.Parse(cell("PRICE01")));
                Assert.Equal(new[] { "C1-1-2", "仓库乙", "D1-2-3", "G2/02/BLK", "20" },
                    new[] { "ORDER02", "ADDR02", "DIORDER02", "YARN0201", "REQQTY0201" }.Select(cell));
            }
            finally
            {
                File.Delete(saved);
            }
        }
    }
}
