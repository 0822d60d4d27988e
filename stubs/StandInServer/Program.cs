// Stand-in for the real database server: listens for the driver and hands every request to PostgreSQL.
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace StandInServer
{
	/// <summary>Command-line options shared by all sessions.</summary>
	internal static class Options
	{
		public static int Port = 19986;
		public static string PgHost = "127.0.0.1";
		public static int PgPort = 5432;
		public static string PgDatabase = "backend";
		public static string DefaultUser = "backend";
		public static string DefaultPassword = "backend";
		public static bool AnonymousOnly;
		public static bool Verbose;
		public static bool TextAsVarchar;
		public static string Charset = "UTF-8";
		/// <summary>Server version sent in the connect reply (attribute 7): 6.0.0003 enables every client feature gate.</summary>
		public static int ServerVersion = 0x06000003;
		/// <summary>SSP level selected in the connect reply (attribute 3).</summary>
		public static int SspLevel = 8;

		public static void Log(string text)
		{
			if (Verbose)
			{
				Console.Error.WriteLine("[stand-in] " + text);
			}
		}
	}

	internal static class Program
	{
		private const string Usage = "StandInServer [port] [--pg-host H] [--pg-port N] [--database D] [--user U] [--password P] [--anonymous] [--charset NAME] [--text-as-varchar] [--verbose]";
		private static X509Certificate2 certificate_;

		public static int Main(string[] args)
		{
			for (int i = 0; i < args.Length; i++)
			{
				string a = args[i];
				string next = i + 1 < args.Length ? args[i + 1] : null;
				switch (a)
				{
				case "--pg-host": Options.PgHost = next; i++; break;
				case "--pg-port": Options.PgPort = int.Parse(next); i++; break;
				case "--database": Options.PgDatabase = next; i++; break;
				case "--user": Options.DefaultUser = next; i++; break;
				case "--password": Options.DefaultPassword = next; i++; break;
				case "--charset": Options.Charset = next; i++; break;
				case "--port": Options.Port = int.Parse(next); i++; break;
				case "--anonymous": Options.AnonymousOnly = true; break;
				case "--text-as-varchar": Options.TextAsVarchar = true; break;
				case "--verbose": Options.Verbose = true; break;
				default:
					int port;
					if (!int.TryParse(a, out port))
					{
						Console.Error.WriteLine(Usage);
						return 2;
					}
					Options.Port = port;
					break;
				}
			}
			TcpListener listener = new TcpListener(IPAddress.Loopback, Options.Port);
			listener.Start();
			Console.Error.WriteLine("stand-in server listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + ", PostgreSQL " + Options.PgHost + ":" + Options.PgPort + "/" + Options.PgDatabase);
			while (true)
			{
				Socket socket = listener.AcceptSocket();
				Thread thread = new Thread(() => Serve(socket));
				thread.IsBackground = true;
				thread.Start();
			}
		}

		/// <summary>A TLS ClientHello starts with 0x16, a GIOP message with 'G': the first byte tells which one the client speaks.</summary>
		private static void Serve(Socket socket)
		{
			try
			{
				socket.NoDelay = true;
				System.IO.Stream stream = new NetworkStream(socket, true);
				byte[] first = new byte[1];
				if (socket.Receive(first, 0, 1, SocketFlags.Peek) == 1 && first[0] == 0x16)
				{
					SslStream ssl = new SslStream(stream, false);
					ssl.AuthenticateAsServer(Certificate(), false, SslProtocols.None, false);
					Options.Log("TLS " + ssl.SslProtocol);
					stream = ssl;
				}
				new Session(stream, socket).Run();
			}
			catch (Exception e)
			{
				Options.Log("connection ended: " + e.Message);
			}
			finally
			{
				socket.Dispose();
			}
		}

		/// <summary>Self-signed certificate for localhost, made once at first use.</summary>
		private static X509Certificate2 Certificate()
		{
			lock (Usage)
			{
				if (certificate_ == null)
				{
					using (RSA rsa = RSA.Create(2048))
					{
						CertificateRequest request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
						SubjectAlternativeNameBuilder san = new SubjectAlternativeNameBuilder();
						san.AddDnsName("localhost");
						san.AddIpAddress(IPAddress.Loopback);
						request.CertificateExtensions.Add(san.Build());
						request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
						using (X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
						{
							certificate_ = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
						}
					}
				}
				return certificate_;
			}
		}
	}
}
