/*
 * Covers calling routines and adapter updates. It tests stored procedures with input, INOUT and
 * OUT parameters, the {call} and {? = call} escapes, and a function result landing in a
 * ReturnValue parameter. It also tests DeriveParameters reading a procedure signature and
 * OpenAccessCommandBuilder producing the insert, update and delete commands for a DataAdapter.
 * Each test gets an opened connection from Open and drops what it creates.
 */
using System;
using System.Data;
using BriveNia.SuiteAnalyticsConnect;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("server")]
    public class ProcedureAdapterTests
    {
        private readonly StandInServer server_;

        public ProcedureAdapterTests(StandInServer server)
        {
            server_ = server;
        }

        /// <summary>
        /// Returns an already opened connection, which the caller must dispose.
        /// </summary>
        private OpenAccessConnection Open()
        {
            var connection = new OpenAccessConnection(server_.ConnectionString());
            connection.Open();
            return connection;
        }

        private static void Run(OpenAccessConnection connection, string sql)
        {
            using (var command = new OpenAccessCommand(sql, connection))
            {
                command.ExecuteNonQuery();
            }
        }

        [Fact]
        public void StoredProcedureReturnsItsInOutAndOutParameters()
        {
            using (var connection = Open())
            {
                // DROP ROUTINE removes a procedure or a function of that name, so a leftover of
                // either kind cannot block the CREATE.
                Run(connection, "DROP ROUTINE IF EXISTS pa_add");
                Run(connection, "CREATE PROCEDURE pa_add(a int, INOUT b int, OUT s int) LANGUAGE plpgsql AS $$ BEGIN s := a + b; b := b * 10; END $$");
                using (var command = new OpenAccessCommand("pa_add", connection) { CommandType = CommandType.StoredProcedure })
                {
                    command.Parameters.AddWithValue("a", 2);
                    var b = command.Parameters.AddWithValue("b", 3);
                    b.Direction = ParameterDirection.InputOutput;
                    var s = command.Parameters.Add("s", OpenAccessDbType.Int);
                    s.Direction = ParameterDirection.Output;
                    // After execution b holds 3 * 10 = 30 and s holds 2 + 3 = 5. The procedure
                    // computes s before it changes b.
                    command.ExecuteNonQuery();
                    Assert.Equal(30, Convert.ToInt32(b.Value));
                    Assert.Equal(5, Convert.ToInt32(s.Value));
                }
                Run(connection, "DROP PROCEDURE pa_add");
            }
        }

        [Fact]
        public void CallEscapeReturnsTheOutputParameter()
        {
            using (var connection = Open())
            {
                Run(connection, "DROP ROUTINE IF EXISTS pa_square");
                Run(connection, "CREATE PROCEDURE pa_square(a int, OUT s int) LANGUAGE plpgsql AS $$ BEGIN s := a * a; END $$");
                // The escape binds the ? markers in parameter order: a to the first marker and the
                // OUT parameter s to the second.
                using (var command = new OpenAccessCommand("{call pa_square(?, ?)}", connection))
                {
                    command.Parameters.AddWithValue("a", 7);
                    var s = command.Parameters.Add("s", OpenAccessDbType.Int);
                    s.Direction = ParameterDirection.Output;
                    command.ExecuteNonQuery();
                    Assert.Equal(49, Convert.ToInt32(s.Value));
                }
                Run(connection, "DROP PROCEDURE pa_square");
            }
        }

        /// <summary>
        /// Both forms must reach the same function. With StoredProcedure the command text is only
        /// the routine name.
        /// </summary>
        [Theory]
        [InlineData(CommandType.Text, "{? = call pa_twice(?)}")]
        [InlineData(CommandType.StoredProcedure, "pa_twice")]
        public void FunctionResultFillsTheReturnValueParameter(CommandType type, string text)
        {
            using (var connection = Open())
            {
                Run(connection, "DROP ROUTINE IF EXISTS pa_twice");
                Run(connection, "CREATE FUNCTION pa_twice(a int) RETURNS int LANGUAGE sql AS $$ SELECT a * 2 $$");
                using (var command = new OpenAccessCommand(text, connection) { CommandType = type })
                {
                    command.Parameters.AddWithValue("a", 21);
                    var result = command.Parameters.Add("r", OpenAccessDbType.Int);
                    // The ReturnValue parameter receives the function result, 21 * 2 = 42.
                    result.Direction = ParameterDirection.ReturnValue;
                    command.ExecuteNonQuery();
                    Assert.Equal(42, Convert.ToInt32(result.Value));
                }
                Run(connection, "DROP FUNCTION pa_twice");
            }
        }

        [Fact]
        public void DeriveParametersReadsTheProcedureSignature()
        {
            using (var connection = Open())
            {
                Run(connection, "DROP ROUTINE IF EXISTS pa_derive");
                Run(connection, "CREATE PROCEDURE pa_derive(a int, INOUT b bigint, OUT c numeric) LANGUAGE plpgsql AS $$ BEGIN c := a + b; END $$");
                using (var command = new OpenAccessCommand("pa_derive", connection) { CommandType = CommandType.StoredProcedure })
                {
                    // DeriveParameters fills the empty collection from the procedure's
                    // declaration, taking names, directions and types in declaration order.
                    OpenAccessCommandBuilder.DeriveParameters(command);
                    var p = command.Parameters;
                    Assert.Equal(3, p.Count);
                    Assert.Equal("a b c", p[0].ParameterName + " " + p[1].ParameterName + " " + p[2].ParameterName);
                    Assert.Equal(new[] { ParameterDirection.Input, ParameterDirection.InputOutput, ParameterDirection.Output }, new[] { p[0].Direction, p[1].Direction, p[2].Direction });
                    // int maps to Int, bigint to BigInt and numeric to Decimal.
                    Assert.Equal(new[] { OpenAccessDbType.Int, OpenAccessDbType.BigInt, OpenAccessDbType.Decimal }, new[] { p[0].OpenAccessDbType, p[1].OpenAccessDbType, p[2].OpenAccessDbType });
                }
                Run(connection, "DROP PROCEDURE pa_derive");
            }
        }

        [Fact]
        public void AdapterUpdateInsertsUpdatesAndDeletesThroughTheCommandBuilder()
        {
            using (var connection = Open())
            {
                Run(connection, "DROP TABLE IF EXISTS pa_items");
                Run(connection, "CREATE TABLE pa_items (id int PRIMARY KEY, name varchar(20))");
                Run(connection, "INSERT INTO pa_items VALUES (1, 'one'), (2, 'two')");
                var adapter = new OpenAccessDataAdapter("SELECT id, name FROM pa_items ORDER BY id", connection);
                // Creating the builder with the adapter lets Update obtain insert, update and
                // delete commands generated from the select.
                var builder = new OpenAccessCommandBuilder(adapter);
                int updating = 0, updated = 0;
                // RowUpdating counts each row about to be sent, and RowUpdated adds up the rows
                // each command affected.
                adapter.RowUpdating += (sender, e) => updating++;
                adapter.RowUpdated += (sender, e) => updated += e.RecordsAffected;
                var table = new DataTable();
                Assert.Equal(2, adapter.Fill(table));
                // One row is modified, one deleted and one added, so Update sends three commands
                // and reports 3 affected rows.
                table.Rows[0]["name"] = "uno";
                table.Rows[1].Delete();
                table.Rows.Add(3, "three");
                Assert.Equal(3, adapter.Update(table));
                Assert.Equal(3, updating);
                Assert.Equal(3, updated);
                var check = new DataTable();
                // Refilling reads back what the server now holds, in which row 2 is gone.
                adapter.Fill(check);
                Assert.Equal("1 uno|3 three", string.Join("|", Array.ConvertAll(check.Select(), r => r[0] + " " + r[1])));
                Run(connection, "DROP TABLE pa_items");
            }
        }

        [Fact]
        public void CommandBuilderRefusesASelectOverAJoin()
        {
            using (var connection = Open())
            {
                // Both tables are named in one statement, so they are dropped together.
                Run(connection, "DROP TABLE IF EXISTS pa_left, pa_right");
                Run(connection, "CREATE TABLE pa_left (id int PRIMARY KEY, name varchar(20))");
                Run(connection, "CREATE TABLE pa_right (id int PRIMARY KEY, note varchar(20))");
                var adapter = new OpenAccessDataAdapter("SELECT l.id, l.name, r.note FROM pa_left l JOIN pa_right r ON r.id = l.id", connection);
                var builder = new OpenAccessCommandBuilder(adapter);
                // DbCommandBuilder's own refusal (CommonStrings.CannotUpdateJoin is a leftover the builder never used).
                var error = Assert.Throws<InvalidOperationException>(() => builder.GetUpdateCommand());
                // Only a phrase of the message is checked, because the full text comes from
                // framework resources.
                Assert.Contains("multiple base tables", error.Message);
                Run(connection, "DROP TABLE pa_left, pa_right");
            }
        }
    }
}
