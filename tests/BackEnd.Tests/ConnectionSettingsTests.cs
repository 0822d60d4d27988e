/*
 * Exercises connection-string parsing, the session pool and the server list without any server.
 * Parsing runs through SuiteDriver's options cache, the same path the connection's
 * ConnectionString setter takes. FakeManager and FakeSession replace only session creation, so
 * pool limits, reuse, waiting and timeouts run unchanged. ServersOf builds a ServerList from
 * parsed settings so that failover order and load balancing can be traced step by step.
 */
using System;
using System.Linq;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using App.Resources;
using App.Security;
using BriveNia.SuiteAnalyticsConnect;
using ConnectionPooling;
using Xunit;

namespace BackEnd.Tests
{
    public class ConnectionSettingsTests
    {
        // The parse the connection's ConnectionString setter runs (SuiteDriver's options cache).
        private static ConnectionSettings Parse(string connectionString)
        {
            // GetCachedOptions returns the base builder type, so the cast is needed to reach the
            // ConnectionSettings getters.
            return (ConnectionSettings)SuiteDriver.SingletonInstance.GetCachedOptions(new StringBuilder(connectionString));
        }

        [Fact]
        public void AbsentKeysTakeTheirDefaults()
        {
            // Defaults are checked through the connection's own properties and through the parsed
            // settings for the same one-key string.
            var connection = new OpenAccessConnection("Host=db1");
            Assert.Equal(19986, connection.Port);
            Assert.Equal("Default", connection.DataSource);
            Assert.Equal(15, connection.ConnectionTimeout);
            var s = Parse("Host=db1");
            // A tuple puts the six pool and retry defaults in one assertion, and a failure reports
            // the whole tuple at once.
            Assert.Equal((100, 0, true, 0, 3, false), (s.GetMaxPoolSize(), s.GetMinPoolSize(), s.GetPooling(), s.GetConnectionRetryCount(), s.GetConnectionRetryDelay(), s.LoadBalancing));
            Assert.Equal(EncryptionMode.NoEncryption, s.EncryptionMethod);
            Assert.Equal(BindingMode.ANSI, s.GetParameterMode());
            Assert.Equal(1, s.BlockFetchForUpdate);
            Assert.Equal(SslProtocols.Tls12 | (SslProtocols)12288, s.CryptoProtocolVersion);
        }

        [Fact]
        public void AliasesAndCaseMapToTheCanonicalKeys()
        {
            // Mixes aliases (HostName, UID, PWD, AppId, MaxPoolSize), spaces around = and ;,
            // mixed-case keys and values, and a quoted value holding a semicolon; getting "ds;1"
            // back shows that quotes protect the separator.
            var s = Parse("HostName = db2 ; Data Source='ds;1'; UID=scott; PWD=tiger; Connection Lifetime=7; MaxPoolSize=9; AppId=app; LoadBalancing=Yes; Encryption Method=ssl");
            Assert.Equal(("db2", "ds;1", "app", true), (s.Host, s.ServerDataSource, s.ApplicationID, s.LoadBalancing));
            Assert.Equal("scott", s.GetUserId().GetAsClearText().ToString());
            Assert.Equal("tiger", s.GetPassword().GetAsClearText().ToString());
            // Connection Lifetime is read back through GetLoadBalanceTimeout, so the two names set
            // one value.
            Assert.Equal((7, 9), (s.GetLoadBalanceTimeout(), s.GetMaxPoolSize()));
            Assert.Equal(EncryptionMode.SSL, s.EncryptionMethod);
        }

        /// <summary>
        /// Each case gives a fragment that the exception message must contain; keys appear
        /// lower-cased in quotes whatever case was written, so Enlist is reported as 'enlist'.
        /// </summary>
        [Theory]
        [InlineData("Host=h;Bogus=1", "not supported: 'bogus'")]                         // unknown key
        [InlineData("Host=h;Enlist=true", "not supported: 'enlist'")]                    // restricted key
        [InlineData("Host=h;Encrypted Data=true", "not supported: 'encrypted data'")]    // valid but restricted
        [InlineData("Port=1", "'host'")]                                                 // host is required
        [InlineData("Host=h;Pooling=1", "'pooling'")]                                    // true/yes/false/no only
        [InlineData("Host=h;Port=x", "'port'")]                                          // not a number
        [InlineData("Host=h;Port=65536", "'port'")]                                      // out of range
        [InlineData("Host=h;Min Pool Size=5;Max Pool Size=2", "Max Pool Size")]          // max below min
        [InlineData("Host=h;Encryption Method=TLS", "encryption method")]
        [InlineData("Host=h;Crypto Protocol Version=TLS12, TLS13", "crypto protocol")]   // items are not trimmed
        [InlineData("Host=h;Block Fetch For Update=2", "'block fetch for update'")]
        public void InvalidOrRestrictedKeysAreRejected(string connectionString, string reason)
        {
            // ThrowsAny accepts ArgumentException and any type derived from it, so the rules need
            // not all throw the same exception type.
            var e = Assert.ThrowsAny<ArgumentException>(() => new OpenAccessConnection(connectionString));
            Assert.Contains(reason, e.Message);
        }

