using System;

using BriveNia.SuiteAnalyticsConnect;
using App.Resources;

namespace App.Core
{
	/// <summary> class that encapsulates IIOP message header, operation request header,
	/// and reply header.
	/// Each header field is kept in its own member so that the fields can be
	/// easily composed and decomposed to an array of bytes on the IIOP message.
	/// 
	/// IIOPFormat has these constructors
	/// 1) takes in an IIOP object that is going to be written to the tcp stream
	/// 2) takes in header bytes read from the tcp stream and creates the IIOP object
	/// 3) takes in request or reply header data read from the tcp stream and completes the IIOP object
	/// 
	/// </summary>
	internal class MessageHeader
	{
		/* Information fields for encoding and decoding */
		internal const byte kBIG_ENDIAN = 0;
		/// <summary>
		/// These values form bit 0 of the flag: 0 means big endian, 1 little endian.
		/// </summary>
		internal const byte kLITTLE_ENDIAN = 1;

		/* Message Types */
		private const byte kMSG_REQUEST = 0;
		private const byte kMSG_REPLY = 1;
		private const byte kMSG_CANCEL = 2;
		private const byte kMSG_LOCATEREQUEST = 3;
		private const byte kMSG_LOCATEREPLY = 4;
		private const byte kMSG_CLOSE = 5;
		private const byte kMSG_ERROR = 6;
		private const byte kMSG_FRAGMENT = 7;

		/* Message Header Values */
		private const int kPROTO_LEN = 4; //bytes

		/// <summary>
		/// The header holds major, minor, flag and type bytes followed by a 4 byte length.
		/// </summary>
		private const int kHEADER_LEN = 8; // bytes

		private const int kREPLY_LEN = 17; // bytes

		private const int kCANCEL_LEN = 0; // bytes

		private const int kCLOSE_LEN = 0; // bytes

		private const int kERROR_LEN = 0; // bytes

		/// <summary>
		/// 12 bytes of protocol id and header plus the 17 byte reply part gives 29.
		/// </summary>
		static internal readonly int REPLY_LENGTH = 29; // bytes
		static internal readonly int HEADER_LENGTH = 12; // bytes

		private const byte kNOMORE_FRAGMENTS = 0;
		/// <summary>
		/// Bit 1 of the flag, set while more fragments follow.
		/// </summary>
		private const byte kMORE_FRAGMENTS = 2;

		/* Request Header Values (ulong is an int for this egg) */
		private const byte kNOREPLY = 0;
		private const byte kMUSTREPLY = 1;

		/* IIOP Header Field Data */
		private byte majorVersion_;
		private byte minorVersion_;
		private byte msgType_;
		private byte flag_;
		private int msgLen_;

		/* Request Message Field Data */
		private byte reply_;

		/* Reply Message Field Data */
		private int serviceContext_;
		private int principal_;

		/* IIOP Object */
		private IiopMessage iiop_;

		/// <summary> set up the header for an object
		/// you want to encode and send out over the wire
		/// 
		/// </summary>
		/// <param name="iiop">IIOP object
		/// </param>
		internal MessageHeader(IiopMessage iiop)
		{
			iiop_ = iiop;
			// The header is filled from the message to be sent; the message type must be one
			// setMessageType accepts or this throws.
			setMessageHeader();
			setRequestHeader();
		}

		/// <summary> create IIOPFormat object using the header bytes
		/// that have been read from tcp stream
		///
		/// </summary>
		/// <param name="majorVersion">this is the first byte of the IIOP message header
		/// </param>
		/// <param name="minorVersion">this is the second byte of the IIOP message header
		/// </param>
		/// <param name="flag">   this is the flag byte of the IIOP message header
		/// </param>
		/// <param name="msgType">this is the message type byte of the IIOP message header
		/// </param>
		/// <param name="len">    this is the int following the first four bytes of the IIOP message header
		///
		/// </param>
		internal MessageHeader(byte majorVersion, byte minorVersion, byte flag, byte msgType, int len)
		{
			// The type and flag arguments are passed in swapped order to match the parameter order
			// of setMessageHeader.
			setMessageHeader(majorVersion, minorVersion, msgType, flag, len);
			setRequestHeader();
		}
		
		
		/// <summary> this constructor completes a "Reply" IIOP object with the reply header read from the stream
		///
		/// </summary>
		/// <param name="msg">           reply message
		/// </param>
		/// <param name="serviceContext">service context, must be 0
		/// </param>
		/// <param name="reqId">         request id
		/// </param>
		/// <param name="replyStatus">   reply status
		/// </param>
		internal MessageHeader(IiopMessage msg, int serviceContext, int reqId, IiopMessage.ReplyStatus replyStatus)
		{
			// Only a reply message can be completed with reply header fields.
			if (msg.GetMessageType() != IiopMessage.MessageType.kMSG_REPLY)
			{
				throw OpenAccessException.FromCode(ErrorCode.IIOP_MSGTYPE);
			}
			iiop_ = msg;
			setMessageHeader();
			setRequestHeader();
			msg.IsBigEndian();
			
			// A nonzero service context is rejected; only an empty context is handled.
			if (serviceContext != 0)
			{
				throw OpenAccessException.FromCode(ErrorCode.IIOP_SERVICECNTXT);
			}
			msg.SetRequestId(reqId); /* reqId is a ulong but I am changing it to be an int for this egg */
			msg.SetReplyStatus(replyStatus);
		}
		
