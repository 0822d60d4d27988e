/*
 * Pairs a server-side encoding name with the .NET Encoding used for it, and offers one shared
 * ASCII pairing ready for use.
 */
using System.Text;

namespace App.Core {
	internal class ServerEncoding {
		public string serverName;
		public Encoding realEncoding;
		public ServerEncoding(string _serverName, Encoding _realEncoding) { serverName = _serverName; realEncoding = _realEncoding; }
        public static ServerEncoding AsciiEncoding = new ServerEncoding("ASCII", new ASCIIEncoding());
    }
}
