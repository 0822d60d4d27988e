/*
 * Holds the integer reason of a kUABORT unit, which is set once in the constructor and then only
 * read.
 */
using Connections;
namespace App.Connections
{
	internal class UAbortSpdu : Spdu
	{
		private int abortReason;

		internal UAbortSpdu(int reason) : base(SessionConstants.SpduKind.kUABORT)
		{
			abortReason = reason;
		}

		public virtual int getAbortReason()
		{
			return abortReason;
		}
	}
}
