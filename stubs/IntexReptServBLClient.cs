// Stand-in for the client of the INTEX report service. In production the service runs the
// module's SQL on the INTEX Oracle database and returns a DataSet; here the same SQL runs on a
// PostgreSQL database on this machine (schema INTEX, created by stubs/intex.sql), after the
// Oracle forms these queries use are turned into PostgreSQL.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Npgsql;

namespace WPFExcelReport
{
    public class IntexReptServBLClient
    {
        private const RegexOptions Ignore = RegexOptions.IgnoreCase;

        /// <summary>
        /// Runs the query with its :NAME parameters and returns the result as the DataSet's first
        /// table, with upper-case column names.
        /// </summary>
        public DataSet GetDataSet(string commandText, Dictionary<string, object> parameters)
        {
            string connectionString = Environment.GetEnvironmentVariable("INTEX_PG")
                ?? ConfigurationManager.ConnectionStrings["IntexPg"].ConnectionString;
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(connectionString);
            builder.SearchPath = "intex";
            DataSet ds = new DataSet();
            using (NpgsqlConnection connection = new NpgsqlConnection(builder.ConnectionString))
            using (NpgsqlCommand command = new NpgsqlCommand(ToPostgreSql(commandText), connection))
            {
                foreach (KeyValuePair<string, object> parameter in parameters)
                {
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
                }
                new NpgsqlDataAdapter(command).Fill(ds);
            }
            foreach (DataColumn column in ds.Tables[0].Columns)
            {
                column.ColumnName = column.ColumnName.ToUpperInvariant();
            }
            return ds;
        }

        private static string ToPostgreSql(string sql)
        {
            sql = Regex.Replace(sql, @"STRAGG\s*\(\s*DISTINCT\s+", "STRAGG(", Ignore);
            sql = Regex.Replace(sql, @"RowNum\s*<\s*1\b", "1=0", Ignore);
            sql = Regex.Replace(sql, @"(?<![:\w]):(\w+)", "@$1");
            return sql.Contains("(+)") ? ToLeftJoins(sql) : sql;
        }

        /// <summary>
        /// FROM A, B, C WHERE x = C.y(+) AND z: the tables without (+) are joined by CROSS JOIN,
        /// then each outer table by LEFT JOIN ON its (+) conditions; the rest stays in WHERE.
        /// </summary>
        private static string ToLeftJoins(string sql)
        {
            Match from = Regex.Match(sql, @"\bFROM\b(.*?)\bWHERE\b(.*?)(\border\s+by\b.*)?$", Ignore | RegexOptions.Singleline);
            List<string> tables = from.Groups[1].Value.Split(',').Select(t => t.Trim()).ToList();
            Dictionary<string, List<string>> joins = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            List<string> where = new List<string>();
            foreach (string condition in Regex.Split(from.Groups[2].Value, @"\bAND\b", Ignore).Select(c => c.Trim()))
            {
                Match outer = Regex.Match(condition, @"(\w+)\.\w+\s*\(\+\)");
                if (!outer.Success)
                {
                    where.Add(condition);
                    continue;
                }
                string alias = outer.Groups[1].Value;
                if (!joins.ContainsKey(alias))
                {
                    joins[alias] = new List<string>();
                }
                joins[alias].Add(condition.Replace("(+)", ""));
            }
            Func<string, string> aliasOf = t => t.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Last();
            string fromList = string.Join(" CROSS JOIN ", tables.Where(t => !joins.ContainsKey(aliasOf(t))));
            foreach (string table in tables.Where(t => joins.ContainsKey(aliasOf(t))))
            {
                fromList += " LEFT JOIN " + table + " ON " + string.Join(" AND ", joins[aliasOf(table)]);
            }
            return sql.Substring(0, from.Index) + "FROM " + fromList + " WHERE " + string.Join(" AND ", where)
                + " " + from.Groups[3].Value;
        }
    }
}
