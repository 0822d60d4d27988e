using System;
using System.IO;

using BriveNia.SuiteAnalyticsConnect;
using App.Resources;
using App.Connections;

namespace App.Core
{
	
	/// <summary> class that reads the body of a
	/// IDL:omg.org/CORBA/SystemException:1.0 reply
	///
	/// The exception id holds the vmcid in its upper bits and the vendor exception code in its lower 12 bits
	/// </summary>
	internal class ReplyReader
	{
		private System.IO.BinaryReader dis_;
		private SystemExceptionReply iiopReply_;
		
		/// <summary> construct the SystemException object
		/// </summary>
		/// <param name="istream">
		/// </param>
		/// <param name="msg">
		/// </param>
		internal ReplyReader(System.IO.Stream istream, IiopMessage msg)
		{
			dis_ = new BigEndianReader(istream, msg.IsBigEndian());
			getBodyData(msg);
		}
		
		/// <summary> return the IIOP reply message object
		/// 
		/// </summary>
		/// <returns> reply message object
		/// </returns>
		internal virtual SystemExceptionReply GetReply()
		{
			return iiopReply_;
		}
		
		/// <summary> read the reply body and create the reply object
		/// </summary>
		/// <exception cref=""> OpenAccessException
		/// </exception>
		private void  getBodyData(IiopMessage msg)
		{
			// The exception id string comes first in the body, before the two 4 byte fields.
			IiopString string_buffer = new IiopString(dis_);
			int exceptionId = 0; // an unsigned long
			int vmcid;
			int vendorException;
			int completionStatus;
			
			try
			{
				// exception id UL
				exceptionId = dis_.ReadInt32();
			}
			catch (System.IO.IOException e)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.IIOP_IOEXCEPTION, e);
			}
			
			// Example: 0x12345678 gives a vmcid of 0x12345000 and a vendor code of 0x678.
			vmcid = exceptionId & ~0xFFF;
			vendorException = exceptionId & 0xFFF;
			
			try
			{
				completionStatus = dis_.ReadInt32();
			}
			catch (System.IO.IOException e)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.IIOP_IOEXCEPTION, e);
			}

			// The string is decoded as ASCII, without the terminator byte read from the wire.
			String exceptionString = new System.Text.ASCIIEncoding().GetString(string_buffer.getNativeString());

			iiopReply_ = new SystemExceptionReply(msg, vmcid, vendorException, completionStatus, exceptionString);
		}
	}
}
