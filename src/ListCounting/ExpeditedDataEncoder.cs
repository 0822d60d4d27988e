/*
 * Writes the body of an expedited data unit after the header that the base constructor writes: one
 * length byte, then the user data bytes. getLen predicts the total size. Example: an empty key and
 * 14 data bytes give 2 + 1 + 14 = 17.
 */
using System.IO;
using App.Connections;
using App.Resources;
using BriveNia.SuiteAnalyticsConnect;
namespace ListCounting
{
	internal class ExpeditedDataEncoder : SpduWriterBase
	{
		private ExpeditedDataSpdu spdu;
		internal ExpeditedDataEncoder(Stream stream, ExpeditedDataSpdu expeditedSpdu) : base(stream, expeditedSpdu)
		{
			spdu = expeditedSpdu;
			WriteUserData();
		}
		public static int getLen(ExpeditedDataSpdu spdu)
		{
			byte[] userData = spdu.getUserData();
			return SpduWriterBase.getLen(spdu) + 1 + userData.Length;
		}
		private void WriteUserData()
		{
			byte[] userData = spdu.getUserData();
			try
			{
				GetDataOutput().Write((byte)userData.Length);
				GetDataOutput().Write(userData, 0, userData.Length);
			}
			catch (IOException ex)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.SPDU_IOEXCEPTION, ex);
			}
		}
	}
}
