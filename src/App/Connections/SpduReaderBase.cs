/*
 * Base class for the decoders. It wraps the stream in a BigEndianReader, then either reads the
 * header itself (a key length byte, the key bytes, and a type tag) or takes a header that was
 * already decoded, so a decoder carries on from the first parameter. ReadParameter reads one tag,
 * length and integer value.
 */
using System.IO;
using App.Core;
using App.Resources;
using Connections;
using BriveNia.SuiteAnalyticsConnect;
namespace App.Connections
{
	internal class SpduReaderBase : SpduTables
	{
		protected BinaryReader reader;
		private Spdu spdu_;

		public SpduReaderBase(Stream istream)
		{
			reader = new BigEndianReader(istream, true);
			byte[] sessionKey = ReadSessionKey();
			SessionConstants.SpduKind kind = ReadSpduType();
			spdu_ = new Spdu(kind, sessionKey);
		}

		public SpduReaderBase(Spdu spdu_, Stream istream)
		{
			reader = new BigEndianReader(istream, true);
			this.spdu_ = spdu_;
		}

		public virtual Spdu getSpdu()
		{
			return spdu_;
		}

		private byte[] ReadSessionKey()
		{
			byte[] sessionKey;
			try
			{
				// ReadByte gives 0 to 255. ReadBytes returns fewer bytes at the end of the stream,
				// so the length check turns a short read into an EndOfStreamException, which the
				// catch then wraps.
				int length = reader.ReadByte();
				sessionKey = reader.ReadBytes(length);
				if (sessionKey.Length != length)
				{
					throw new EndOfStreamException();
				}
			}
			catch (IOException ex)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.SPDU_IOEXCEPTION, ex);
			}
			return sessionKey;
		}

		private SessionConstants.SpduKind ReadSpduType()
		{
			sbyte tag;
			try
			{
				tag = reader.ReadSByte();
			}
			catch (IOException ex)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.SPDU_IOEXCEPTION, ex);
			}
			return SpduTables.FromTag(tag);
		}

		protected internal virtual int ReadParameter(int expectedTag)
		{
			try
			{
				sbyte tag = reader.ReadSByte();
				// A mismatched tag throws SPDU_TAG before the length byte is read.
				if (expectedTag != tag)
				{
					throw OpenAccessException.FromCode(ErrorCode.SPDU_TAG);
				}
				// The length is read signed and must be 1, 2 or 4. The value is also read signed,
				// so a one-byte 0xFF becomes -1.
				int length = reader.ReadSByte();
				switch (length)
				{
				case 1:
					return reader.ReadSByte();
				case 2:
					return reader.ReadInt16();
				case 4:
					return reader.ReadInt32();
				default:
					throw OpenAccessException.FromCode(ErrorCode.SPDU_TAGLEN);
				}
			}
			catch (IOException ex)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.SPDU_IOEXCEPTION, ex);
			}
		}
	}
}
