/*
 * Replays the window's selection of an order against the PostgreSQL test rows and checks the
 * fields it fills in. Select reads the order list, picks the order's row, then fills setUI and the
 * row through CAB50Data in the window's order: ABFOLGE, ABAUFM, the two TXTIND comments, then
 * GAAUF. Each test empties the tables and inserts a chain of orders linked through ABAUFM. The ABA
 * columns of a link hold its own order and the VK columns the order it is linked to. The ABPWAKZ
 * letter of each ABPOS row decides which field a linked order is expected in.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace WPFExcelReport.Tests
{
    public class OrderSelectionTests
    {
        /// <summary>
        /// Column order of every ABPOS insert below: the order key, then kind, done flag, the
        /// letter (G, K or R) the link tests turn on, article, variant, colour and supplier.
        /// </summary>
        const string Abpos = "abpos(abpmandant, abpaufkrs, abpauflfd, abpaufpos, abpaufart, abperlkz, abpwakz, abpart, abpvar, abpfarbe, abpliefnr)";
        const string Abaufm = "abaufm(abamandant, abaaufkrs, abaauflfd, abaaufpos, abaapos, abavkaufkrs, abavkauflfd, abavkaufpos)";

        /// <summary>MainDataGrid_SelectionChanged: the list row of the order, filled as the window fills it.</summary>
        static DataRow Select(CAB50Data data, string krs, out DataSet setUI)
        {
            // Single throws unless the list holds exactly one row for the series, so each order
            // here has exactly one open GP position.
            DataRow row = Db.OrderList(data).Select("ABPAUFKRS = '" + krs + "'").Single();
            setUI = new DataSet();
            // Each call returns the DataSet the next one receives, so setUI is reassigned every
            // time.
            setUI = data.GetABFOLGE(setUI, row);
            setUI = data.GetABAUFM(setUI, row);
            // The header comment key is series plus run, so C1 and 0001 give C10001; the position
            // comment key adds the position, giving C10001001.
            row["COMMENTS"] = data.GetCommentsFromTXTIND("AB3", row["ABPAUFKRS"].ToString() + row["ABPAUFLFD"]);
            row["REMARK"] = data.GetCommentsFromTXTIND("ABP", row["ABPAUFKRS"].ToString() + row["ABPAUFLFD"] + row["ABPAUFPOS"]);
            setUI = data.GetGAAUF(setUI, row);
            return row;
        }

        [Fact]
        public void FillsSupplierRawMaterialLinksCommentsAndYarns()
        {
            Db.Clear();
            // Position C1-0001-001 is supplied through ABFOLGE by L1, whose name is stored
            // GB2312-encoded and is expected decoded in FACTORY.
            Db.Insert(Abpos, "00", "C1", "0001", "001", "GP", "N", "G", "Y1", "001", "RED", "");
            Db.Insert("abfolge(abfmandant, abfaufkrs, abfauflfd, abfaufpos, abfliefnr)", "00", "C1", "0001", "001", "L1");
            Db.Insert("liefdat(lsmandant, lsliefnr, lsname1)", "00", "L1", Db.Oracle("网络厂甲"));
            // The raw-material order D1-2-3 (R) of the position, delivered by L2, and the orders
            // allocated against it: K1-3-4 (K) goes to SBORDER, G1-3-5 (G) does not.
            Db.Insert(Abaufm, "00", "C1", "0001", "001", "0002", "D1", "0002", "003");
            // The letter R makes D1 the raw-material order. Its key gives DIORDER with leading
            // zeros dropped (0002 and 003 become 2 and 3), its article, colour and variant give
            // FABRIC, and its supplier L2 gives ADDR.
            Db.Insert(Abpos, "00", "D1", "0002", "003", "VK", "N", "R", "F1", "002", "BLU", "L2");
            Db.Insert("liefdat(lsmandant, lsliefnr, lsname1)", "00", "L2", "WH2");
            Db.Insert(Abaufm, "00", "K1", "0003", "004", "0001", "D1", "0002", "003");
            Db.Insert(Abpos, "00", "K1", "0003", "004", "VK", "N", "K", "F2", "003", "GRN", "");
            Db.Insert(Abaufm, "00", "G1", "0003", "005", "0001", "D1", "0002", "003");
            Db.Insert(Abpos, "00", "G1", "0003", "005", "VK", "N", "G", "F3", "004", "BLK", "");
            // Header comment lines out of order, and the comment of the position.
            string txtind = "txtind(txtiart, txtikey, txtipos, txtitext)";
            Db.Insert(txtind, "AB3", "C10001", 2, Db.Oracle("第二行"));
            Db.Insert(txtind, "AB3", "C10001", 1, Db.Oracle("第一行"));
            Db.Insert(txtind, "ABP", "C10001001", 1, Db.Oracle("位置备注"));
            // Two yarns: G1 with lots SP1 (twice) and SP2, G2 without any.
            string gaauf = "gaauf(gamandant, gaaufkrs, gaauflfd, gaaufpos, gaart, gavar, gafarbe, gakg1, gakg3, gasa)";
            Db.Insert(gaauf, "00", "C1", "0001", "001", "G1", "01", "WHT", 12345, 500, "713");
            Db.Insert(gaauf, "00", "C1", "0001", "001", "G2", "02", "BLK", 2000, 100, "713");
            // G3's GASA of 714 differs from the 713 of the other two yarns, and only G1 and G2 are
            // expected.
            Db.Insert(gaauf, "00", "C1", "0001", "001", "G3", "03", "GRY", 100, 100, "714");
            string zutei = "zutei(zumandant, zuaufkrs, zuauflfd, zuaufpos, zuart, zuvar, zufarbe, zusppart)";
            // With SP1 twice and SP2, SPPART is expected to hold each lot once, in any order, and
            // to be empty for G2.
            Db.Insert(zutei, "00", "C1", "0001", "001", "G1", "01", "WHT", "SP1");
            Db.Insert(zutei, "00", "C1", "0001", "001", "G1", "01", "WHT", "SP1");
            Db.Insert(zutei, "00", "C1", "0001", "001", "G1", "01", "WHT", "SP2");

            DataSet setUI;
            DataRow row = Select(Db.Data(Db.Parameters()), "C1", out setUI);

            Assert.Equal("网络厂甲", row["FACTORY"]);
            Assert.Equal("D1-2-3", row["DIORDER"]);
            Assert.Equal("F1-BLU-002", row["FABRIC"]);
            Assert.Equal("K1-3-4", row["SBORDER"]);
            Assert.Equal("WH2", row["ADDR"]);
            Assert.Equal("第一行\n第二行", row["COMMENTS"]);
            Assert.Equal("位置备注", row["REMARK"]);
            DataRow[] yarns = setUI.Tables["GAAUF"].Select("", "GAART");
            Assert.Equal(new[] { "G1", "G2" }, yarns.Select(y => y["GAART"]));
            // GAKG1 and GAKG3 are expected divided by 100, e.g. 12345 becomes 123.45 and 500
            // becomes 5.
            Assert.Equal(new[] { 123.45m, 20m }, yarns.Select(y => (decimal)y["GAKG1"]));
            Assert.Equal(new[] { 5m, 1m }, yarns.Select(y => (decimal)y["GAKG3"]));
            Assert.Equal(new[] { "SP1", "SP2" }, yarns[0]["SPPART"].ToString().Split(',').OrderBy(s => s));
            Assert.Equal("", yarns[1]["SPPART"].ToString());
        }

        [Fact]
        public void KLinkAddsTheOrdersAllocatedToItAndNoSupplier()
        {
            Db.Clear();
            Db.Insert(Abpos, "00", "C2", "0001", "001", "GP", "N", "G", "Y1", "001", "RED", "");
            // C2's only link is K2 (K); K2 in turn links to M2 (G), which is expected to supply
            // both SBORDER and FABRIC.
            Db.Insert(Abaufm, "00", "C2", "0001", "001", "0002", "K2", "0001", "002");
            Db.Insert(Abpos, "00", "K2", "0001", "002", "VK", "N", "K", "F2", "003", "GRN", "");
            Db.Insert(Abaufm, "00", "K2", "0001", "002", "0002", "M2", "0001", "003");
            Db.Insert(Abpos, "00", "M2", "0001", "003", "VK", "N", "G", "F3", "004", "BLK", "");

            DataSet setUI;
            DataRow row = Select(Db.Data(Db.Parameters()), "C2", out setUI);

            Assert.Equal("M2-1-3", row["SBORDER"]);
            Assert.Equal("F3-BLK-004", row["FABRIC"]);
            // C2 has no R order, ABFOLGE or TXTIND rows, so these fields are expected as empty
            // strings, not DBNull.
            Assert.Equal("", row["DIORDER"]);
            Assert.Equal("", row["ADDR"]);
            Assert.Equal("", row["COMMENTS"]);
            Assert.Equal("", row["FACTORY"]);
        }

        [Fact]
        public void GLinkAddsItsRawMaterialAndTheOrdersLinkedToItsKOrders()
        {
            Db.Clear();
            // C3 draws from G3 (G), made from the raw material R3 (R, delivered by L3) that S3 (K)
            // is allocated against.
            Db.Insert(Abpos, "00", "C3", "0001", "001", "GP", "N", "G", "Y1", "001", "RED", "");
            Db.Insert(Abaufm, "00", "C3", "0001", "001", "0002", "G3", "0001", "001");
            Db.Insert(Abpos, "00", "G3", "0001", "001", "VK", "N", "G", "F3", "003", "GRN", "");
            Db.Insert(Abaufm, "00", "G3", "0001", "001", "0002", "R3", "0001", "002");
            Db.Insert(Abpos, "00", "R3", "0001", "002", "VK", "N", "R", "F4", "002", "BLU", "L3");
            Db.Insert("liefdat(lsmandant, lsliefnr, lsname1)", "00", "L3", "WH3");
            // S3 is linked to R3 from its own side, which means it is allocated against R3, so it
            // is expected in C3's SBORDER.
            Db.Insert(Abaufm, "00", "S3", "0001", "004", "0001", "R3", "0001", "002");
            Db.Insert(Abpos, "00", "S3", "0001", "004", "VK", "N", "K", "F6", "006", "RED", "");
            // C4 draws from G4 (G), which holds the K order K4, linked in turn to M4.
            Db.Insert(Abpos, "00", "C4", "0001", "001", "GP", "N", "G", "Y1", "001", "RED", "");
            Db.Insert(Abaufm, "00", "C4", "0001", "001", "0002", "G4", "0001", "001");
            Db.Insert(Abpos, "00", "G4", "0001", "001", "VK", "N", "G", "F3", "003", "GRN", "");
            Db.Insert(Abaufm, "00", "G4", "0001", "001", "0002", "K4", "0001", "002");
            Db.Insert(Abpos, "00", "K4", "0001", "002", "VK", "N", "K", "F2", "003", "GRN", "");
            Db.Insert(Abaufm, "00", "K4", "0001", "002", "0002", "M4", "0001", "003");
            Db.Insert(Abpos, "00", "M4", "0001", "003", "VK", "N", "G", "F5", "004", "BLK", "");
            // One CAB50Data and one set of rows serve both selections below.
            CAB50Data data = Db.Data(Db.Parameters());

            DataSet setUI;
            DataRow row = Select(data, "C3", out setUI);
            Assert.Equal(new object[] { "R3-1-2", "F4-BLU-002", "WH3", "S3-1-4" },
                new[] { "DIORDER", "FABRIC", "ADDR", "SBORDER" }.Select(column => row[column]));

            // C4's chain has no R order, so DIORDER and ADDR are expected empty, while M4, reached
            // through G4 and K4, gives FABRIC and SBORDER.
            row = Select(data, "C4", out setUI);
            Assert.Equal(new object[] { "", "F5-BLK-004", "", "M4-1-3" },
                new[] { "DIORDER", "FABRIC", "ADDR", "SBORDER" }.Select(column => row[column]));
        }
    }
}
