/*
 * A single shared factory turns a network name, host and port into an ISocketConnection. The
 * static MakeEndPoint overloads forward to the private instance's virtual CreateEndPoint, which
 * always builds a SocketConnection. Whether it uses TLS comes from the property table, not from
 * the network name.
 */
using System;
using System.Collections;

using BriveNia.SuiteAnalyticsConnect;

using App.Connections;
using App.Resources;
using ConnectionPooling;

namespace App.Core
{
    internal class ConnectionFactory
    {
        public const String SOCKET = "socket";
        public const String SSL = "ssl";

        /// <summary>
        /// A mutable static, unlike the names above.
        /// </summary>
        public static String DEFAULT = SOCKET;

        // Connection options
        public const String SSLDEBUG = "ssldebug";
        public const String SSLVERSIONS = "sslversions";
        public const String CONNECTTIMEOUT = "connecttimeout";
        // "socket" or "ssl"
        public const String ENCRYPTED = "encrypted";

        /// <summary>
        /// Created once at class load; every MakeEndPoint call goes through it.
        /// </summary>
        private static readonly ConnectionFactory oneAndOnly = new ConnectionFactory();

        protected ConnectionFactory()
        {
        }

        // Convenience methods

        public static bool IsNetworkName(String name)
        {
            // Case-insensitive, so "SSL" or "Socket" also count as network names.
            return (String.Compare(SOCKET, name, true) == 0 ||
                String.Compare(SSL, name, true) == 0);
        }

        public static ISocketConnection MakeEndPoint(String network,
                                    System.Net.IPAddress address,
                                    int port,
                                    Hashtable props,
                                    ConnectionSettings options)
        {
            // The address is turned into its text form and handled as a host name.
            return MakeEndPoint(network,
                                address.ToString(),
                                port,
                                props,
                                options);
        }

        public static ISocketConnection MakeEndPoint(String network,
                                    String host,
                                    int port,
                                    Hashtable props,
                                    ConnectionSettings options)
        {
            return oneAndOnly.CreateEndPoint(network, host, port, props, options);
        }

        // Instance stuff

        protected virtual ISocketConnection CreateEndPoint(String network,
                            String host,
                            int port,
                            Hashtable props,
                            ConnectionSettings options)
        {
            // The network name is used only in the error message below.
            try
            {
                return new SocketConnection(host, port, props, options);
            }
            catch (TypeLoadException)
            {
                // A missing type while constructing the connection is reported as an uninstalled
                // protocol, naming the requested network.
                throw OpenAccessException.FromCodeWithArgs(ErrorCode.NOT_INSTALLED_PROTOCOL, new String[] { network });
            }
        }
    }
}
