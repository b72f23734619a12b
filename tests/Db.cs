using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using WPFExcelReport;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WPFExcelReport.Tests
{
    /// <summary>
    /// The test rows in the stand-in's PostgreSQL database (INTEX_PG), and the module's objects
    /// joined as CAB50.SetUp joins them.
    /// </summary>
    static class Db
    {
        static readonly string Tables = "abpos, abkopf, abfolge, abaufm, abpr, gsdat, gscolor, liefdat, hrstamm, gaauf, zutei, txtind";

        public static void Clear()
        {
            Exec("TRUNCATE " + Tables);
        }

        /// <summary>Inserts one row: Insert("abpos(abpaufkrs, abpauflfd)", "C1", "0001").</summary>
        public static void Insert(string tableAndColumns, params object[] values)
        {
            Exec("INSERT INTO " + tableAndColumns + " VALUES (" + string.Join(",", values.Select((v, i) => "@p" + i)) + ")", values);
        }

        static void Exec(string sql, params object[] values)
        {
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("INTEX_PG"));
            builder.SearchPath = "intex";
            using (NpgsqlConnection connection = new NpgsqlConnection(builder.ConnectionString))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("p" + i, values[i]);
                }
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>Chinese text as INTEX stores it: its GB2312 bytes as Latin-1 characters.</summary>
        public static string Oracle(string text)
        {
            return Encoding.GetEncoding("ISO-8859-1").GetString(Encoding.GetEncoding("gb2312").GetBytes(text));
        }

        public static Dictionary<string, object> Parameters()
        {
            return new Dictionary<string, object>
            {
                { "OracleDB", new OracleConnection("Data Source=INTEX") },
                { "proxy", new IntexReptServBLClient() },
                { "dsParamaters", new DataSet() },
                { "Company", "明川" },
                { "ExcelFile", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CAB50.xls") },
                { "DocType", "CYARN" },
            };
        }

        /// <summary>m_Data of CAB50.SetUp.</summary>
        public static CAB50Data Data(Dictionary<string, object> dicParamater)
        {
            CAB50Data data = new CAB50Data();
            data.OracleDB = (OracleConnection)dicParamater["OracleDB"];
            data.proxy = (IntexReptServBLClient)dicParamater["proxy"];
            return data;
        }

        /// <summary>The window's queries, as CAB50.xaml.cs writes them: the order list, then the
        /// ABPOS and GAAUF structures of InitDataBinding.</summary>
        public static string[] WindowQueries()
        {
            using (StreamReader reader = new StreamReader(typeof(Db).Assembly.GetManifestResourceStream("CAB50.xaml.cs")))
            {
                return Regex.Matches(reader.ReadToEnd(), "CommandText = \"(.*?)\";").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            }
        }

        /// <summary>The rows of the window's order list, as Window_Loaded reads them.</summary>
        public static DataTable OrderList(CAB50Data data)
        {
            OracleCommand command = data.OracleDB.CreateCommand();
            command.CommandText = WindowQueries()[0];
            return data.Connect2Proxy(command).Tables[0];
        }
    }
}
