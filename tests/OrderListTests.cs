/*
 * Checks the window's queries against the PostgreSQL test rows: every query after the order list
 * must return columns but no rows, and the order list must keep just one of four positions.
 */
using System.Data;
using System.Data.OracleClient;
using System.Linq;
using Xunit;

namespace WPFExcelReport.Tests
{
    public class OrderListTests
    {
        [Fact]
        public void ListsOpenGpOrdersOfSeriesCAfterEmptyStructures()
        {
            Db.Clear();
            string abpos = "abpos(abpaufkrs, abpauflfd, abpaufpos, abpaufart, abperlkz, abpsollmenge5, abpltvorl)";
            // Only C1 is open (N), of kind GP and in series C; C2 is marked J, C3 is VK and D1 is
            // series D, so the list is expected to drop those three.
            Db.Insert(abpos, "C1", "0001", "001", "GP", "N", 12345, Db.Oracle("上线"));
            Db.Insert(abpos, "C2", "0001", "001", "GP", "J", 100, "");
            Db.Insert(abpos, "C3", "0001", "001", "VK", "N", 100, "");
            Db.Insert(abpos, "D1", "0001", "001", "GP", "N", 100, "");
            // This GAAUF row for C1 gives the GAAUF structure query a row it could return, so its
            // empty result is not just an empty table.
            Db.Insert("gaauf(gaaufkrs)", "C1");
            CAB50Data data = Db.Data(Db.Parameters());
            string[] queries = Db.WindowQueries();

            // InitDataBinding: the grids' tables, with columns and no rows.
            DataTable[] structures = queries.Skip(1).Select(query =>
            {
                OracleCommand command = data.OracleDB.CreateCommand();
                command.CommandText = query;
                return data.Connect2Proxy(command).Tables[0];
            }).ToArray();
            Assert.All(structures, structure => Assert.Empty(structure.Rows));
            Assert.Contains("REMARK", structures[0].Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "GAART", "GAVAR", "GAFARBE", "GAKG1", "GAKG3" }, structures[1].Columns.Cast<DataColumn>().Select(c => c.ColumnName));

            DataRow order = Assert.Single(Db.OrderList(data).Rows.Cast<DataRow>());
            Assert.Equal("C1", order["ABPAUFKRS"]);
            // ABPSOLLMENGE5 of 12345 is expected as 123.45 in WEI.
            Assert.Equal(123.45m, order["WEI"]);
            Assert.Equal(Db.Oracle("上线"), order["ABPLTVORL"]);
        }
    }
}