		/// <summary> this constructor completes a "Request" IIOP object with the request header read from the stream
		///
		/// </summary>
		/// <param name="msg">           request message
		/// </param>
		/// <param name="serviceContext">service context, must be 0
		/// </param>
		/// <param name="reqId">         request id
		/// </param>
		/// <param name="response">      response expected flag
		/// </param>
		/// <param name="keyOctetSeq">   object key
		/// </param>
		/// <param name="opName">        operation name
		/// </param>
		/// <param name="principalLen">  principal length, must be 0
		/// </param>
		/// <param name="dataLen">       length of the message data
		/// 
		/// </param>
		internal MessageHeader(IiopMessage msg, int serviceContext, int reqId, byte response, OctetSequence keyOctetSeq, IiopString opName, 
            int principalLen, int dataLen, byte pad)
		{
			
			msg.IsBigEndian();
			iiop_ = msg;
			if (serviceContext != 0)
			{
				throw OpenAccessException.FromCode(ErrorCode.IIOP_SERVICECNTXT);
			}
			// A nonzero principal length is rejected, so no principal bytes are ever read.
			if (principalLen != 0)
			{
				throw OpenAccessException.FromCode(ErrorCode.IIOP_PRINCIPAL);
			}
			// The response flag must be exactly 0 or 1.
			if ((response != kNOREPLY) && (response != kMUSTREPLY))
			{
				throw OpenAccessException.FromCode(ErrorCode.IIOP_REPLY);
			}
			msg.SetRequestId(reqId); /* reqId is a ulong but I am changing it to be an int for this egg */
			msg.SetObjectKey(keyOctetSeq.getOctetSequence());
			msg.SetOperation(opName.getNativeString());
			msg.SetDataLength(dataLen);
			// The length is computed once the key, operation and data length read above are set.
			setMessageHeader();
			setRequestHeader();
		}
		
		/// <summary> this method returns the number of bytes needed to create a IIOP object that contains
		/// message body information, request header information, etc... byte length of:
		///
		/// 1) 4 bytes for service context
		/// 2) 4 bytes for request id
		/// 3) n bytes for opstring
		/// 4) 1 byte to delineate if response is required or not
		/// 5) 3 bytes for padding
		/// 6) 4 bytes for octet sequence length
		/// 7) m bytes for octet sequence
		/// 8) principal and trailing bytes
		///
		/// </summary>
		/// <returns> 
		/// </returns>
		internal static int ComputeTotalLength(byte[] key, byte[] op)
		{
			// Example: key of 3 bytes gives 4+1+3=8, op "ab" gives 4+2+1=7, fixed fields give 21,
			// so the total is 12+8+7+21=48.
			return 12 + getMessageBodyLength(0, key, op); // 12 bytes of protocol id and message header
		}

		/// <summary>
		/// this returns the major version for the IIOP message
		/// </summary>
		/// <returns>major version
		/// </returns>
		internal byte GetMajorVersion()
		{
			return majorVersion_;
		}

		/// <summary>
		/// this returns the minor version for the IIOP message
		/// </summary>
		/// <returns>
		/// </returns>
		internal byte GetMinorVersion()
		{
			return minorVersion_;
		}

		
		/// <summary>
		/// this returns the message type for the IIOP message
		/// </summary>
		/// <returns>message type
		/// </returns>
		internal byte GetMsgType()
		{
			return msgType_;
		}

