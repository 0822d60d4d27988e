/*
 * Runs the driver against a live StandInServer process shared through the "server" collection
 * fixture. It covers opening and authentication, statement errors, pooling and pool clearing,
 * anonymous logon, failover, load balancing, retrying until a late server starts, and TLS with and
 * without certificate checks. Tests that must not reuse a pooled session add pooling=false, and
 * most build on the fixture's ConnectionString with extra keys appended. ClosedPort supplies a
 * port where nothing listens, so connecting there fails.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using BriveNia.SuiteAnalyticsConnect;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Tests in the "server" collection share one StandInServer fixture, injected through the
    /// constructor, and xUnit does not run them in parallel with each other.
    /// </summary>
    [Collection("server")]
    public class ConnectionTests
    {
        private readonly StandInServer server_;

        public ConnectionTests(StandInServer server)
        {
            server_ = server;
        }

        [Fact]
        public void OpenReportsTheServerAndAWrongPasswordFailsWithTheServersMessage()
        {
            using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString()))
            {
                connection.Open();
                Assert.Equal(ConnectionState.Open, connection.State);
                Assert.False(string.IsNullOrEmpty(connection.ServerVersion));
                Assert.Equal("backend", connection.Database);
            }
            // pooling=false stops a session pooled from the earlier successful open from
            // satisfying the wrong-password logon.
            using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString("password=wrong;pooling=false")))
            {
                OpenAccessException e = Assert.Throws<OpenAccessException>(() => connection.Open());
                Assert.Contains("password authentication failed", e.Message);
            }
        }

        [Fact]
        public void AStatementErrorComesBackAndLeavesTheConnectionOpen()
        {
            using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString()))
            {
                connection.Open();
                // 42P01 is the standard SQLSTATE for an undefined table; afterwards the same
                // connection must stay open and run the next command.
                OpenAccessException e = Assert.Throws<OpenAccessException>(() => new OpenAccessCommand("select * from cn_missing", connection).ExecuteReader());
                Assert.Equal("42P01", e.SqlState);
                Assert.Equal(ConnectionState.Open, connection.State);
                // The expected value is an int, so the scalar has to come back typed as Int32.
                Assert.Equal(1, new OpenAccessCommand("select 1", connection).ExecuteScalar());
            }
        }

        /// <summary>
        /// Binding port 0 lets the OS choose a free port, and stopping the listener leaves that
        /// port closed for the caller to use.
        /// </summary>
        private static int ClosedPort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// The backend process id identifies the server session, so equal ids across opens mean the
        /// same pooled session was reused.
        /// </summary>
        private static object BackendPid(OpenAccessConnection connection)
        {
            using (OpenAccessCommand command = connection.CreateCommand())
            {
                command.CommandText = "select pg_backend_pid()";
                return command.ExecuteScalar();
            }
        }

        [Fact]
        public void PoolingKeepsTheServerSessionUntilClearedAndUnpooledDoesNot()
        {
            using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString("pooling=true")))
            {
                connection.Open();
                object first = BackendPid(connection);
                connection.Close();
                Assert.Equal(ConnectionState.Closed, connection.State);
                connection.Open();
                Assert.Equal(first, BackendPid(connection));
                connection.Close();
                // Clearing the pool drops the idle session, so the next Open starts a new server
                // session; ClearAllPools below does the same for every pool.
                OpenAccessConnection.ClearPool(connection);
                connection.Open();
                object second = BackendPid(connection);
                Assert.NotEqual(first, second);
                connection.Close();
                OpenAccessConnection.ClearAllPools();
                connection.Open();
                Assert.NotEqual(second, BackendPid(connection));
            }
            using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString("pooling=false")))
            {
                connection.Open();
                object first = BackendPid(connection);
                connection.Close();
                connection.Open();
                // Without pooling, each Open creates a new server session, so the id changes.
                Assert.NotEqual(first, BackendPid(connection));
            }
        }

        [Fact]
        public void AnonymousLogonWhereTheServerOffersOnlyThat()
        {
            // A separate server started with --anonymous; the connection string has no user id or
            // password, and current_user returns the identity the server assigns.
            using (StandInServer anonymous = new StandInServer("--anonymous"))
            using (OpenAccessConnection connection = new OpenAccessConnection("host=127.0.0.1;port=" + anonymous.Port + ";pooling=false"))
            {
                connection.Open();
                using (OpenAccessCommand command = connection.CreateCommand())
                {
                    command.CommandText = "select current_user";
                    Assert.Equal("backend", command.ExecuteScalar());
                }
            }
        }

        [Fact]
        public void AnUnknownKeyFailsWithItsName()
        {
            // The unknown key is named in the message, lower-cased and in quotes.
            ArgumentException e = Assert.Throws<ArgumentException>(() => new OpenAccessConnection(server_.ConnectionString("bogus key=1")));
            Assert.Contains("'bogus key'", e.Message);
        }

        [Fact]
        public void FailsOverToAnAlternateWhenTheFirstIsDown()
        {
            // The alternates value is quoted because it contains semicolons; the primary and the
            // first alternate point at closed ports, so only the second alternate, the running
            // server, can accept.
            string alternates = "\"host=127.0.0.1;port=" + ClosedPort() + ", host=127.0.0.1;port=" + server_.Port + "\"";
            using (OpenAccessConnection connection = new OpenAccessConnection("host=127.0.0.1;port=" + ClosedPort() + ";user id=backend;password=backend;pooling=false;alternate servers=" + alternates))
            {
                connection.Open();
                // Port reports the server actually reached, not the one in the connection string.
                Assert.Equal(server_.Port, connection.Port);
            }
        }

        [Fact]
        public void LoadBalancingMovesOnFromAFailedServer()
        {
            string alternates = "\"host=127.0.0.1;port=" + ClosedPort() + ", host=127.0.0.1;port=" + server_.Port + "\"";
            string connectionString = "host=127.0.0.1;port=" + ClosedPort() + ";user id=backend;password=backend;pooling=false;load balancing=true;alternate servers=" + alternates;
            // Eight opens, because with load balancing the starting server can vary, and every
            // open must still end on the live one.
            for (int i = 0; i < 8; i++)
            {
                using (OpenAccessConnection connection = new OpenAccessConnection(connectionString))
                {
                    connection.Open();
                    Assert.Equal(server_.Port, connection.Port);
                }
            }
        }

        [Fact]
        public void RetriesUntilTheServerComesUp()
        {
            int port = ClosedPort();
            // The server dll path is built relative to the test assembly, with the
            // build-configuration folder taken from the name of the test output directory's
            // parent.
            string dll = Path.Combine(Path.GetDirectoryName(typeof(StandInServer).Assembly.Location), "..", "..", "..", "..", "..", "stubs", "StandInServer", "bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0", "StandInServer.dll");
            Process late = null;
            // The server starts 1.5 s in, on the port the first connect finds closed; with retry
            // count 5 and delay 1, Open must keep trying until it comes up.
            Task start = Task.Run(() => { Thread.Sleep(1500); late = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" " + port) { RedirectStandardError = true, UseShellExecute = false }); });
            try
            {
                using (OpenAccessConnection connection = new OpenAccessConnection("host=127.0.0.1;port=" + port + ";user id=backend;password=backend;pooling=false;connection retry count=5;connection retry delay=1"))
                {
                    connection.Open();
                    Assert.Equal(ConnectionState.Open, connection.State);
                }
            }
            finally
            {
                // Waits for the start task so that late is assigned before it is killed, and the
                // process is stopped whether Open succeeded or not.
                start.Wait();
                late.Kill();
                late.WaitForExit();
            }
        }

        [Fact]
        public void TlsWithTheServerCertificateUncheckedAndRefusedWhenChecked()
        {
            // With validation off, the handshake accepts the server's certificate without checking
            // it, and a query runs over the encrypted link.
            using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString("pooling=false;encryption method=SSL;validate server certificate=false")))
            {
                connection.Open();
                using (OpenAccessCommand command = connection.CreateCommand())
                {
                    command.CommandText = "select 40 + 2";
                    Assert.Equal(42, Convert.ToInt32(command.ExecuteScalar()));
                }
            }
            // The same server with validation on must refuse to open, with the TLS
            // AuthenticationException wrapped as the InnerException.
            using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString("pooling=false;encryption method=SSL;validate server certificate=true")))
            {
                OpenAccessException e = Assert.Throws<OpenAccessException>(() => connection.Open());
                Assert.IsType<System.Security.Authentication.AuthenticationException>(e.InnerException);
            }
        }
    }
}
