/*
 * Decodes the parameters of a kACCEPT unit that follow an already-read header, and builds an
 * AcceptSpdu from them. ReadParameters loops over tags in any order: each reader checks its length
 * byte and stores into a field, and the loop ends only after the user data tag. Parameters that
 * never appear keep their defaults: kFUREQ_DEFAULT, kPROTO_DEFAULT, zero sizes and null selectors.
 * The AcceptSpdu constructor then applies its own selector checks and its 0 to 512 length check.
 */
using System.IO;
using App.Connections;
using App.Resources;
using Connections;
using BriveNia.SuiteAnalyticsConnect;
namespace ListCounting
{
	internal class AcceptSpduDecoder : SpduReaderBase
	{
		private byte[] callingSelector_;
		private byte[] calledSelector_;
		private int maxSendTduSize_;
		private int maxRecvTduSize_;
		private int userDataLen_;
		private AcceptSpdu spdu_;
		/// <summary>
		/// These defaults are kept when the stream carries no functional units or options
		/// parameter.
		/// </summary>
		private int fuReq = SessionConstants.kFUREQ_DEFAULT;
		private int protocolOptions = SessionConstants.kPROTO_DEFAULT;
		internal AcceptSpduDecoder(Spdu header, Stream stream) : base(header, stream)
		{
			// The type is checked before any parameter is read.
			if (header.getSpduType() != SessionConstants.SpduKind.kACCEPT)
			{
				throw OpenAccessException.FromCode(ErrorCode.SPDU_TYPE);
			}
			ReadParameters();
			spdu_ = new AcceptSpdu(fuReq, protocolOptions, callingSelector_, calledSelector_, maxSendTduSize_, maxRecvTduSize_, userDataLen_);
		}
		public virtual AcceptSpdu getSPDUAccept()
		{
			return spdu_;
		}
		private void ReadParameters()
		{
			bool done = false;
			while (!done)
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
				// The signed tag widens to int, so tags from 128 to 255 arrive as negative values
				// and reach the default case, which throws SPDU_TAG.
				int tagValue = tag;
				switch (tagValue)
				{
				case SessionConstants.kTag_ProtocolOptions:
					ReadProtocolOptions();
					break;
				case SessionConstants.kTag_Requirements:
					ReadFunctionalUnits();
					break;
				case SessionConstants.kTag_MaxTduSize:
					ReadMaxTduSizes();
					break;
				case SessionConstants.kTag_Version:
					ReadVersion();
					break;
				case SessionConstants.kTag_CallingSelector:
					ReadCallingSelector();
					break;
				case SessionConstants.kTag_CalledSelector:
					ReadCalledSelector();
					break;
				case SessionConstants.kTag_UserData:
					ReadUserDataLength();
					// User data must be the last parameter; anything after it stays unread in the
					// stream.
					done = true;
					break;
				default:
					throw OpenAccessException.FromCode(ErrorCode.SPDU_TAG);
				}
			}
		}
		private void ReadVersion()
		{
			int length, version;
			try
			{
				length = reader.ReadSByte();
			}
			catch (IOException ex)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.SPDU_IOEXCEPTION, ex);
			}
			// Only a one-byte version value of 1 is accepted. Any other length throws SPDU_TAGLEN,
			// and any other value throws SPDU_VERSION.
			if (length != 1)
			{
				throw OpenAccessException.FromCode(ErrorCode.SPDU_TAGLEN);
			}
			try
			{
				version = reader.ReadSByte();
			}
			catch (IOException ex)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.SPDU_IOEXCEPTION, ex);
			}
			if (version != 1)
			{
				throw OpenAccessException.FromCode(ErrorCode.SPDU_VERSION);
			}
		}
		private void ReadProtocolOptions()
		{
			int length;
			try
			{
				length = reader.ReadSByte();
			}
			catch (IOException ex)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.SPDU_IOEXCEPTION, ex);
			}
			if (length != 1)
			{
				throw OpenAccessException.FromCode(ErrorCode.SPDU_TAGLEN);
			}
			try
			{
				// The byte is read signed, so a value of 0x80 or above gives a negative option
				// value.
				protocolOptions = reader.ReadSByte();
			}
			catch (IOException ex)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.SPDU_IOEXCEPTION, ex);
			}
		}
		private void ReadFunctionalUnits()
		{
			int length;
			short functionalUnits;
			try
			{
				length = reader.ReadSByte();
			}
			catch (IOException ex)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.SPDU_IOEXCEPTION, ex);
			}
			if (length != 2)
			{
				throw OpenAccessException.FromCode(ErrorCode.SPDU_TAGLEN);
			}
			try
			{
				// The value is sign-extended, so 0xFFFF becomes -1 in fuReq.
				functionalUnits = reader.ReadInt16();
			}
			catch (IOException ex)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.SPDU_IOEXCEPTION, ex);
			}
			fuReq = functionalUnits;
		}
		private void ReadMaxTduSizes()
		{
			int length;
			try
			{
				length = reader.ReadSByte();
			}
			catch (IOException ex)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.SPDU_IOEXCEPTION, ex);
			}
			// The length must be exactly 8: two four-byte sizes, read with the send size first.
			if (length != 8)
			{
				throw OpenAccessException.FromCode(ErrorCode.SPDU_TAGLEN);
			}
			try
			{
				maxSendTduSize_ = reader.ReadInt32();
				maxRecvTduSize_ = reader.ReadInt32();
			}
			catch (IOException ex)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.SPDU_IOEXCEPTION, ex);
			}
		}
		private void ReadCallingSelector()
		{
			try
			{
				// The length is unsigned, 0 to 255. Zero leaves the selector null, and a short
				// read throws EndOfStreamException, which is wrapped as SPDU_IOEXCEPTION.
				int length = reader.ReadByte();
				if (length != 0)
				{
					callingSelector_ = reader.ReadBytes(length);
					if (callingSelector_.Length != length)
					{
						throw new EndOfStreamException();
					}
				}
			}
			catch (IOException ex)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.SPDU_IOEXCEPTION, ex);
			}
		}
		private void ReadCalledSelector()
		{
			try
			{
				// Follows the same length rules as the calling selector.
				int length = reader.ReadByte();
				if (length != 0)
				{
					calledSelector_ = reader.ReadBytes(length);
					if (calledSelector_.Length != length)
					{
						throw new EndOfStreamException();
					}
				}
			}
			catch (IOException ex)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.SPDU_IOEXCEPTION, ex);
			}
		}
		private void ReadUserDataLength()
		{
			try
			{
				// No length byte comes before this value; the 16-bit length follows the tag
				// directly, as ConnectEncoder writes it.
				userDataLen_ = reader.ReadInt16();
			}
			catch (IOException ex)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.SPDU_IOEXCEPTION, ex);
			}
		}
	}
}