		/// <summary>
		///  length of the body of the IIOP message
		/// </summary>
		/// <returns>message length
		/// </returns>
		internal int GetMsgLength()
		{
			return msgLen_;
		}

		/// <summary>
		/// message flag - reflects the byte order and if fragments are going to be sent or not
		/// </summary>
		/// <returns>flag value
		/// </returns>
		internal byte GetFlag()
		{
			return flag_;
		}

		/// <summary>
		/// if a reply is required for this message
		/// </summary>
		/// <returns>value indicating if a reply is needed
		/// </returns>
		internal byte GetReply()
		{
			return reply_;
		}

		/// <summary>
		/// get service context for reply messages
		/// </summary>
		/// <returns>service context
		/// </returns>
		internal int GetServiceContext()
		{
			return serviceContext_;
		}

		/// <summary>
		/// get principal, always 0
		/// </summary>
		/// <returns>principal
		/// </returns>
		internal int GetPrincipal()
		{
			return principal_;
		}

		/// <summary> return the IIOP object created by this class
		/// 
		/// </summary>
		/// <returns>IIOP object
		/// </returns>
		internal IiopMessage GetIiop()
		{
			return iiop_;
		}

		/// <summary> verifies the passed 4 byte protocol ID
		/// 
		/// </summary>
		/// <param name="protoIdString">the 4 bytes read
		/// </param>
		/// <exception cref=""> OpenAccessException thrown if protocol is wrong
		/// </exception>
		internal static void  ValidateProtoId(byte[] protoIdString)
		{
			byte[] testId = IiopMessage.protoId;
			if ((testId[0] != protoIdString[0]) || (testId[1] != protoIdString[1]) || 
				(testId[2] != protoIdString[2]) || (testId[3] != protoIdString[3]))
			{
				throw OpenAccessException.FromCode(ErrorCode.IIOP_PROTOID);
			}
		}

		/// <summary> get total number of bytes required by the IIOP message
		/// 
		/// </summary>
		/// <param name="op">   operation buffer when invoking an IIOP method
		/// </param>
		/// <param name="key">  key buffer when invoking an IIOP method
		/// </param>
		/// <returns> total number of byte required to encode / decode an IIOP message
		/// </returns>
		private int size(IiopMessage.MessageType msgType, int len, byte[] key, byte[] op)
		{
			int retVal;
			// A negative data length is rejected for every message type.
			if (len < 0)
			{
				throw OpenAccessException.FromCode(ErrorCode.IIOP_DATALEN);
			}
			
			switch (msgType)
			{
				
				case IiopMessage.MessageType.kMSG_REQUEST: 
					retVal = getMessageBodyLength(len, key, op);
					break;
				
				case IiopMessage.MessageType.kMSG_REPLY: 
					// Reply size is the fixed 17 byte reply part plus the body length.
					retVal = kREPLY_LEN + len;
					break;
				
				case IiopMessage.MessageType.kMSG_CANCEL: 
					retVal = len;
					break;
				
				case IiopMessage.MessageType.kMSG_CLOSE: 
					// Close and error messages must have an empty body.
					if (len > 0)
					{
						throw OpenAccessException.FromCode(ErrorCode.IIOP_DATALEN);
					}
					retVal = len;
					break;
				
				case IiopMessage.MessageType.kMSG_ERROR: 
					if (len > 0)
					{
						throw OpenAccessException.FromCode(ErrorCode.IIOP_DATALEN);
					}
					retVal = len;
					break;
				
				default: 
					throw OpenAccessException.FromCode(ErrorCode.IIOP_MSGTYPE);
				
			}
			
			return retVal;
		}
		
		/// <summary> verify that the IIOP protocol being used is 1.1 or backwards compatible 1.0
		/// 
		/// </summary>
		private void  verifyMessageIIOPversion()
		{
			// Only versions 1.0 and 1.1 are accepted.
			if (1 != majorVersion_)
			{
				throw OpenAccessException.FromCode(ErrorCode.IIOP_VERSION);
			}
			
			if (minorVersion_ != 0 && minorVersion_ != 1)
			{
				throw OpenAccessException.FromCode(ErrorCode.IIOP_VERSION);
			}
		}
		
		/// <summary> set the IIOP header version to 1.1 which is supported
		/// 
		/// </summary>
		private void  setIIOPversion()
		{
			majorVersion_ = 1;
			minorVersion_ = 1;
		}

