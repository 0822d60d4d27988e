/*
 * Exercises parameter binding against the server. It covers the three parameter modes, a prepared
 * command rerun with new values, array-bound parameters that insert one row per element, tracing
 * of such an insert, and ODBC-style escapes in command text. Every test creates and drops its own
 * tables. Rows runs a command and turns each row into its values joined by "|", so a null shows up
 * as an empty field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using BriveNia.SuiteAnalyticsConnect;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("server")]
    public class ParameterTests
    {
        private readonly StandInServer server_;

        public ParameterTests(StandInServer server)
        {
            server_ = server;
        }

        /// <summary>
        /// Returns the affected-row count from ExecuteNonQuery and disposes the command afterwards.
        /// </summary>
        private static int Run(OpenAccessConnection connection, string sql)
        {
            using (OpenAccessCommand command = new OpenAccessCommand(sql, connection))
            {
                return command.ExecuteNonQuery();
            }
        }

        private static List<string> Rows(OpenAccessCommand command)
        {
            List<string> rows = new List<string>();
            using (OpenAccessDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // A fresh array is made for each row, because GetValues fills the array it is
                    // given.
                    object[] values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    rows.Add(string.Join("|", values));
                }
            }
            return rows;
        }

        [Theory]
        [InlineData("ANSI", "SELECT n, s FROM pm_mode WHERE n = ? AND s = ?")]
        [InlineData("BindByName", "SELECT n, s FROM pm_mode WHERE n = @n AND s = @s AND n >= @n")]
        [InlineData("BindByOrdinal", "SELECT n, s FROM pm_mode WHERE n = @a AND s = @b")]
        public void ParametersAreBoundInEachParameterMode(string mode, string sql)
        {
            using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString("parameter mode=" + mode + ";")))
            {
                connection.Open();
                Run(connection, "DROP TABLE IF EXISTS pm_mode");
                Run(connection, "CREATE TABLE pm_mode (n int, s varchar(10))");
                Run(connection, "INSERT INTO pm_mode VALUES (1, 'a'), (2, 'b'), (2, 'c')");
                using (OpenAccessCommand command = new OpenAccessCommand(sql, connection))
                {
                    // Only the row (2, 'c') meets both conditions, whichever mode does the
                    // binding.
                    command.Parameters.AddWithValue("@n", 2);
                    command.Parameters.AddWithValue("@s", "c");
                    Assert.Equal(new[] { "2|c" }, Rows(command));
                }
                Run(connection, "DROP TABLE pm_mode");
            }
        }

        [Fact]
        public void PreparedCommandRunsAgainWithNewValues()
        {
            using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString()))
            {
                connection.Open();
                Run(connection, "DROP TABLE IF EXISTS pm_prep");
                Run(connection, "CREATE TABLE pm_prep (n int, s varchar(10))");
                using (OpenAccessCommand command = new OpenAccessCommand("INSERT INTO pm_prep VALUES (?, ?)", connection))
                {
                    // The typed parameters are declared before Prepare, and each pass of the loop
                    // changes only their values.
                    OpenAccessParameter n = command.Parameters.Add("n", OpenAccessDbType.Int);
                    OpenAccessParameter s = command.Parameters.Add("s", OpenAccessDbType.VarChar, 10);
                    command.Prepare();
                    for (int i = 1; i <= 3; i++)
                    {
                        n.Value = i;
                        s.Value = "v" + i;
                        Assert.Equal(1, command.ExecuteNonQuery());
                    }
                }
                using (OpenAccessCommand command = new OpenAccessCommand("SELECT n, s FROM pm_prep ORDER BY n", connection))
                {
                    Assert.Equal(new[] { "1|v1", "2|v2", "3|v3" }, Rows(command));
                }
                Run(connection, "DROP TABLE pm_prep");
            }
        }

        [Fact]
        public void ArrayBoundParametersInsertEveryValueSet()
        {
            using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString()))
            {
                connection.Open();
                Run(connection, "DROP TABLE IF EXISTS pm_array");
                Run(connection, "CREATE TABLE pm_array (n int, s varchar(10))");
                using (OpenAccessCommand command = new OpenAccessCommand("INSERT INTO pm_array VALUES (?, ?)", connection))
                {
                    // An array value binds one value set per element, so a single execute inserts
                    // three rows and reports 3.
                    command.Parameters.AddWithValue("n", new int[] { 1, 2, 3 });
                    // The null element inserts a NULL, which Rows shows as an empty field.
                    command.Parameters.Add("s", OpenAccessDbType.VarChar, 10).Value = new string[] { "a", null, "c" };
                    Assert.Equal(3, command.ExecuteNonQuery());
                }
                using (OpenAccessCommand command = new OpenAccessCommand("SELECT n, s FROM pm_array ORDER BY n", connection))
                {
                    Assert.Equal(new[] { "1|a", "2|", "3|c" }, Rows(command));
                }
                Run(connection, "DROP TABLE pm_array");
            }
        }

        [Fact]
        public void ArrayBoundInsertRunsWithTracingOn()
        {
            // A unique file name keeps separate runs from colliding.
            string file = Path.Combine(Path.GetTempPath(), "pm_trace_" + Guid.NewGuid().ToString("N") + ".txt");
            try
            {
                using (OpenAccessConnection connection = server_.TracedConnection(file))
                {
                    connection.Open();
                    Run(connection, "DROP TABLE IF EXISTS pm_trace");
                    Run(connection, "CREATE TABLE pm_trace (n int, s varchar(10))");
                    using (OpenAccessCommand command = new OpenAccessCommand("INSERT INTO pm_trace VALUES (?, ?)", connection))
                    {
                        // The name k differs from the column n. The ? markers take values in
                        // parameter order, and the trace records the name as given.
                        command.Parameters.AddWithValue("k", new int[] { 1, 2, 3 });
                        command.Parameters.AddWithValue("s", new string[] { "a", "b", "c" });
                        Assert.Equal(3, command.ExecuteNonQuery());
                    }
                    using (OpenAccessCommand command = new OpenAccessCommand("SELECT n, s FROM pm_trace ORDER BY n", connection))
                    {
                        Assert.Equal(new[] { "1|a", "2|b", "3|c" }, Rows(command));
                    }
                    Run(connection, "DROP TABLE pm_trace");
                }
                string text = StandInServer.ReadTrace(file);
                Assert.Contains("CommandText:      INSERT INTO pm_trace VALUES (?, ?)", text);
                // The trace lists each parameter with its position, name, direction and type.
                Assert.Contains("Par #1: k, Input, Int32", text);
            }
            finally
            {
                // EnableTrace is a static setting, so finally switches it off to keep tracing out
                // of other tests.
                OpenAccessTrace.EnableTrace = 0;
                File.Delete(file);
            }
        }

        [Fact]
        public void EscapesInCommandTextSelectTheRightRows()
        {
            using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString()))
            {
                connection.Open();
                Run(connection, "DROP TABLE IF EXISTS pm_esc_b");
                Run(connection, "DROP TABLE IF EXISTS pm_esc_a");
                Run(connection, "CREATE TABLE pm_esc_a (n int, s varchar(10), d date, t timestamp)");
                Run(connection, "CREATE TABLE pm_esc_b (n int, x varchar(10))");
                Run(connection, "INSERT INTO pm_esc_a VALUES (1, 'abc', '2024-01-02', '2024-01-02 10:00:00'), (2, 'Def', '2024-03-04', '2024-03-04 12:30:00')");
                Run(connection, "INSERT INTO pm_esc_b VALUES (2, 'x')");
                // The {d ...} and {ts ...} escapes become date and timestamp literals.
                using (OpenAccessCommand command = new OpenAccessCommand("SELECT n FROM pm_esc_a WHERE d = {d '2024-03-04'}", connection))
                {
                    Assert.Equal(new[] { "2" }, Rows(command));
                }
                using (OpenAccessCommand command = new OpenAccessCommand("SELECT n FROM pm_esc_a WHERE t < {ts '2024-03-04 12:45:00'} ORDER BY n", connection))
                {
                    Assert.Equal(new[] { "1", "2" }, Rows(command));
                }
                // Only 'Def' starts with D and has a date before today. SUBSTRING(s, 2, 2) gives
                // 'ef', CHAR(65) gives 'A' and LENGTH gives 3.
                using (OpenAccessCommand command = new OpenAccessCommand("SELECT {fn SUBSTRING(s, 2, 2)}, {fn CHAR(65)}, {fn LENGTH(s)} FROM pm_esc_a WHERE {fn SUBSTRING(s, 1, 1)} = 'D' AND d < {fn CURDATE()}", connection))
                {
                    Assert.Equal(new[] { "ef|A|3" }, Rows(command));
                }
                // INSERT(s, 2, 1, 'XY') replaces the 'e' of 'Def' to give DXYf. TRUNCATE(2.789, 2)
                // cuts the value to 2.78, and RAND() < 1 comes back as True.
                using (OpenAccessCommand command = new OpenAccessCommand("SELECT {fn UCASE(s)}, {fn LCASE(s)}, {fn IFNULL(NULL, s)}, {fn INSERT(s, 2, 1, 'XY')}, {fn LOCATE('f', s, ?)}, {fn LOCATE('e', s, 3)}, " +
                    "{fn POSITION('e', 'x', s)}, {fn SPACE(2)}, {fn CONVERT(n, SQL_VARCHAR)}, {fn DAYNAME(d)}, {fn MONTHNAME(d)}, {fn DAYOFMONTH(d)}, {fn DAYOFWEEK(d)}, {fn DAYOFYEAR(d)}, " +
                    "{fn MONTH(d)}, {fn QUARTER(d)}, {fn WEEK({d '2024-03-03'})}, {fn YEAR(d)}, {fn HOUR(t)}, {fn MINUTE(t)}, {fn SECOND(t)}, {fn CONVERT({fn TIMESTAMPADD(SQL_TSI_MONTH, 1, t)}, SQL_VARCHAR)}, " +
                    "{fn TIMESTAMPDIFF(SQL_TSI_DAY, t, {ts '2024-03-06 12:00:00'})}, {fn TRUNCATE(2.789, 2)}, {fn RAND()} < 1 FROM pm_esc_a WHERE n = 2", connection))
                {
                    // This value fills the single ? marker, the start position of LOCATE. 'f' in
                    // 'Def' searched from 2 is found at 3, while 'e' searched from 3 is not found
                    // and gives 0.
                    command.Parameters.AddWithValue("start", 2);
                    Assert.Equal(new[] { "DEF|def|Def|DXYf|3|0|2|  |2|Monday|March|4|2|64|3|1|10|2024|12|30|0|2024-04-04 12:30:00|1|2.78|True" }, Rows(command));
                }
                // {oj ...} marks an outer join. Row 1 has no match, so its x field is empty.
                using (OpenAccessCommand command = new OpenAccessCommand("SELECT a.n, b.x FROM {oj pm_esc_a a LEFT OUTER JOIN pm_esc_b b ON a.n = b.n} ORDER BY a.n", connection))
                {
                    Assert.Equal(new[] { "1|", "2|x" }, Rows(command));
                }
                Run(connection, "DROP TABLE pm_esc_b");
                Run(connection, "DROP TABLE pm_esc_a");
                // A marker left without a value is PostgreSQL's error, not a NULL.
                Assert.Throws<OpenAccessException>(() => Rows(new OpenAccessCommand("SELECT 1 WHERE 1 = ?", connection)));
            }
        }
    }
}
