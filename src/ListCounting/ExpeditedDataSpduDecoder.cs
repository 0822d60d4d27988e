/*
 * Reads the user data of a kEXPDATA unit after an already-read header and wraps it in an
 * ExpeditedDataSpdu. The length byte allows up to 255 bytes, but the ExpeditedDataSpdu constructor
 * throws SPDU_USERDATALEN above 14. A 15-byte payload is therefore read in full and then rejected.
 */
using System.IO;
using App.Connections;
using App.Resources;
using Connections;
using BriveNia.SuiteAnalyticsConnect;
namespace ListCounting
{
	internal class ExpeditedDataSpduDecoder : SpduReaderBase
	{
		private ExpeditedDataSpdu spdu;
		private byte[] userData;
		internal ExpeditedDataSpduDecoder(Spdu header, Stream stream) : base(header, stream)
		{
			if (header.getSpduType() != SessionConstants.SpduKind.kEXPDATA)
			{
				throw OpenAccessException.FromCode(ErrorCode.SPDU_TYPE);
			}
			ReadUserData();
			spdu = new ExpeditedDataSpdu(userData);
		}
		public virtual ExpeditedDataSpdu getExpDataSpdu()
		{
			return spdu;
		}
		private void ReadUserData()
		{
			try
			{
				int length = reader.ReadByte();
				userData = reader.ReadBytes(length);
				if (userData.Length != length)
				{
					throw new EndOfStreamException();
				}
			}
			catch (IOException ex)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.SPDU_IOEXCEPTION, ex);
			}
		}
	}
}
