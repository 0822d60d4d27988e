/*
 * A TcpClient that connects as soon as it is built and reports its local endpoint. The address and
 * port helpers check Active first and return null, zeros or "0000" when the socket is not
 * connected.
 */
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace ConnectionPooling
{
	internal sealed class SocketClient : TcpClient
	{
		internal SocketClient(string host, int port)
		{
			IPAddress address = null;
			// A literal IP address connects straight to that address; any other string goes to the
			// host-name overload, which resolves the name.
			if (IPAddress.TryParse(host, out address))
			{
				Connect(address, port);
			}
			else
			{
				Connect(host, port);
			}
		}

		internal byte[] LocalAddressBytes()
		{
			byte[] array = null;
			if (Active)
			{
				// Holds four bytes for IPv4 and sixteen for IPv6, so callers must not assume a
				// fixed length.
				array = ((IPEndPoint)base.Client.LocalEndPoint).Address.GetAddressBytes();
			}
			return array;
		}

		[SpecialName]
		internal string LocalAddress()
		{
			if (Active)
			{
				return ((IPEndPoint)base.Client.LocalEndPoint).Address.ToString();
			}
			return null;
		}

		[SpecialName]
		internal string LocalAddressHex()
		{
			byte[] array;
			if (Active)
			{
				array = LocalAddressBytes();
			}
			else
			{
				// When not connected, four zero bytes are used, the length of an IPv4 address, so
				// a hex string is still produced.
				array = new byte[4];
			}
			return App.Resources.ByteUtil.ToHexString(array, array.Length);
		}

		[SpecialName]
		internal string LocalPortHex()
		{
			if (Active)
			{
				// The port is written as four uppercase hex digits, so port 8080 gives "1F90".
				return ((IPEndPoint)base.Client.LocalEndPoint).Port.ToString("X4", CultureInfo.InvariantCulture);
			}
			return "0000";
		}
	}
}