		/// <summary> set the correct IIOP message type for message being sent
		/// 
		/// </summary>
		/// <exception cref=""> thrown if IIOP has an improper value for message type
		/// </exception>
		private void  setMessageType()
		{
			switch (iiop_.GetMessageType())
			{
				case IiopMessage.MessageType.kMSG_REQUEST:
					msgType_ = kMSG_REQUEST;
					break;
				
				case IiopMessage.MessageType.kMSG_REPLY:
					msgType_ = kMSG_REPLY;
					break;
				
				case IiopMessage.MessageType.kMSG_CANCEL:
					msgType_ = kMSG_CANCEL;
					break;
				
				case IiopMessage.MessageType.kMSG_CLOSE:
					msgType_ = kMSG_CLOSE;
					break;
				
				case IiopMessage.MessageType.kMSG_ERROR:
					msgType_ = kMSG_ERROR;
					break;
				
				default: 
					throw OpenAccessException.FromCode(ErrorCode.IIOP_MSGTYPE);
			}
		}

		
		/// <summary> return the IIOP message type that is used to construct the IIOP object
		/// 
		/// </summary>
		/// <returns> the correct enumeration for IIOP message
		/// </returns>
		private IiopMessage.MessageType getMessageType()
		{
			// Masking with 0xff keeps the type byte as an unsigned value in 0 to 255.
			switch (msgType_ & 0xff)
			{
				
				case kMSG_REQUEST: 
					return IiopMessage.MessageType.kMSG_REQUEST;
				
				case kMSG_REPLY: 
					return IiopMessage.MessageType.kMSG_REPLY;
				
				case kMSG_CANCEL: 
					return IiopMessage.MessageType.kMSG_CANCEL;
				
				case kMSG_CLOSE: 
					return IiopMessage.MessageType.kMSG_CLOSE;
				
				case kMSG_ERROR: 
					return IiopMessage.MessageType.kMSG_ERROR;
				
				// A fragment message is handled as a reply; getFragment then tells which part of
				// the reply it is.
				case kMSG_FRAGMENT: 
					return IiopMessage.MessageType.kMSG_REPLY;
				
				default: 
					throw OpenAccessException.FromCode(ErrorCode.IIOP_MSGTYPE);
				
			}
		}
		
		/// <summary> populate the flag with the byte order and whether the message is being fragmented
		/// 
		/// 1) bit 0 is set if sent in LittleEndian format
		/// 2) bit 1 is set if more fragments follow
		/// </summary>
		private void  populateFlag()
		{
			/*check the remote byte order */
			bool bigEndian = iiop_.IsBigEndian();
			byte endian;
			if (bigEndian)
			{
				endian = kBIG_ENDIAN;
			}
			else
			{
				endian = kLITTLE_ENDIAN;
			}
			
			IiopMessage.FragmentKind fragType = iiop_.GetFragment();
			byte frag;
			/* check to see if the message is "fragmented" */
			if ((fragType == IiopMessage.FragmentKind.kFRAG_FIRST) || (fragType == IiopMessage.FragmentKind.kFRAG_MIDDLE))
			{
				frag = kMORE_FRAGMENTS;
			}
			else
			{
				frag = kNOMORE_FRAGMENTS;
			}
			
			// Example: little endian (1) with more fragments (2) gives flag 3.
			flag_ = (byte) (endian | frag);
		}
		
		/// <summary> check to see if incoming reply message is Bigendian or Littleendian.  this
		/// information is located in bit 0 of the flag field
		/// 
		/// </summary>
		/// <returns> true if bigendian , false otherwise
		/// </returns>
		private bool isBigEndian()
		{
			/*check the remote byte order */
			bool retVal = true;
			if ((flag_ & 0x1) == 1) /* remote machine had littleendian byte order */
			{
				retVal = false;
			}
			return retVal;
		}
		
		/// <summary> check to see if more fragments follow
		/// 
		/// </summary>
		/// <returns> 
		/// </returns>
		private bool isFragment()
		{
			/*check to see if this is fragmented message */
			if ((flag_ & 0x2) == 0x2)
			{
				return true;
			}
			return false;
		}
		
