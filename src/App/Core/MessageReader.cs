using System;
using System.IO;

using BriveNia.SuiteAnalyticsConnect;
using App.Resources;

namespace App.Core
{
	/// <summary> class that reads IIOP messages from an input stream
	/// 
	/// </summary>
	internal class MessageReader
	{
		private IiopMessage iiop_;
		private MessageHeader iiopFormat_;
		private System.IO.BinaryReader reader_;
		
		/// <summary> read the protocol id and the message header from the input stream
		/// 
		/// </summary>
		/// <param name="istream">
		/// </param>
		public MessageReader(System.IO.Stream istream)
		{
			// The first constructor reads a fresh message, so the byte order is not yet known and
			// the header is read big endian.
			reader_ = new BigEndianReader(istream, true);
			// The 4 byte protocol id must be consumed before the 8 byte header, since both come
			// off the same stream in order.
			ReadProtocolId();
			ReadMessageHeader();
		}
		
		/// <summary> read the request or reply header that belongs to an IIOP message
		/// 
		/// </summary>
		/// <param name="istream">tcp stream that contains the IIOP data
		/// </param>
		public MessageReader(System.IO.Stream istream, IiopMessage iiop)
		{
			iiop_ = iiop;
			// The request or reply header that follows is read in the byte order recorded on the
			// message by the header flag.
			reader_ = new BigEndianReader(istream, iiop.IsBigEndian());
			ReadRequestOrReplyHeader();
		}
		
		/// <summary> return IIOP object contained in this object
		/// 
		/// </summary>
		public virtual IiopMessage getIIOP()
		{
			return iiop_;
		}
		
		/// <summary> return IIOPFormat object contained in this object
		/// 
		/// </summary>
		public virtual MessageHeader getIIOPFormat()
		{
			return iiopFormat_;
		}
		
		/// <summary> read first 4 bytes of message and verify they represent a valid protocol id
		/// 
		/// </summary>
		private void  ReadProtocolId()
		{
			byte[] header = new byte[4];
			try
			{
				// A single Read may return fewer than 4 bytes and the count is not checked, so a
				// short read leaves trailing zeros that then fail the protocol id check.
				reader_.Read(header, 0, header.Length);
			}
			catch (System.IO.IOException e)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.IIOP_IOEXCEPTION, e);
			}
			
