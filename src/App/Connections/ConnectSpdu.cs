/*
 * Describes a kCONNECT unit and serializes it. encode creates a ConnectEncoder, whose constructor
 * does all the writing. The base writes the session key and the type tag, then seven parameters
 * follow in a fixed order, and the writer's byte count is returned. getLen works out the same size
 * by arithmetic from the key and selector lengths, without writing anything.
 */
using System.IO;
using App.Connections;
using App.Resources;
using Connections;
using ListCounting;
using BriveNia.SuiteAnalyticsConnect;
namespace App.Connections
{
	internal class ConnectSpdu : Spdu
	{
		private const int kMAX_USERDATA = 512;
		private int fuReq;
		private int protocolOptions;
		private byte[] callingSelector;
		private byte[] calledSelector;
		private int maxSendTduSize;
		private int maxRecvTduSize;
		private int userDataLen;
		internal ConnectSpdu(int functionalUnits, int options, byte[] calling, byte[] called, int maxSend, int maxRecv, int userDataLength) : base(SessionConstants.SpduKind.kCONNECT)
		{
			ValidateSelector(calling);
			ValidateSelector(called);
			ValidateUserDataLength(userDataLength);
			fuReq = functionalUnits;
			protocolOptions = options;
			callingSelector = calling;
			calledSelector = called;
			maxSendTduSize = maxSend;
			maxRecvTduSize = maxRecv;
			userDataLen = userDataLength;
		}
		private void ValidateUserDataLength(int length)
		{
			// The range is 0 to 512 inclusive. A value outside it throws SPDU_USERDATALEN before
			// any field is set.
			if (length < 0 || length > kMAX_USERDATA)
			{
				throw OpenAccessException.FromCode(ErrorCode.SPDU_USERDATALEN);
			}
		}
		public virtual int getFuReq()
		{
			return fuReq;
		}
		public virtual int getProtocolOptions()
		{
			return protocolOptions;
		}
		public virtual byte[] getCalledSelector()
		{
			return calledSelector;
		}
		public virtual byte[] getCallingSelector()
		{
			return callingSelector;
		}
		public virtual int getMaxSendTduSize()
		{
			return maxSendTduSize;
		}
		public virtual int getMaxRecvTduSize()
		{
			return maxRecvTduSize;
		}
		public virtual int getUserDataLen()
		{
			return userDataLen;
		}
		public override int encode(Stream os)
		{
			// All writing happens inside the encoder's constructor, so size() here already counts
			// both the header and the parameters.
			ConnectEncoder encoder = new ConnectEncoder(os, this);
			return encoder.size();
		}
	}
}
namespace ListCounting
{
	internal class ConnectEncoder : SpduWriterBase
	{
		private const int kVERSION_PARLEN = 3;
		private const int kPROTOCOL_PARLEN = 3;
		private const int kFUREQ_PARLEN = 4;
		private const int kMAXTDUSZ_PARLEN = 10;
		private const int kUSERDATA_PARLEN = 3;
		private ConnectSpdu spdu;
		internal ConnectEncoder(Stream stream, ConnectSpdu connectSpdu) : base(stream, connectSpdu)
		{
			spdu = connectSpdu;
			WriteVersion();
			WriteProtocolOptions();
			WriteFunctionalUnits();
			WriteMaxTduSizes();
			WriteCallingSelector();
			WriteCalledSelector();
			WriteUserDataLength();
		}
		public static int getLen(ConnectSpdu spdu)
		{
			byte[] callingSelector = spdu.getCallingSelector();
			byte[] calledSelector = spdu.getCalledSelector();
			// Each selector costs one tag byte and one length byte, plus its own bytes.
			int callingLength = 2 + callingSelector.Length;
			int calledLength = 2 + calledSelector.Length;
			// Sums the header (2 + key length) with each parameter: 3 for version, 3 for options,
			// 4 for functional units, 10 for TDU sizes, both selectors, and 3 for user data
			// length. Example: an empty key and two 6-byte selectors give 2+3+3+4+10+8+8+3 = 41.
			return SpduWriterBase.getLen(spdu) + 3 + 3 + 4 + kMAXTDUSZ_PARLEN + callingLength + calledLength + 3;
		}
		private void WriteVersion()
		{
			try
			{
				// Three one-byte writes: the tag, a length of 1, and the value 1.
				GetDataOutput().Write((byte)5);
				GetDataOutput().Write((byte)1);
				GetDataOutput().Write((byte)1);
			}
			catch (IOException ex)
			{
				// IOExceptions are rewrapped as SPDU_IOEXCEPTION, with the original kept as the
				// inner exception; every writer here does the same.
				throw OpenAccessException.FromCodeWithInner(ErrorCode.SPDU_IOEXCEPTION, ex);
			}
		}
		private void WriteProtocolOptions()
		{
			try
			{
				GetDataOutput().Write((byte)2);
				GetDataOutput().Write((byte)1);
				// Only the low byte of the options value is written.
				GetDataOutput().Write((byte)spdu.getProtocolOptions());
			}
			catch (IOException ex)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.SPDU_IOEXCEPTION, ex);
			}
		}
		private void WriteFunctionalUnits()
		{
			// Only the low 16 bits of the functional units go out, after a length byte of 2.
			short functionalUnits = (short)spdu.getFuReq();
			try
			{
				GetDataOutput().Write((byte)3);
				GetDataOutput().Write((byte)2);
				GetDataOutput().Write(functionalUnits);
			}
			catch (IOException ex)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.SPDU_IOEXCEPTION, ex);
			}
		}
		private void WriteMaxTduSizes()
		{
			try
			{
				GetDataOutput().Write((byte)4);
				// The length of 8 covers the two four-byte sizes that follow, send size first and
				// receive size second.
				GetDataOutput().Write((byte)8);
				GetDataOutput().Write(spdu.getMaxSendTduSize());
				GetDataOutput().Write(spdu.getMaxRecvTduSize());
			}
			catch (IOException ex)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.SPDU_IOEXCEPTION, ex);
			}
		}
		private void WriteCallingSelector()
		{
			byte[] selector = spdu.getCallingSelector();
			try
			{
				GetDataOutput().Write((byte)7);
				// The length goes out as a single byte, followed by the raw selector bytes.
				GetDataOutput().Write((byte)selector.Length);
				GetDataOutput().Write(selector);
			}
			catch (IOException ex)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.SPDU_IOEXCEPTION, ex);
			}
		}
		private void WriteCalledSelector()
		{
			byte[] selector = spdu.getCalledSelector();
			try
			{
				GetDataOutput().Write((byte)8);
				GetDataOutput().Write((byte)selector.Length);
				GetDataOutput().Write(selector);
			}
			catch (IOException ex)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.SPDU_IOEXCEPTION, ex);
			}
		}
		private void WriteUserDataLength()
		{
			// This parameter has no length byte: tag 9 is followed directly by the 16-bit value,
			// which is why getLen counts it as 3.
			short userDataLength = (short)spdu.getUserDataLen();
			try
			{
				GetDataOutput().Write((byte)9);
				GetDataOutput().Write(userDataLength);
			}
			catch (IOException ex)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.SPDU_IOEXCEPTION, ex);
			}
		}
	}
}
