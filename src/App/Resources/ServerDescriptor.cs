/*
 * Holds one server endpoint, with host, port and data source, as ServerList builds and hands out.
 */
namespace App.Resources;

internal class ServerDescriptor
{
	internal const string footprint = "$Revision$";

	internal int Port;

	internal string Host;

	internal string ServerDataSource;

	internal ServerDescriptor(string host, int port, string serverDataSource)
	{
		Port = port;
		Host = host;
		ServerDataSource = serverDataSource;
	}
}