			MessageHeader.ValidateProtoId(header);
		}
		
		/// <summary> read next 8 bytes that make up the message header and create IIOPFormat object
		/// 
		/// </summary>
		private void  ReadMessageHeader()
		{
			// read next 8 bytes
			byte major, minor, flag, type;
			int len;
			try
			{
				major = reader_.ReadByte();
				minor = reader_.ReadByte();
				flag = reader_.ReadByte();
				type = reader_.ReadByte();
				// The message length is the last 4 bytes of the 12 byte prefix: 4 bytes of
				// protocol id plus 8 bytes of header.
				len = reader_.ReadInt32();
			}
			catch (System.IO.IOException e)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.IIOP_IOEXCEPTION, e);
			}
			
			// create IIOPFormat(major,minor,type,len ...)
			iiopFormat_ = new MessageHeader(major, minor, flag, type, System.Convert.ToInt32(len));
			// Take the message built from the header bytes; its type and byte order drive the
			// second constructor.
			iiop_ = iiopFormat_.GetIiop();
		}
		
		/// <summary> read the rest of the header according to the message type of the IIOP object
		/// </summary>
		private void  ReadRequestOrReplyHeader()
		{
			// Close and error messages carry no further header, so nothing more is read for them.
			switch (iiop_.GetMessageType())
			{
				
				case IiopMessage.MessageType.kMSG_REQUEST: 
					handleRequestMessage();
					break;
				
				case IiopMessage.MessageType.kMSG_REPLY: 
					handleReplyMessage();
					break;
				
				case IiopMessage.MessageType.kMSG_CLOSE: 
					break;
				
				case IiopMessage.MessageType.kMSG_ERROR: 
					break;
				
				default: 
					throw OpenAccessException.FromCode(ErrorCode.IIOP_MSGTYPE);
				
			}
			return ;
		}

		/// <summary> handle a Request message by reading the service context, reqId, response, key, operation, 
		/// principal length and data length from the message stream
		/// </summary>
		private void  handleRequestMessage()
		{
			int serviceContext;
			int reqId;
			byte response;
			int principalLen;
			int dataLen;
			byte pad;
			
			// service context a ulong is an int for this egg
			try
			{
				// Every field below must be read in wire order; skipping or reordering one shifts
				// all later fields.
				serviceContext = reader_.ReadInt32();
				
			}
			catch (System.IO.IOException e)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.IIOP_IOEXCEPTION,e);
			}
			
			//request id a ulong is an int for this egg
			try
			{
				reqId = reader_.ReadInt32();
			}
			catch (System.IO.IOException e)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.IIOP_IOEXCEPTION,e);
			}
			
			// response
			try
			{
				// The response byte is followed by 3 padding bytes so the next field starts on a 4
				// byte boundary.
				response = reader_.ReadByte();
				// alignment padding
				reader_.ReadByte();
				reader_.ReadByte();
				reader_.ReadByte();
			}
			catch (System.IO.IOException e)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.IIOP_IOEXCEPTION,e);
			}
			
			// key
			OctetSequence keyOctetSequence = new OctetSequence(reader_);
			//	 operation
			IiopString opName = new IiopString(reader_);
			
			// principal
			try
			{
				// Principal length, data length and one pad byte close the request header,
				// matching what the writer emits.
				principalLen = reader_.ReadInt32();
				dataLen = reader_.ReadInt32();
				pad = reader_.ReadByte();
			}
			catch (System.IO.IOException e)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.IIOP_IOEXCEPTION,e);
			}
			iiopFormat_ = new MessageHeader(iiop_, serviceContext, reqId, response, keyOctetSequence, opName, 
                principalLen, dataLen, pad);
			// The header object completes the same message, so it is taken back to pick up request
			// id, key and operation.
			iiop_ = iiopFormat_.GetIiop();
		}
		
		/// <summary> handle a Reply message by reading the service context, reqId, replyStatus
		/// </summary>
		private void  handleReplyMessage()
		{
			int serviceContext;
			int reqId;
			IiopMessage.ReplyStatus replyStatus;
			
			try
			{
				serviceContext = reader_.ReadInt32();
				reqId = reader_.ReadInt32();
				replyStatus = (IiopMessage.ReplyStatus) reader_.ReadInt32();
			}
			catch (System.IO.IOException e)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.IIOP_IOEXCEPTION,e);
			}
			iiopFormat_ = new MessageHeader(iiop_, serviceContext, reqId, replyStatus);
			iiop_ = iiopFormat_.GetIiop();

			/**********************************************
            * When the reply status is 0 (success),
            * the data length and the byte order follow
            * and are read here
            **********************************************/
		    if (iiop_.GetReplyStatus() == 0) 
			{

			    int dataLen;
			    byte order;

			    
				try
			    {
			        dataLen = reader_.ReadInt32();
			    }
			    catch (System.IO.IOException e)
			    {
			        throw OpenAccessException.FromCodeWithInner(ErrorCode.IIOP_IOEXCEPTION,e);
				}
			    

				try
			    {
			        order = reader_.ReadByte();
			    }
			    catch (System.IO.IOException e)
			    {
			        throw OpenAccessException.FromCodeWithInner(ErrorCode.IIOP_IOEXCEPTION,e);
				}
			    
			    // The body byte order must be big endian (0); any other value fails the read.
			    if (order != 0 /* big endian */) 
			    {
			        throw OpenAccessException.FromCode(ErrorCode.IIOP_BYTEORDER);
			    }
			    
			    iiop_.SetDataLength( dataLen );
			} 
			else
			{
			    throw OpenAccessException.FromCode(ErrorCode.IIOP_IOEXCEPTION);
			}
		}
	}
}
