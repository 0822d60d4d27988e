/*
 * Runs transaction, timeout, cancel and notice behaviour end to end through OpenAccessConnection
 * against the PostgreSQL-backed server that the shared "server" collection fixture starts. Each
 * test opens its own connection from the fixture's connection string. It issues SQL through
 * Scalar, passing a transaction where the statement must run inside one. Tables are dropped if
 * present before they are created, so a table left over from an earlier run cannot make CREATE
 * TABLE fail, and they are dropped again at the end.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using BriveNia.SuiteAnalyticsConnect;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Joins the collection whose fixture is a single StandInServer, so every class in it shares
    /// one server process and xUnit does not run them in parallel with each other.
    /// </summary>
    [Collection("server")]
    public class TransactionTests
    {
        private readonly StandInServer server_;

        /// <summary>
        /// xUnit passes the collection's fixture instance here.
        /// </summary>
        public TransactionTests(StandInServer server)
        {
            server_ = server;
        }

        /// <summary>
        /// Uses one command per statement. transaction defaults to null, so a call without it runs
        /// the statement with no transaction object attached.
        /// </summary>
        private static object Scalar(OpenAccessConnection connection, string sql, OpenAccessTransaction transaction = null)
        {
            using (OpenAccessCommand command = new OpenAccessCommand(sql, connection))
            {
                command.Transaction = transaction;
                return command.ExecuteScalar();
            }
        }

        [Fact]
        public void CommitKeepsRowsRollbackDropsThem()
        {
            using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString()))
            {
                connection.Open();
                Scalar(connection, "DROP TABLE IF EXISTS tx_commit");
                Scalar(connection, "CREATE TABLE tx_commit (id int)");
                OpenAccessTransaction transaction = connection.BeginTransaction();
                // The first insert is committed, so row 1 must survive everything that follows.
                Scalar(connection, "INSERT INTO tx_commit VALUES (1)", transaction);
                transaction.Commit();
                transaction = connection.BeginTransaction();
                Scalar(connection, "INSERT INTO tx_commit VALUES (2)", transaction);
                // Inside the open transaction both rows are visible: the committed 1 plus the
                // uncommitted 2.
                Assert.Equal(2L, Convert.ToInt64(Scalar(connection, "SELECT count(*) FROM tx_commit", transaction)));
                transaction.Rollback();
                // After the rollback only the committed row remains, so the count drops from 2 to
                // 1.
                Assert.Equal(1L, Convert.ToInt64(Scalar(connection, "SELECT count(*) FROM tx_commit")));
                Scalar(connection, "DROP TABLE tx_commit");
            }
        }

        [Fact]
        public void IsolationLevelReachesTheServer()
        {
            using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString()))
            {
                connection.Open();
                // Each level differs from the one before, so every transaction has to change the session's level.
                foreach (IsolationLevel level in new[] { IsolationLevel.Serializable, IsolationLevel.ReadCommitted, IsolationLevel.RepeatableRead })
                {
                    OpenAccessTransaction transaction = connection.BeginTransaction(level);
                    Assert.Equal(level, transaction.IsolationLevel);
                    // PostgreSQL reports levels such as "repeatable read". Removing the spaces and
                    // comparing case-insensitively (the true argument) matches that to the enum
                    // name RepeatableRead.
                    Assert.Equal(level.ToString(), ((string)Scalar(connection, "SELECT current_setting('transaction_isolation')", transaction)).Replace(" ", ""), true);
                    transaction.Rollback();
                }
            }
        }

        [Theory]
        [InlineData("pooling=true;")]
        [InlineData("pooling=false;")]
        public void CloseRollsBackAnOpenTransaction(string pooling)
        {
            // A separate table name for each theory row keeps the pooled and unpooled cases off
            // each other's table.
            string table = "tx_close_" + (pooling.Contains("true") ? "pooled" : "unpooled");
            using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString(pooling)))
            {
                connection.Open();
                Scalar(connection, "DROP TABLE IF EXISTS " + table);
                Scalar(connection, "CREATE TABLE " + table + " (id int)");
                OpenAccessTransaction transaction = connection.BeginTransaction();
                Scalar(connection, "INSERT INTO " + table + " VALUES (1)", transaction);
                // The connection is closed with the transaction still open. With pooling the
                // physical connection can go back to the pool, so for the next count to be 0 the
                // rollback must happen on close in both modes.
                connection.Close();
                connection.Open();
                // This runs outside any transaction; a count of 0 shows the insert was rolled back
                // and not committed.
                Assert.Equal(0L, Convert.ToInt64(Scalar(connection, "SELECT count(*) FROM " + table)));
                Scalar(connection, "DROP TABLE " + table);
            }
        }

        [Fact]
        public void CommandTimeoutStopsALongStatement()
        {
            using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString()))
            {
                connection.Open();
                using (OpenAccessCommand command = new OpenAccessCommand("SELECT pg_sleep(30)", connection))
                {
                    // One second against a 30-second sleep: finishing in under 10 seconds shows
                    // the statement was stopped and did not complete.
                    command.CommandTimeout = 1;
                    Stopwatch watch = Stopwatch.StartNew();
                    OpenAccessException e = Assert.Throws<OpenAccessException>(() => command.ExecuteNonQuery());
                    Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), watch.Elapsed.ToString());
                    // HYT00 is the ODBC SQLSTATE for an expired timeout.
                    Assert.Equal("HYT00", e.SqlState);
                    Assert.Contains("Timeout", e.Message);
                }
                // The statement's own error leaves the connection usable.
                Assert.Equal(1, Convert.ToInt32(Scalar(connection, "SELECT 1")));
            }
        }

        [Fact]
        public async Task CancelFromAnotherThreadStopsALongStatement()
        {
            using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString()))
            {
                connection.Open();
                using (OpenAccessCommand command = new OpenAccessCommand("SELECT pg_sleep(30)", connection))
                {
                    Stopwatch watch = Stopwatch.StartNew();
                    // The one-second delay gives ExecuteNonQuery time to send the statement before
                    // Cancel is called from the other thread.
                    Task cancel = Task.Run(() => { Thread.Sleep(1000); command.Cancel(); });
                    OpenAccessException e = Assert.Throws<OpenAccessException>(() => command.ExecuteNonQuery());
                    // Awaiting the task brings out any exception that Cancel threw.
                    await cancel;
                    Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), watch.Elapsed.ToString());
                    // 57014 is PostgreSQL's SQLSTATE for a query cancelled on request.
                    Assert.Equal("57014", e.SqlState);
                }
                // The statement's own error leaves the connection usable.
                Assert.Equal(1, Convert.ToInt32(Scalar(connection, "SELECT 1")));
            }
        }

        [Fact]
        public void ServerNoticeRaisesInfoMessage()
        {
            using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString()))
            {
                string message = null;
                // Attached before Open so that notices raised at any point are caught. Each
                // message overwrites the previous one, so the assert sees the last.
                connection.InfoMessage += (sender, e) => message = e.Message;
                connection.Open();
                // The DO block only raises a notice and returns no row.
                Scalar(connection, "DO $$ BEGIN RAISE NOTICE 'hello'; END $$");
                Assert.Contains("hello", message);
            }
        }
    }
}