        /// <summary>
        /// A session whose overrides all do nothing, so the pool can create, hand out, reset and
        /// close it without any I/O.
        /// </summary>
        private sealed class FakeSession : SessionBase
        {
            internal FakeSession(ConnectionPoolManager factory, ConnectionStringBuilderBase options, int id) : base(factory, options, id) { }
            protected override void OpenCore() { }
            internal override void EnlistTransactionCore(Transaction transaction) { }
            internal override void Reset() { }
            protected override void CloseCore() { }
            internal override string ServerVersion() { return "1"; }
            internal override string DatabaseName() { return ""; }
            internal override void ChangeDatabase(string databaseName) { }
            internal override string ComputeCacheKey() { return ""; }
        }

        // Only the pool's own factory seam (CreateConnection) is replaced: opening a real session needs a server.
        private sealed class FakeManager : ConnectionPoolManager
        {
            /// <summary>
            /// Counts the sessions made, using Interlocked because acquires run on two threads; the
            /// pool test expects 1, which shows that every later acquire reused the first session.
            /// </summary>
            internal int Created;
            protected override SessionBase CreateConnection(ConnectionStringBuilderBase options, ClientIdentity identity, int sessionId)
            {
                Interlocked.Increment(ref Created);
                return new FakeSession(this, options, sessionId);
            }
            protected override DatabaseVendor GetLicenseContext() { return DatabaseVendor.SuiteAnalyticsConnect; }
            internal override MetaDataFactory CreateMetaDataFactory(SessionBase session) { return null; }
            /// <summary>
            /// Returns ConnectionSettings, so GetCachedOptions on this manager gives the same
            /// settings type the driver produces.
            /// </summary>
            internal override ConnectionStringBuilderBase ParseOptions(StringBuilder connectionString) { return new ConnectionSettings(connectionString); }
        }

        [Fact]
        public async Task PoolReusesAClosedSessionWaitsWhenFullThenTimesOut()
        {
            var manager = new FakeManager();
            // Max Pool Size=1 fills the pool with one session, and Connection Timeout=1 limits how
            // long an acquire waits once it is full.
            var options = manager.GetCachedOptions(new StringBuilder("Host=h;Max Pool Size=1;Connection Timeout=1"));
            object owner = new object(), waiter = new object();
            SessionBase first = manager.AcquireConnection(owner, options, true);
            manager.ReleaseConnection(first);
            // Release followed by acquire returns the same instance, so a released session goes
            // back to the pool and is not discarded.
            Assert.Same(first, manager.AcquireConnection(owner, options, true));

            Task<SessionBase> pending = Task.Run(() => manager.AcquireConnection(waiter, options, true));
            // 200 ms is well under the 1-second timeout, so a task still pending at this point is
            // blocked waiting and has not failed.
            Thread.Sleep(200);
            Assert.False(pending.IsCompleted);
            manager.ReleaseConnection(first);
            // Releasing the single session hands it to the blocked waiter.
            Assert.Same(first, await pending);

            // The waiter still holds the only session, so this acquire waits out the timeout and
            // throws.
            Assert.Throws<InvalidOperationException>(() => manager.AcquireConnection(owner, options, true));
            Assert.Equal(1, manager.Created);
            // Keeps both owner objects alive until every acquire above has finished.
            GC.KeepAlive(owner);
            GC.KeepAlive(waiter);
        }

        // Builds the list as OpenAccessSession does, from the parsed settings.
        private static ServerList ServersOf(string connectionString)
        {
            var s = Parse(connectionString);
            // Passes the parsed host, port, data source, alternates, balancing flag and retry
            // settings in the same order the session uses.
            return new ServerList(s.Host, s.Port, s.ServerDataSource, s.AlternateServers, s.LoadBalancing, s.GetConnectionRetryCount(), s.GetConnectionRetryDelay());
        }

        [Theory]
        [InlineData(0, "p:1,a:1,b:3")]
        [InlineData(1, "p:1,a:1,b:3,p:1,a:1,b:3")]  // one more pass of the whole list
        public void FailoverTriesAlternatesInTheOrderGiven(int retryCount, string expected)
        {
            // Alternate a has no port and takes the primary's 1, while b uses the host:port form;
            // with retry count 0 the walk is p, a, b and then ends, and count 1 repeats the whole
            // list once for six tries.
            ServerList list = ServersOf("Host=p;Port=1;Alternate Servers='Host=a,Server=b:3';Connection Retry Count=" + retryCount + ";Connection Retry Delay=0");
            var tried = new System.Collections.Generic.List<string>();
            // GetNextServer starts the walk; each failed try is simulated by asking
            // GetAlternateServer for the next one until it returns null.
            for (ServerDescriptor d = list.GetNextServer(); d != null; d = list.GetAlternateServer())
            {
                tried.Add(d.Host + ":" + d.Port);
            }
            Assert.Equal(expected, string.Join(",", tried));
        }

        [Fact]
        public void LoadBalancingSpreadsOverEveryServerAndNeedsAlternates()
        {
            ServerList list = ServersOf("Host=p;Alternate Servers='Host=a,Host=b';Load Balancing=true");
            // Three picks must reach each of the three servers once; sorting the hosts leaves
            // their order unchecked.
            var picked = Enumerable.Range(0, 3).Select(i => list.GetLeastUsedServer().Host).OrderBy(h => h);
            Assert.Equal(new[] { "a", "b", "p" }, picked);
            // With no alternates, both methods still return the primary when load balancing is on.
            ServerList single = ServersOf("Host=p;Load Balancing=true");
            Assert.Equal("p", single.GetLeastUsedServer().Host);
            Assert.Equal("p", single.GetNextServer().Host);
        }
    }
}
