using System.IO;

using App.Core;

namespace App.Connections
{
	/// <summary> IIOP object used to create a request over IIOP
	/// 
	/// user has to use the encode method to get a byte representation of a IIOP message so it can
	/// be sent over the wire via an IIOP connection
	/// 
	/// </summary>
	internal class RequestMessage:IiopMessage
	{
		internal RequestMessage(int reqId, int fragmentType)
			: base(IiopMessage.MessageType.kMSG_REQUEST, reqId, fragmentType)
		{
		}

		/// <summary>
		/// this constructor builds the request
		/// 
		/// </summary>
		/// <param name="reqId">this is the IIOP request ID of the object
		/// </param>
		/// <param name="fragmentType">passed to the base IIOP object
		/// </param>
		/// <param name="key">this byte representation is the key of the object
		/// </param>
		/// <param name="op">name of the operation to be invoked on the object
		/// 
		/// </param>
		internal RequestMessage(int reqId, int fragmentType, byte[] key, byte[] op):base(IiopMessage.MessageType.kMSG_REQUEST, reqId, fragmentType)
		{
			// A null key or operation leaves the matching field unset.
			if (key != null)
				SetObjectKey(key);
			if (op != null)
				SetOperation(op);
		}
		
		/// <summary> this encodes the IIOP object 
		/// 
		/// </summary>
		/// <param name="os">output stream the message is written to
		/// 
		/// </param>
		public virtual int encode(System.IO.Stream os)
		{
			// The whole request header is written while the writer is built; the return value is
			// the number of bytes written.
			MessageWriter f = new MessageWriter(os, this);
			return f.size();
		}
	}
}
