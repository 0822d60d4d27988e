using App.Resources;
using BriveNia.SuiteAnalyticsConnect;
namespace Connections
{
	/// <summary>
	/// Maps SPDU kinds to wire tags and back for both readers and writers.
	/// </summary>
	internal class SpduTables
	{
		/// <summary>
		/// Each row is {wire tag, kind}. ToTag returns tags above 127 as negative sbytes.
		/// </summary>
		private static int[][] gTokIn = new int[][]{new int[]{247, (int)SessionConstants.SpduKind.kPABORT}, new int[]{13, (int)SessionConstants.SpduKind.kCONNECT}, new int[]{14, (int)SessionConstants.SpduKind.kACCEPT}, new int[]{9, (int)SessionConstants.SpduKind.kREFUSE}, new int[]{10, (int)SessionConstants.SpduKind.kRELEASE}, new int[]{12, (int)SessionConstants.SpduKind.kFINISH}, new int[]{33, (int)SessionConstants.SpduKind.kUABORT}, new int[]{5, (int)SessionConstants.SpduKind.kRESET}, new int[]{1, (int)SessionConstants.SpduKind.kDATA}, new int[]{2, (int)SessionConstants.SpduKind.kEXPDATA}, new int[]{8, (int)SessionConstants.SpduKind.kREDIRECT}, new int[]{244, (int)SessionConstants.SpduKind.kSECPROPOSE}, new int[]{240, (int)SessionConstants.SpduKind.kSECACCEPT}, new int[]{242, (int)SessionConstants.SpduKind.kSECREJECT}, new int[]{48, (int)SessionConstants.SpduKind.kSYNCMSG}, new int[]{0, (int)SessionConstants.SpduKind.kMARKER}, new int[]{25, (int)SessionConstants.SpduKind.kEXCRPT}, new int[]{32, (int)SessionConstants.SpduKind.kUSERACTIV}};
		internal static sbyte ToTag(SessionConstants.SpduKind kind)
		{
			for (int index = 0; index < gTokIn.Length; index++)
			{
				if (gTokIn[index][1] == (int)kind)
				{
					return (sbyte)gTokIn[index][0];
				}
			}
			throw OpenAccessException.FromCode(ErrorCode.SPDU_TYPE);
		}
		internal static SessionConstants.SpduKind FromTag(sbyte tag)
		{
			for (int index = 0; index < gTokIn.Length; index++)
			{
				// Masking undoes sign extension. Tag 247 read as sbyte -9 becomes 247 again.
				if (gTokIn[index][0] == (tag & 255))
				{
					return (SessionConstants.SpduKind)gTokIn[index][1];
				}
			}
			throw OpenAccessException.FromCode(ErrorCode.SPDU_TOKEN);
		}
		internal static int GetParameterLength(byte[] value)
		{
			return 2 + value.Length;
		}
		internal static void ValidateTag(byte tag)
		{
			// Accepts 1 through 9. For 0 the subtraction gives -1, which as a uint exceeds 8.
			if ((uint)(tag - 1) <= 8u)
			{
				return;
			}
			throw OpenAccessException.FromCode(ErrorCode.SPDU_TAG);
		}
	}
}
