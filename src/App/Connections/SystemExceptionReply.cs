using App.Core;

namespace App.Connections
{
	/// <summary> reply IIOP object
	/// 
	/// 
	/// The reply service context is a ULONG = 4 bytes
	/// 
	/// </summary>
	internal class SystemExceptionReply:IiopMessage
	{
		private string exceptionId;
		private int completionStatus;
		private int vmcid;
		private int vendorException;
		
		/// <summary> constructor used when user is going to take a stream and turn it into a reply object
		/// 
		/// </summary>
		/// <param name="reqId">
		/// </param>
		internal SystemExceptionReply(int reqId, int replyStatus):base(IiopMessage.MessageType.kMSG_REPLY, reqId, replyStatus)
		{
			completionStatus = 0;
			vmcid = 0;
			vendorException = 0;
		}

		/// <summary> constructor to build the object from scratch used when wanting to send a reply
		/// </summary>
		/// <param name="reqId">
		/// </param>
		/// <param name="vmcid_">
		/// </param>
		/// <param name="vendorException_">
		/// </param>
		/// <param name="completionStatus_">
		/// </param>
		/// <param name="exceptionId_">
		/// </param>
		internal SystemExceptionReply(int reqId, int vmcid_, int vendorException_, int completionStatus_, string exceptionId_):base(IiopMessage.MessageType.kMSG_REPLY, reqId, 0, IiopMessage.ReplyStatus.kREPLY_SYSTEM_EXCEPTION)
		{
			vmcid = vmcid_;
			vendorException = vendorException_;
			completionStatus = completionStatus_;
			// A null exception id throws here.
			exceptionId = new string(exceptionId_.ToCharArray());
			
		}

		/// <summary>
		/// Copies request id, data length, status, fragment kind, key, operation and byte order
		/// from the decoded reply header.
		/// </summary>
		internal SystemExceptionReply(IiopMessage iiop, int vmcid_,int vendorException_, int completionStatus_, string exceptionId_):base(IiopMessage.MessageType.kMSG_REPLY, iiop.GetRequestId(), iiop.GetDataLength(), iiop.GetReplyStatus())
		{
			SetFragment(iiop.GetFragment());
			SetObjectKey(iiop.GetObjectKey());
			SetOperation(iiop.GetOperation());
			
			// The byte order is copied only when it is little endian, since big endian is the
			// default.
			if (!iiop.IsBigEndian())
				UseLittleEndian();
			
			vmcid = vmcid_;
			vendorException = vendorException_;
			completionStatus = completionStatus_;
			exceptionId = new string(exceptionId_.ToCharArray());

		}
		
		/// <summary> get vmcid.
		/// 
		/// </summary>
		/// <returns> vmcid
		/// </returns>
		public virtual int getVmcid()
		{
			return vmcid;
		}
		
		/// <summary> get vendor exception code
		/// 
		/// </summary>
		/// <returns> vendor exception code
		/// </returns>
		public virtual int getVendorException()
		{
			return vendorException;
		}
		
		/// <summary> get completion status
		/// 
		/// </summary>
		/// <returns> completion status
		/// </returns>
		public virtual int getCompletionStatus()
		{
			return completionStatus;
		}
		
		/// <summary> returns the exception string id
		///
		/// </summary>
		/// <returns>exceptionID
		/// </returns>
		public virtual string getExceptionId()
		{
			return exceptionId;
		}
	}
}
