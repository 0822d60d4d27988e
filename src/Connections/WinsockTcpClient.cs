/*
 * A TcpClient with helpers over its underlying Socket: the pending byte count, the local and
 * remote address and port, and a liveness probe. The constants are the standard Windows Sockets
 * error codes, from 10004 upward plus the 11001 to 11004 name resolution codes, kept so callers
 * can compare them with socket error numbers. The address and port helpers read their endpoints
 * from Client. On a socket that is not connected, RemoteEndPoint is null and those calls throw.
 */
using System.Net.Sockets;
namespace Connections
{
	internal class WinsockTcpClient : TcpClient
	{
		private const int WSABASEERR = 10000;
		internal const int WSAEINTR = 10004;
		internal const int WSAEBADF = 10009;
		internal const int WSAEACCES = 10013;
		internal const int WSAEFAULT = 10014;
		internal const int WSAEINVAL = 10022;
		internal const int WSAEMFILE = 10024;
		internal const int WSAEWOULDBLOCK = 10035;
		internal const int WSAEINPROGRESS = 10036;
		internal const int WSAEALREADY = 10037;
		internal const int WSAENOTSOCK = 10038;
		internal const int WSAEDESTADDRREQ = 10039;
		internal const int WSAEMSGSIZE = 10040;
		internal const int WSAEPROTOTYPE = 10041;
		internal const int WSAENOPROTOOPT = 10042;
		internal const int WSAEPROTONOSUPPORT = 10043;
		internal const int WSAESOCKTNOSUPPORT = 10044;
		internal const int WSAEOPNOTSUPP = 10045;
		internal const int WSAEPFNOSUPPORT = 10046;
		internal const int WSAEAFNOSUPPORT = 10047;
		internal const int WSAEADDRINUSE = 10048;
		internal const int WSAEADDRNOTAVAIL = 10049;
		internal const int WSAENETDOWN = 10050;
		internal const int WSAENETUNREACH = 10051;
		internal const int WSAENETRESET = 10052;
		internal const int WSAECONNABORTED = 10053;
		internal const int WSAECONNRESET = 10054;
		internal const int WSAENOBUFS = 10055;
		internal const int WSAEISCONN = 10056;
		internal const int WSAENOTCONN = 10057;
		internal const int WSAESHUTDOWN = 10058;
		internal const int WSAETOOMANYREFS = 10059;
		internal const int WSAETIMEDOUT = 10060;
		internal const int WSAECONNREFUSED = 10061;
		internal const int WSAELOOP = 10062;
		internal const int WSAENAMETOOLONG = 10063;
		internal const int WSAEHOSTDOWN = 10064;
		internal const int WSAEHOSTUNREACH = 10065;
		internal const int WSAENOTEMPTY = 10066;
		internal const int WSAEPROCLIM = 10067;
		internal const int WSAEUSERS = 10068;
		internal const int WSAEDQUOT = 10069;
		internal const int WSAESTALE = 10070;
		internal const int WSAEREMOTE = 10071;
		internal const int WSAEDISCON = 10101;
		internal const int WSASYSNOTREADY = 10091;
		internal const int WSAVERNOTSUPPORTED = 10092;
		internal const int WSANOTINITIALISED = 10093;
		internal const int WSAHOST_NOT_FOUND = 11001;
		internal const int WSATRY_AGAIN = 11002;
		internal const int WSANO_RECOVERY = 11003;
		internal const int WSANO_DATA = 11004;
		internal WinsockTcpClient()
		{
		}
		/// <summary>
		/// This base constructor resolves the host and connects synchronously, so a failure
		/// surfaces here as a SocketException.
		/// </summary>
		internal WinsockTcpClient(string host, int port) : base(host, port)
		{
		}
		internal int GetAvailable()
		{
			// Returns the bytes received but not yet read; it does not wait.
			return Client.Available;
		}
		internal System.Net.IPAddress GetLocalAddress()
		{
			return GetIPAddress(Client.LocalEndPoint);
		}
		internal int GetLocalPort()
		{
			return GetPort(Client.LocalEndPoint);
		}
		internal System.Net.IPAddress GetRemoteAddress()
		{
			return GetIPAddress(Client.RemoteEndPoint);
		}
		internal int GetRemotePort()
		{
			return GetPort(Client.RemoteEndPoint);
		}
		internal bool IsConnected()
		{
			try
			{
				// Poll with a zero timeout reports readable when data is waiting or the peer has
				// closed. Readable with nothing available means the connection was closed, so the
				// result is false. Example: after the peer's FIN, Poll is true and Available is 0,
				// giving false; with data pending the result is true.
				return !(Client.Poll(0, System.Net.Sockets.SelectMode.SelectRead) && Client.Available == 0);
			}
			catch
			{
				// Any exception, such as one from a disposed socket, counts as not connected.
				return false;
			}
		}
		internal static byte[] AddressToBytes(System.Net.IPAddress address)
		{
			// Returns 4 bytes for an IPv4 address and 16 for an IPv6 address.
			return address.GetAddressBytes();
		}
		/// <summary>
		/// Casts to IPEndPoint, so other endpoint types throw InvalidCastException. A dual-mode
		/// socket's IPv4-mapped address is given as IPv4, so an IPv4 connection keeps 6-byte selectors.
		/// </summary>
		internal static System.Net.IPAddress GetIPAddress(System.Net.EndPoint endPoint)
		{
			System.Net.IPAddress address = ((System.Net.IPEndPoint)endPoint).Address;
			return address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address;
		}
		internal static int GetPort(System.Net.EndPoint endPoint)
		{
			// Like GetIPAddress, this throws InvalidCastException for endpoints that are not IP
			// endpoints.
			return ((System.Net.IPEndPoint)endPoint).Port;
		}
	}
}
