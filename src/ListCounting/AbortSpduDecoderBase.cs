/*
 * Base class for the abort decoders. Its constructor reads and discards a parameter tagged
 * kTag_DisCon, before any derived type check runs, so derived constructors start at the next
 * parameter.
 */
using System.IO;
using App.Connections;
using Connections;
namespace ListCounting
{
	internal class AbortSpduDecoderBase : SpduReaderBase
	{
		protected internal int abortReason;

		internal AbortSpduDecoderBase(Spdu header, Stream stream) : base(header, stream)
		{
			ReadHeaderParameter();
		}

		private void ReadHeaderParameter()
		{
			ReadParameter(SessionConstants.kTag_DisCon);
		}
	}
}
