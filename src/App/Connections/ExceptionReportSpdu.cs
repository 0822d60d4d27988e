/*
 * Holds the integer report code of a kEXCRPT unit, which is set once in the constructor and then
 * only read.
 */
using Connections;
namespace App.Connections
{
	internal class ExceptionReportSpdu : Spdu
	{
		private int reportCode;
		internal ExceptionReportSpdu(int code) : base(SessionConstants.SpduKind.kEXCRPT)
		{
			reportCode = code;
		}
		public virtual int getReportCode()
		{
			return reportCode;
		}
	}
}
