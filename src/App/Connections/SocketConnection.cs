/*
 * Opens the TCP connection behind ISocketConnection, optionally wrapped in a TLS stream, and then
 * exposes addresses, ports, the stream and receive-timeout control over it. The constructor reads
 * the connect timeout and the encryption choice from the property table. It then runs CreateSocket
 * or CreateSslSocket, either directly or on a pool task bounded by that timeout. Both creators
 * catch their own failures, park the exception in ex_ under exLock_ and return null, so the
 * constructor has to rethrow whatever they stored. After a TLS handshake the SslStream is
 * installed through SetStream, so getStream hands it out instead of the raw socket stream.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Authentication;
using BriveNia.SuiteAnalyticsConnect;

using App.Core;
using App.Resources;
using App.Security;
using Connections;
using ConnectionPooling;

namespace App.Connections
{
    internal class SocketConnection : ISocketConnection, IDisposable
    {
        /// <summary>
        /// The connected client. CreateSslSocket assigns it itself, and Dispose sets it back to
        /// null, after which the port and local address getters return 0 or null.
        /// </summary>
        private WinsockTcpClient socket_;
        private Exception ex_;
        private Object exLock_ = new object();

        /// <summary>
        /// Stream used for traffic: the SslStream after a TLS handshake, otherwise filled lazily by
        /// getStream with the socket's own stream.
        /// </summary>
        internal Stream stream;
        private ConnectionSettings options_;

        // The following method is invoked by the RemoteCertificateValidationDelegate.
        internal bool ValidateServerCertificate(object s,
                        X509Certificate certificate,
                        X509Chain chain,
                        SslPolicyErrors sslPolicyErrors)
        {
            // Accepts at once when the platform reported no policy errors. Otherwise it traces the
            // certificate and chain, then accepts only if the settings turn server certificate
            // validation off; with validation on, any name mismatch or chain error fails the
            // handshake.
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                if (TraceLog.EnableTrace > 0)
                {
                    TraceLog.WriteLine("No errors in SSL certificate validation. Good to go.");
                }
                return true;
            }
            if (TraceLog.EnableTrace > 0)
            {
                TraceLog.TraceServerCertificate(certificate, chain, sslPolicyErrors);
            }
            if (options_.GetValidateServerCertificate() == false)
            {
                return true;
            }
            return false;
        }


        private delegate WinsockTcpClient SocketConnector(String host, int port);

        internal SocketConnection(String host, int port, Hashtable props, ConnectionSettings options)
        {
            options_ = options;

            int timeout;

            // Check for a connection timeout value in the props
            // If it is absent, we set to infinite here
            try
            {
                // The value is in seconds. A missing entry makes the cast yield null and int.Parse
                // throw; that, like unparsable text, is caught below and treated as no limit.
                timeout = int.Parse((string)props[ConnectionFactory.CONNECTTIMEOUT]);
                // Zero also means wait forever, mapped to Int32.MaxValue, the no-limit marker
                // tested below.
                if (timeout == 0)

                {
                    timeout = Int32.MaxValue;
                }
            }
            catch
            {
                timeout = Int32.MaxValue;
            }

            bool encrypted = false;
            try
            {
                // TLS is used only when the encrypted property equals "ssl", ignoring case; any
                // other value or a missing entry leaves a plain socket.
                if (String.Equals((string)props[ConnectionFactory.ENCRYPTED], ConnectionFactory.SSL.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    encrypted = true;
                }
            }
            catch { }

            if (timeout == Int32.MaxValue)
            {
                if (encrypted == true)
                {
                    socket_ = CreateSslSocket(host, port);
                }
                else
                {
                    socket_ = CreateSocket(host, port);
                }
                lock (exLock_)
                {
                    if (ex_ != null)
                    {
                        throw ex_;
                    }
                }
            }
            else
            {
                TimeSpan ts = new TimeSpan(0, 0, timeout);
                SocketConnector connector;

                if (encrypted == true)
                {              
                    connector = CreateSslSocket;
                }
                else
                {              
                    connector = CreateSocket;
                }

                try
                {

                    var task = Task.Run<WinsockTcpClient>(() => connector(host, port));

                    // If the task has not finished within the wait, the constructor gives up with
                    // a connection-timed-out error.
                    if (!task.Wait(ts))
                    {
                        throw OpenAccessException.FromCode(ErrorCode.CONN_TIMEDOUT);
                    }
                    // The task completes normally even when the connect failed, so the stored
                    // exception must be checked before the result is taken as the socket.
                    lock (exLock_)
                    {
                        if (ex_ != null)
                        {
                            throw ex_;
                        }
                    }
                    socket_ = task.ConfigureAwait(false).GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {

                    throw ex;
                }               
            }

            if (TraceLog.EnableTrace > 0)
            {
                TraceLog.WriteLine("Socket Created Successfully. Good to go.");
            }
            socket_.NoDelay = options_.GetTcpNoDelay();
            // Receive timeout is in milliseconds. The product is computed in long and capped, so
            // "30" gives 30000 ms, and the no-limit value Int32.MaxValue seconds becomes
            // Int32.MaxValue ms instead of overflowing.
            socket_.ReceiveTimeout = (int)Math.Min(timeout * 1000L, Int32.MaxValue);
        }

        private WinsockTcpClient CreateSocket(String host, int port)
        {
            try
            {
                if (TraceLog.EnableTrace > 0)
                {
                    TraceLog.WriteRaw("Trying to connect without using SSL Secure Channel. " + Environment.NewLine);
                }
                return new WinsockTcpClient(host, port);
            }
            catch (Exception ex)
            {
                lock (exLock_)
                {
                    ex_ = ex;
                }
            }
            return null;
        }

        private WinsockTcpClient CreateSslSocket(String host, int port)
        {
            try
            {
                if (TraceLog.EnableTrace > 0)
                {
                    TraceLog.WriteRaw("Trying to connect using SSL Secure Channel. " + Environment.NewLine);
                }

                socket_ = new WinsockTcpClient(host, port);

                // leaveInnerStreamOpen is true, so the SslStream wraps the socket's stream without
                // owning it; ValidateServerCertificate decides whether the server certificate is
                // accepted.
                SslStream sslStream = new SslStream(socket_.GetStream(), true, new
                    RemoteCertificateValidationCallback(ValidateServerCertificate), null);

                X509Store store = options_.GetCertificateStore();
                String serverName;
                // The name checked against the certificate is the host passed in, unless the
                // settings give a non-empty name other than "#SERVERNAME#" (matched ignoring
                // case).
                if (options_.GetHostNameInCertificate().Length == 0 ||
                        String.Equals(options_.GetHostNameInCertificate(), "#SERVERNAME#", StringComparison.InvariantCultureIgnoreCase))
                {
                    serverName = host;
                }
                else
                {
                    serverName = options_.GetHostNameInCertificate();
                }
                try
                {
                    // Offers the certificates from the configured store as client certificates,
                    // uses the protocol versions from the settings and skips revocation checking.
                    sslStream.AuthenticateAsClient(serverName,
                        store.Certificates, options_.CryptoProtocolVersion, false);
                    if (TraceLog.EnableTrace > 0)
                    {
                        TraceLog.WriteLine("SSL Protocol Version: " + sslStream.SslProtocol.ToString());
                    }
                }
                catch (AuthenticationException e)
                {
                    throw global::App.Security.ExceptionFactory.CreateExceptionFromCode(542, e);
                }
                catch (IOException e)
                {
                    // Handshake I/O failures are split: a socket time-out underneath becomes error
                    // 12170, anything else a communication link failure.
                    SocketException se = e.InnerException as SocketException;
                    if (se != null && se.ErrorCode == WinsockTcpClient.WSAETIMEDOUT)
                    {
                        // an invalid attempt to connect, a connection attempt
                        // failed because the connected party did not properly
                        // respond after a period of time
                        throw global::App.Security.ExceptionFactory.CreateExceptionFromCode(12170, e);
                    }
                    throw global::App.Security.ExceptionFactory.CreateCommunicationLinkFailure(e);
                }
                SetStream(sslStream);
                return socket_;
            }
            catch (Exception ex)
            {
                // Any failure, including the mapped ones above, closes and clears socket_ before
                // the exception is stored for the constructor to rethrow.
                Dispose();
                lock (exLock_)
                {
                    ex_ = ex;
                }
            }
            return null;
        }

        public void Dispose()
        {
            if (socket_ != null)
            {
                socket_.Close();
                socket_ = null;
            }
        }

        public System.Net.IPAddress getInetAddress()
        {
            try
            {
                // Unlike the other getters, this one turns any exception, not only a null socket,
                // into null.
                return socket_.GetRemoteAddress();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public IPAddress getLocalAddress()
        {
            try
            {
                return socket_.GetLocalAddress();
            }
            catch (System.NullReferenceException)
            {
                return null;
            }
        }

        public int getLocalPort()
        {
            try
            {
                return socket_.GetLocalPort();
            }
            catch (System.NullReferenceException)
            {
                return 0;
            }
        }

        public int getPort()
        {
            try
            {
                return socket_.GetRemotePort();
            }
            catch (System.NullReferenceException)
            {
                return 0;
            }
        }

        public System.IO.Stream getStream()
        {
            if (stream == null)
            {
                stream = socket_.GetStream();
            }
            return stream;
        }

        internal void SetStream(Stream stream)
        {
            this.stream = stream;
        }

        public void ResetSocketBlocking()
        {
            socket_.Client.Blocking = true;
        }

        public int available()
        {
            return socket_.GetAvailable();
        }

        public bool isValid()
        {
            // False after Dispose, when socket_ is null, or when the client reports it is no
            // longer connected.
            return (socket_ != null && socket_.IsConnected() == true);
        }

        /// <summary>
        /// Converts milliseconds back to seconds with integer division, so 1500 ms reads as 1.
        /// </summary>
        public int GetReceiveTimeout()
        {
            // returned in seconds
            return (socket_.ReceiveTimeout / 1000);
        }

        public void SetReceiveTimeout(int value)
        {
            // value must be in seconds, but we need milliseconds
            long millis = value * 1000L;
            // For example, 3000000 seconds is 3000000000 ms, which is above Int32.MaxValue, so
            // 2147483647 ms is stored.
            socket_.ReceiveTimeout = (int)Math.Min(millis, Int32.MaxValue);
        }

        public bool isTimeoutException(System.Exception ex)
        {
            // Counts as a time-out only when the inner exception is a SocketException carrying the
            // time-out or would-block code; any other inner exception, or none, gives false.
            return (ex.InnerException is SocketException &&
                ((ex.InnerException as SocketException).ErrorCode == WinsockTcpClient.WSAETIMEDOUT ||
                    (ex.InnerException as SocketException).ErrorCode == WinsockTcpClient.WSAEWOULDBLOCK));
        }
    }
}
