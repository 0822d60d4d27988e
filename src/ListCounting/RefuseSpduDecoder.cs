/*
 * Builds a RefuseSpdu from a kREFUSE stream after its header. The type is checked first, then the
 * reason is read with ReadParameter as the 1-, 2- or 4-byte signed parameter tagged 6.
 */
using System.IO;
using App.Connections;
using App.Resources;
using Connections;
using BriveNia.SuiteAnalyticsConnect;
namespace ListCounting
{
	internal class RefuseSpduDecoder : SpduReaderBase
	{
		private int refuseReason;
		private RefuseSpdu spdu;
		internal RefuseSpduDecoder(Spdu header, Stream stream) : base(header, stream)
		{
			if (header.getSpduType() != SessionConstants.SpduKind.kREFUSE)
			{
				throw OpenAccessException.FromCode(ErrorCode.SPDU_TYPE);
			}
			refuseReason = ReadParameter(6);
			spdu = new RefuseSpdu(refuseReason);
		}
		public virtual RefuseSpdu getSPDURefuse()
		{
			return spdu;
		}
	}
}
