/*
 * Builds an AbortSpdu2 from a stream whose header says kPABORT. The base constructor has already
 * consumed one parameter, and the abort reason is then read from the parameter tagged 6.
 */
using System.IO;
using App.Connections;
using App.Resources;
using Connections;
using ListCounting;
using BriveNia.SuiteAnalyticsConnect;
namespace AbortSpdu
{
	internal class PAbortSpduDecoder : AbortSpduDecoderBase
	{
		private AbortSpdu2 spdu;
		internal PAbortSpduDecoder(Spdu header, Stream stream) : base(header, stream)
		{
			if (header.getSpduType() != SessionConstants.SpduKind.kPABORT)
			{
				throw OpenAccessException.FromCode(ErrorCode.SPDU_TYPE);
			}
			abortReason = ReadParameter(6);
			spdu = new AbortSpdu2(abortReason);
		}
		public virtual AbortSpdu2 getSPDUPAbort()
		{
			return spdu;
		}
	}
}
