using System;
using System.Data;
using BriveNia.SuiteAnalyticsConnect;
using Xunit;

namespace BackEnd.Tests
{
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
            using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString("password=wrong;pooling=false")))
            {
                OpenAccessException e = Assert.Throws<OpenAccessException>(() => connection.Open());
                Assert.Contains("password authentication failed", e.Message);
            }
        }
    }
}
