using System.IO;

using BriveNia.SuiteAnalyticsConnect;
using App.Resources;
using App.Connections;


namespace App.Core
{
	/* writes IIOP request messages to an output stream */
	internal class MessageWriter
	{
		/// <summary> this takes the IIOP object and gets the 
		/// byte level component parts to write to an IIOP message
		/// </summary>
		/// <param name="os">    message buffer in the I/O stream
		/// </param>
		/// <param name="iiop">  iiop request object
		/// </param>
		internal MessageWriter(System.IO.Stream os, RequestMessage iiop)
		{
			// The header is computed first because its length and flag are written right after the
			// protocol id.
			iiopFormat_ = new MessageHeader(iiop);
			iiop_ = iiop;
			dos_ = new BigEndianWriter(os);
			
			//1) write the 4 byte protocol id
			writeProtocolIdString();
			
			//2) write the 8 byte message header
			writeMessageHeader();
			
			//3) write the request header for the operations
			writeRequestHeader();
		}
		
		/// <summary> number of bytes written to the output
		/// 
		/// </summary>
		/// <returns> 
		/// </returns>
		public virtual int size()
		{
			return (int) dos_.BytesWritten();
		}
		
		/// <summary> pass IIOP protocol id string to output buffer
		/// 
		/// </summary>
		private void  writeProtocolIdString()
		{
			try
			{
				dos_.Write(IiopMessage.protoId);
			}
			catch (System.IO.IOException e)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.IIOP_IOEXCEPTION, e);
			}
		}
		
		/// <summary> pass IIOP message header to output buffer
		/// 
		/// </summary>
		private void  writeMessageHeader()
		{
			try
			{
				dos_.Write(iiopFormat_.GetMajorVersion());
				dos_.Write(iiopFormat_.GetMinorVersion());
				dos_.Write(iiopFormat_.GetFlag());
				dos_.Write(iiopFormat_.GetMsgType());
				// The message length is written as 4 bytes after the four header bytes, in big
				// endian order.
				dos_.Write(iiopFormat_.GetMsgLength());
			}
			catch (System.IO.IOException e)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.IIOP_IOEXCEPTION, e);
			}
		}
		
		/// <summary> pass IIOP message request header to output buffer
		/// 
		/// </summary>
		private void  writeRequestHeader()
		{
			// Only request messages (type 0) can be written; anything else throws.
			if (iiop_.GetMessageType() == 0)
			{
				writeRequestBodyHeader();
			}
			else 
			{
				throw OpenAccessException.FromCode(ErrorCode.IIOP_MSGTYPE);
			}
		}
		
		/// <summary> write the everything after the IIOP message header
		/// </summary>
		private void  writeRequestBodyHeader()
		{
			try
			{
				//write 12 bytes for 3 supporting header fields 
				dos_.Write(iiopFormat_.GetServiceContext());
				dos_.Write(iiop_.GetRequestId());
				dos_.Write(iiopFormat_.GetReply());
				dos_.Write( (byte) 0);
				dos_.Write( (byte) 0);
				dos_.Write( (byte) 0);
				
				// write the whole IIOP request message to output buffer
				OctetSequence objectKey = new OctetSequence(iiop_.GetObjectKey());
				// Key and operation must be set on the request, since the encoders take their
				// lengths.
				dos_.Write(objectKey.getIIOPOctetSequence());
				IiopString concreteOperation = new IiopString(iiop_.GetOperation());
				dos_.Write(concreteOperation.getIIOPString());
				dos_.Write(iiopFormat_.GetPrincipal());
				
				// length of the message data
				dos_.Write(iiop_.GetDataLength());
				dos_.Write( (byte) 0);
			}
			catch (System.IO.IOException)
			{
				throw OpenAccessException.FromCode(ErrorCode.IIOP_IOEXCEPTION);
			}
		}
		
		private BigEndianWriter dos_;
		private RequestMessage iiop_;
		private MessageHeader iiopFormat_;
	}
}
