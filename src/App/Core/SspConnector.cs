/*
 * Runs the client half of the SSP attribute handshake. WriteClientAttributes sends a preamble, an
 * attribute count, then integer and string packets that give the protocol range, client type and
 * version, an optional product version and the requested types. CreateProvider opens a stream on
 * the connection and passes it to ReadServerAttributes. That method checks the same preamble,
 * collects the server's packets by id and rejects incompatible replies. It then installs any
 * cipher named by the encryption attribute on the connection and returns a provider chosen by the
 * selected protocol version, and the stream is closed whether this succeeds or throws.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using BriveNia.SuiteAnalyticsConnect;
using App.Resources;
using App.Security;
using App.Encryption;
using Connections;

namespace App.Core
{
	internal class SspConnector
	{
		/// <summary>
		/// Shared encoding used to build the WireReader in CreateProvider.
		/// </summary>
		internal static ServerEncoding asciiEncoding = ServerEncoding.AsciiEncoding;

		/// <summary>
		/// Type mask that is sent as the request and that the server must send back exactly.
		/// </summary>
		private const int SUPPORTED_TYPES = 2047;

		/// <summary>
		/// Lower and upper bounds of the protocol versions offered; the server's selection must
		/// fall between them, inclusive.
		/// </summary>
		private const int SUPPORTED_MINSSP = 7;

		private const int SUPPORTED_MAXSSP = 9;

		/// <summary>
		/// netSession is also changed here: an encryption attribute in the reply installs a byte
		/// transform on it before this method returns.
		/// </summary>
		public static ProviderBase CreateProvider(ConnectionBase netSession, OpenAccessSession session)
		{
			Stream stream = null;
			try
			{
				stream = netSession.Open(session);
				WireReader reader = new WireReader(asciiEncoding);
				reader.SetStream(stream);
				return ReadServerAttributes(reader, netSession);
			}
			finally
			{
				// The null check covers Open throwing before a stream was assigned.
				if (stream != null)
				{
					stream.Close();
				}
			}
		}

		internal static void WriteClientAttributes(WireWriter writer)
		{
			// The packets written here must stay in step with the count below, since each WriteTo
			// adds one attribute.
			writer.WritePreamble();
			StringPacket productVersion = null;
			// A failure to read the file version is swallowed, so the handshake still goes ahead
			// without the version packet.
			try
			{
				productVersion = new StringPacket(SspAttribute.kSSP_ATTR_INFO_CLIENTPRODVERSION, GetProductVersion());
			}
			catch (Exception)
			{
			}
			// The count covers the version packet only when the version could be read.
			writer.WriteInt(productVersion != null ? 6 : 5);
			new IntegerPacket(SspAttribute.kSSP_ATTR_REQUESTED_MINSSP, SUPPORTED_MINSSP).WriteTo(writer);
			new IntegerPacket(SspAttribute.kSSP_ATTR_REQUESTED_MAXSSP, SUPPORTED_MAXSSP).WriteTo(writer);
			new IntegerPacket(SspAttribute.kSSP_ATTR_INFO_CLIENTTYPE, DriverFlags.CLIENTTYPE_ADODOTNET).WriteTo(writer);
			new IntegerPacket(SspAttribute.kSSP_ATTR_INFO_CLIENTVERSION, 1).WriteTo(writer);
			if (productVersion != null)
			{
				productVersion.WriteTo(writer);
			}
			// The reply check on SELECTED_TYPES expects this same mask back.
			new IntegerPacket(SspAttribute.kSSP_ATTR_REQUESTED_TYPES, SUPPORTED_TYPES).WriteTo(writer);
		}

		/// <summary>
		/// A required attribute that is missing comes back null from the Hashtable, so reading
		/// .data throws NullReferenceException, which the outer catch turns into
		/// SSP_CONNECT_INCOMPATIBLE.
		/// </summary>
		private static ProviderBase ReadServerAttributes(WireReader reader, ConnectionBase connection)
		{
			int serverVersion = 0;
			int sspVersion = 0;
			// Used when the server sends no charset attribute.
			string charset = "ASCII";
			try
			{
				VerifyPreamble(reader);
				Hashtable attributes = new Hashtable();
				int count = reader.ReadInt();
				IntegerPacket intAttr;
				StringPacket charsetAttr;
				IntegerPacket encryptionAttr;
				try
				{
					int i = 0;
					// A duplicate id overwrites the earlier packet, so the last one wins; a null
					// packet is skipped but still counts toward count.
					while (i < count)
					{
						PacketBase packet = PacketBase.Read(reader);
						if (packet != null)
						{
							attributes[packet.id] = packet;
						}
						i++;
						continue;
					}
				}
				catch
				{
					// Any failure while reading packets is reported as a protocol error in place
					// of its original exception.
					throw OpenAccessException.FromCode(ErrorCode.SSP_CONNECT_PROTOCOLERROR);
				}
				intAttr = (IntegerPacket)attributes[SspAttribute.kSSP_ATTR_INFO_SERVERTYPE];
				if (intAttr.data != 1)
				{
					throw OpenAccessException.FromCode(ErrorCode.SSP_CONNECT_INCOMPATIBLE);
				}
				intAttr = (IntegerPacket)attributes[SspAttribute.kSSP_ATTR_INFO_SERVERVERSION];
				// The server version must be at least this value; the value is kept and passed to
				// the provider.
				if (intAttr.data < 83886080)
				{
					throw OpenAccessException.FromCode(ErrorCode.SSP_CONNECT_INCOMPATIBLE);
				}
				serverVersion = intAttr.data;
				intAttr = (IntegerPacket)attributes[SspAttribute.kSSP_ATTR_SELECTED_SSP];
				if (intAttr.data < SUPPORTED_MINSSP || intAttr.data > SUPPORTED_MAXSSP)
				{
					throw OpenAccessException.FromCode(ErrorCode.SSP_CONNECT_INCOMPATIBLE);
				}
				sspVersion = intAttr.data;
				intAttr = (IntegerPacket)attributes[SspAttribute.kSSP_ATTR_SELECTED_TYPES];
				// Together these two checks require the selected mask to equal SUPPORTED_TYPES
				// exactly: the first fails if a requested bit is missing, the second if an extra
				// bit is set, so a reply of 4095 passes the first and fails the second.
				if ((intAttr.data & SUPPORTED_TYPES) != SUPPORTED_TYPES)
				{
					throw OpenAccessException.FromCode(ErrorCode.SSP_CONNECT_INCOMPATIBLE);
				}
				if ((intAttr.data | SUPPORTED_TYPES) != SUPPORTED_TYPES)
				{
					throw OpenAccessException.FromCode(ErrorCode.SSP_CONNECT_INCOMPATIBLE);
				}
				charsetAttr = (StringPacket)attributes[SspAttribute.kSSP_ATTR_INFO_CHARSET];
				if (charsetAttr != null)
				{
					charset = charsetAttr.data;
				}
				encryptionAttr = (IntegerPacket)attributes[SspAttribute.kSSP_ATTR_INFO_ENCRYPTION];
				// With no encryption attribute, or with NONE, the connection keeps whatever
				// transform it already had.
				if (encryptionAttr != null)
				{
					EncryptionType encryptionType = (EncryptionType)encryptionAttr.data;
					switch (encryptionType)
					{
					case EncryptionType.kSSP_ATTR_ENCRYPTION_NONE:
						break;
					case EncryptionType.kSSP_ATTR_ENCRYPTION_DES:
					{
						Packet initVector = (Packet)attributes[SspAttribute.kSSP_ATTR_INFO_ENC_INITVECT];
						if (initVector == null)
						{
							throw OpenAccessException.FromCode(ErrorCode.SSP_NO_INITVECT);
						}
						// DES and 3DES both need an 8-byte initialisation vector, and the error
						// carries the actual and expected lengths.
						if (initVector.data.Length != 8)
						{
							throw OpenAccessException.FromCodeWithArgs(ErrorCode.SSP_IV_SIZE, new string[] { initVector.data.Length.ToString(), 8.ToString() });
						}
						ByteTransform cipher = new DesCipher(initVector.data);
						connection.SetTransform(cipher);
						break;
					}
					case EncryptionType.kSSP_ATTR_ENCRYPTION_3DES:
					{
						Packet initVector = (Packet)attributes[SspAttribute.kSSP_ATTR_INFO_ENC_INITVECT];
						if (initVector == null)
						{
							throw OpenAccessException.FromCode(ErrorCode.SSP_NO_INITVECT);
						}
						if (initVector.data.Length != 8)
						{
							throw OpenAccessException.FromCodeWithArgs(ErrorCode.SSP_IV_SIZE, new string[] { initVector.data.Length.ToString(), 8.ToString() });
						}
						ByteTransform cipher = new TripleDesCipher(initVector.data);
						connection.SetTransform(cipher);
						break;
					}
					case EncryptionType.kSSP_ATTR_ENCRYPTION_BYTESWAP:
					{
						Packet initVector = (Packet)attributes[SspAttribute.kSSP_ATTR_INFO_ENC_INITVECT];
						if (initVector == null)
						{
							throw OpenAccessException.FromCode(ErrorCode.SSP_NO_INITVECT);
						}
						// The byte-swap cipher takes a 2-byte vector, and its size error is raised
						// without arguments.
						if (initVector.data.Length != 2)
						{
							throw OpenAccessException.FromCode(ErrorCode.SSP_IV_SIZE);
						}
						ByteTransform cipher = new SubstitutionCipher(initVector.data);
						connection.SetTransform(cipher);
						break;
					}
					default:
						// An encryption value outside the known cases rejects the connection.
						throw OpenAccessException.FromCode(ErrorCode.SSP_UNKNOWN_ENC);
					}
				}
			}
			catch (NullReferenceException)
			{
				throw OpenAccessException.FromCode(ErrorCode.SSP_CONNECT_INCOMPATIBLE);
			}
			// A selected version that matches none of the three constants is rejected below.
			if (sspVersion == DriverFlags.kSSPP_VERSION7)
			{
				return new Ssp7Provider(charset, serverVersion);
			}
			if (sspVersion == DriverFlags.kSSPP_VERSION8)
			{
				return new Version8Factory(charset, serverVersion);
			}
			if (sspVersion == DriverFlags.kSSPP_VERSION9)
			{
				return new AbortSpdu.Version9Factory(charset, serverVersion);
			}
			throw OpenAccessException.FromCode(ErrorCode.SSP_CONNECT_INCOMPATIBLE);
		}

		private static string GetProductVersion()
		{
			try
			{
				string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
				int position = 0;
				int dots = 1;
				while (true)
				{
					position = version.IndexOf('.', position + 1);
					dots++;
					if (dots >= 4)
					{
						break;
					}
					continue;
				}
				version = version.Remove(position + 1, 2);
				return version;
			}
			catch (Exception inner)
			{
				// Any failure, such as a null FileVersion or fewer than two characters after the
				// third dot, is rethrown wrapped, and WriteClientAttributes catches it and leaves
				// out the version packet.
				throw new Exception("BriveNia.SuiteAnalyticsConnect properties could not be located", inner);
			}
		}

		/// <summary>
		/// Compares the next bytes from the server with the same preamble WireWriter sends; a short
		/// read or any differing byte fails with SSP_CONNECT_NOTSL.
		/// </summary>
		private static void VerifyPreamble(WireReader reader)
		{
			int length = WireWriter.Preamble.Length;
			byte[] array = reader.ReadBytes(length);
			if (array.Length != length)
			{
				throw OpenAccessException.FromCode(ErrorCode.SSP_CONNECT_NOTSL);
			}
			for (int i = 0; i < length; i++)
			{
				if (array[i] != WireWriter.Preamble[i])
				{
					throw OpenAccessException.FromCode(ErrorCode.SSP_CONNECT_NOTSL);
				}
			}
		}
	}
}
