/*
 * Holds the integer reason of a kREFUSE unit, which is set once in the constructor and then only
 * read.
 */
using Connections;
namespace App.Connections
{
	internal class RefuseSpdu : Spdu
	{
		private int refuseReason;
		internal RefuseSpdu(int reason) : base(SessionConstants.SpduKind.kREFUSE)
		{
			refuseReason = reason;
		}
		public virtual int getRefuseReason()
		{
			return refuseReason;
		}
	}
}
