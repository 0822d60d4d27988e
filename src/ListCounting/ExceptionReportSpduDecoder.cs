/*
 * Builds an ExceptionReportSpdu from a kEXCRPT stream whose header has already been read. The type
 * is checked first, then the report code is the integer parameter tagged 6, read with
 * ReadParameter.
 */
using System.IO;
using App.Connections;
using App.Resources;
using Connections;
using BriveNia.SuiteAnalyticsConnect;
namespace ListCounting
{
	internal class ExceptionReportSpduDecoder : SpduReaderBase
	{
		private int reportCode;
		private ExceptionReportSpdu spdu;
		internal ExceptionReportSpduDecoder(Spdu header, Stream stream) : base(header, stream)
		{
			if (header.getSpduType() != SessionConstants.SpduKind.kEXCRPT)
			{
				throw OpenAccessException.FromCode(ErrorCode.SPDU_TYPE);
			}
			reportCode = ReadParameter(6);
			spdu = new ExceptionReportSpdu(reportCode);
		}
		public virtual ExceptionReportSpdu getSPDUExcRpt()
		{
			return spdu;
		}
	}
}
