/*
 * Builds a UAbortSpdu from a stream whose header says kUABORT. The base constructor consumes one
 * parameter first, then the reason comes from the parameter tagged kTag_UserData as a 1-, 2- or
 * 4-byte signed integer.
 */
using System.IO;
using App.Connections;
using App.Resources;
using Connections;
using ListCounting;
using BriveNia.SuiteAnalyticsConnect;
namespace AbortSpdu
{
	internal class UAbortSpduDecoder : AbortSpduDecoderBase
	{
		private UAbortSpdu spdu;

		internal UAbortSpduDecoder(Spdu header, Stream stream) : base(header, stream)
		{
			if (header.getSpduType() != SessionConstants.SpduKind.kUABORT)
			{
				throw OpenAccessException.FromCode(ErrorCode.SPDU_TYPE);
			}
			abortReason = ReadParameter(SessionConstants.kTag_UserData);
			spdu = new UAbortSpdu(abortReason);
		}

		public virtual UAbortSpdu getSPDUUAbort()
		{
			return spdu;
		}
	}
}
