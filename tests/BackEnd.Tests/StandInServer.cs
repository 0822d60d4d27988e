using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Starts the stand-in server (stubs/StandInServer) on a free local port against the local
    /// PostgreSQL that .ci/postgres sets up, and stops it when the tests are done.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly Process process_;
        public readonly int Port;

        public StandInServer() : this("") { }

        internal StandInServer(string options)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "BackEnd.slnx")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            string configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            string server = Path.Combine(dir, "stubs", "StandInServer", "bin", configuration, "net10.0", "StandInServer.dll");
            process_ = Process.Start(new ProcessStartInfo("dotnet", "\"" + server + "\" " + Port + " " + options) { RedirectStandardError = true, UseShellExecute = false });
            process_.ErrorDataReceived += (sender, e) => { };
            process_.BeginErrorReadLine();
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port)) { return; }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("the stand-in server did not start");
        }

        public string ConnectionString(string extra = "")
        {
            return "host=127.0.0.1;port=" + Port + ";user id=backend;password=backend;" + extra;
        }

        /// <summary>
        /// The trace level is process-wide and fixed by the first connection string: this undoes that,
        /// holding the trace lock so that other threads wait until the new level and file are set.
        /// </summary>
        public BriveNia.SuiteAnalyticsConnect.OpenAccessConnection TracedConnection(string file)
        {
            lock (global::ConnectionPooling.TraceLog.TraceLock)
            {
                global::ConnectionPooling.TraceLog.EnableTrace = -1;
                return new BriveNia.SuiteAnalyticsConnect.OpenAccessConnection(ConnectionString("enable trace=1;trace file=" + file + ";"));
            }
        }

        public static string ReadTrace(string file)
        {
            using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        public void Dispose()
        {
            if (!process_.HasExited)
            {
                process_.Kill();
            }
            process_.WaitForExit();
            process_.Dispose();
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<StandInServer> { }
}
