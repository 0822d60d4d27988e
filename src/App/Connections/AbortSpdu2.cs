/*
 * Holds the integer reason of a kPABORT unit, which is set once in the constructor and then only
 * read.
 */
using Connections;
namespace App.Connections
{
	internal class AbortSpdu2 : Spdu
	{
		private int abortReason;
		internal AbortSpdu2(int reason) : base(SessionConstants.SpduKind.kPABORT)
		{
			abortReason = reason;
		}
		public virtual int getAbortReason()
		{
			return abortReason;
		}
	}
}