		/// <summary> figure out the fragment kind of a reply message
		/// 
		/// </summary>
		/// <param name="msgType">
		/// </param>
		/// <param name="msgStatus">
		/// </param>
		/// <param name="hasFrag">
		/// 
		/// </param>
		/// <returns> 
		/// </returns>
		private IiopMessage.FragmentKind getFragment(IiopMessage.MessageType msgType, byte msgStatus, bool hasFrag)
		{
			/* if it is a reply message */
			if (msgType == IiopMessage.MessageType.kMSG_REPLY)
			{
				/* if we have the first fragment */
				if (msgStatus == kMSG_REPLY && hasFrag)
				{
					return IiopMessage.FragmentKind.kFRAG_FIRST;
				}
				/* if we have middle fragment */
				 if (msgStatus == kMSG_FRAGMENT && hasFrag)
				{
					return IiopMessage.FragmentKind.kFRAG_MIDDLE;
				}
				/* if we have last fragment */
				 if (msgStatus == kMSG_FRAGMENT && !hasFrag)
				{
					return IiopMessage.FragmentKind.kFRAG_LAST;
				}
			}
			// Anything else, including all non-reply messages, is a single unfragmented message.
			return IiopMessage.FragmentKind.kFRAG_SINGLE;
		}	
		
		/// <summary> check to see if message is response required
		/// 
		/// </summary>
		/// <returns> kNOREPLY if no response or kMUSTREPLY if response
		/// </returns>
		private byte SetReplyFlag()
		{
			if (!iiop_.IsReply())
			{
				reply_ = kNOREPLY;
			}
			else
			{
				reply_ = kMUSTREPLY;
			}
			return reply_;
		}

		/// <summary> return message body length of an IIOP request that is obtained from byte arrays
		/// 
		/// </summary>
		/// <param name="len">    length of the message data
		/// </param>
		/// <param name="key">    object key buffer passed in
		/// </param>
		/// <param name="op">     operation buffer passed in by invoke call
		/// </param>
		/// <returns> total length of the IIOP message body
		/// </returns>
		private static int getMessageBodyLength(int len, byte[] key, byte[] op)
		{
            int iiopkey = OctetSequence.getLengthIIOPOctetSequence(key);
			int iiopop = IiopString.getLengthIIOPString(op);
			
			// The sizes below mirror the fields MessageWriter writes after the octet sequence and
			// string, so both must change together.
			int serviceContext = 4; /* for this egg the ulong is an int - service context for replies */
			int reqId = 4; //ulong for IIOP is only an int for this egg
			int resp = 1;
			int align = 3;
			int principalLen = 4;
			int principal = 4;
			int pad = 1;
			// Key and operation arrays must not be null, since their lengths are taken here.
			return iiopkey + iiopop + serviceContext + reqId + resp + align + principalLen + principal + pad + len;
		}
		
		/// <summary> set up the IIOP message header using info from the IIOP object
		/// 
		/// </summary>
		private void  setMessageHeader()
		{
			// Outgoing messages always carry version 1.1.
			majorVersion_ = 1;
			minorVersion_ = 1;
			populateFlag();
			setMessageType();
			
			// The header length is computed from the message's type, data length, key and
			// operation, so these must be set before this runs.
			msgLen_ = size(iiop_.GetMessageType(), iiop_.GetDataLength(), iiop_.GetObjectKey(), iiop_.GetOperation());
		}
		
		/// <summary> set up part of the IIOP message using info extracted from bytes read
		/// 
		/// </summary>
		private void  setMessageHeader(byte major, byte minor, byte msgType, byte flag, int len)
		{
			majorVersion_ = major;
			minorVersion_ = minor;
			msgType_ = msgType;
			flag_ = flag;
			// The version is checked before anything else, so a bad version fails before the type
			// is decoded.
			verifyMessageIIOPversion();
			IiopMessage.MessageType newMsgType = getMessageType();
			bool bigEndian = isBigEndian();
			bool fragmented = isFragment();
			msgLen_ = len;
			/*create the IIOP object */
			iiop_ = new IiopMessage(newMsgType);

			/*get the byte order and fragment pieces here */
			IiopMessage.FragmentKind fragType = getFragment(newMsgType, msgType, fragmented);
			// A message is built unfragmented, so the fragment kind is only set when it differs.
			if (fragType != IiopMessage.FragmentKind.kFRAG_SINGLE)
			{
				iiop_.SetFragment(fragType);
			}
			if (!bigEndian)
			{
				iiop_.UseLittleEndian();
			}
		}

		
		/// <summary> set up the request header fields
		/// 
		/// </summary>
		private void  setRequestHeader()
		{
			SetReplyFlag();
			// Service context and principal are always written as 0.
			serviceContext_ = 0;
			principal_ = 0;
		}
	}
}
