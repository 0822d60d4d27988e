/*
 * Carries the fields of a kACCEPT unit: functional units, protocol options, both selectors, the
 * two maximum TDU sizes and a user data length. The constructor runs the inherited
 * ValidateSelector on both selectors and checks the length before it stores anything, so a failed
 * check leaves no half-filled object. After construction the fields are only read.
 */
using App.Resources;
using Connections;
using BriveNia.SuiteAnalyticsConnect;
namespace App.Connections
{
	internal class AcceptSpdu : Spdu
	{
		private const int kMAX_USERDATA = 512;
		private int fuReq;
		private int protocolOptions;
		private byte[] callingSelector;
		private byte[] calledSelector;
		private int maxSendTduSize;
		private int maxRecvTduSize;
		private int userDataLen;
		internal AcceptSpdu(int functionalUnits, int options, byte[] calling, byte[] called, int maxSend, int maxRecv, int userDataLength) : base(SessionConstants.SpduKind.kACCEPT)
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
			// Accepts 0 to 512 inclusive, so 512 passes while 513 or -1 throws SPDU_USERDATALEN.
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
	}
}
