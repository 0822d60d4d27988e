/*
 * Maps between the one-byte tags on the wire and SpduKind values, using a single table of pairs in
 * which column 0 holds the SiCode and column 1 the kind. Both lookups scan the table in order and
 * return the first match. ToTag throws SPDU_TYPE for a kind that is not listed, and FromTag throws
 * SPDU_TOKEN for an unknown tag. The class also serves as the base of the reader and writer bases.
 */
using App.Resources;
using BriveNia.SuiteAnalyticsConnect;
namespace Connections
{
	internal class SpduTables
	{
		/// <summary>
		/// There are 22 rows, and a kind missing from this table can be neither written nor read.
		/// </summary>
		private static int[][] gTokIn = new int[][]{new int[]{(int)SessionConstants.SiCode.kSI_CONNECT, (int)SessionConstants.SpduKind.kCONNECT}, new int[]{(int)SessionConstants.SiCode.kSI_ACCEPT, (int)SessionConstants.SpduKind.kACCEPT}, new int[]{(int)SessionConstants.SiCode.kSI_REFUSE, (int)SessionConstants.SpduKind.kREFUSE}, new int[]{(int)SessionConstants.SiCode.kSI_SINGLE, (int)SessionConstants.SpduKind.kSINGLE}, new int[]{(int)SessionConstants.SiCode.kSI_BEGIN, (int)SessionConstants.SpduKind.kBEGIN}, new int[]{(int)SessionConstants.SiCode.kSI_MIDDLE, (int)SessionConstants.SpduKind.kMIDDLE}, new int[]{(int)SessionConstants.SiCode.kSI_END, (int)SessionConstants.SpduKind.kEND}, new int[]{(int)SessionConstants.SiCode.kSI_GT, (int)SessionConstants.SpduKind.kGT}, new int[]{(int)SessionConstants.SiCode.kSI_ND, (int)SessionConstants.SpduKind.kND}, new int[]{(int)SessionConstants.SiCode.kSI_SINGLE_GDT, (int)SessionConstants.SpduKind.kSINGLE_GDT}, new int[]{(int)SessionConstants.SiCode.kSI_END_GDT, (int)SessionConstants.SpduKind.kEND_GDT}, new int[]{(int)SessionConstants.SiCode.kSI_UABORT, (int)SessionConstants.SpduKind.kUABORT}, new int[]{(int)SessionConstants.SiCode.kSI_PABORT, (int)SessionConstants.SpduKind.kPABORT}, new int[]{(int)SessionConstants.SiCode.kSI_ABORTACC, (int)SessionConstants.SpduKind.kABORTACC}, new int[]{(int)SessionConstants.SiCode.kSI_FINISH, (int)SessionConstants.SpduKind.kFINISH}, new int[]{(int)SessionConstants.SiCode.kSI_DISC, (int)SessionConstants.SpduKind.kDISC}, new int[]{(int)SessionConstants.SiCode.kSI_NOTFIN, (int)SessionConstants.SpduKind.kNOTFIN}, new int[]{(int)SessionConstants.SiCode.kSI_PT, (int)SessionConstants.SpduKind.kPT}, new int[]{(int)SessionConstants.SiCode.kSI_EXPDATA, (int)SessionConstants.SpduKind.kEXPDATA}, new int[]{(int)SessionConstants.SiCode.kSI_TYPEDATA, (int)SessionConstants.SpduKind.kTYPEDATA}, new int[]{(int)SessionConstants.SiCode.kSI_EXCDATA, (int)SessionConstants.SpduKind.kEXCDATA}, new int[]{(int)SessionConstants.SiCode.kSI_EXCRPT, (int)SessionConstants.SpduKind.kEXCRPT}};
		internal static sbyte ToTag(SessionConstants.SpduKind kind)
		{
			for (int index = 0; index < gTokIn.Length; index++)
			{
				if (gTokIn[index][1] == (int)kind)
				{
					// The code is narrowed to sbyte, and the writer then writes it out as a byte.
					return (sbyte)gTokIn[index][0];
				}
			}
			throw OpenAccessException.FromCode(ErrorCode.SPDU_TYPE);
		}
		internal static SessionConstants.SpduKind FromTag(sbyte tag)
		{
			for (int index = 0; index < gTokIn.Length; index++)
			{
				// Masking with 255 turns the signed byte into 0 to 255, so a tag read as -1
				// matches a code of 255.
				if (gTokIn[index][0] == (tag & 255))
				{
					return (SessionConstants.SpduKind)gTokIn[index][1];
				}
			}
			throw OpenAccessException.FromCode(ErrorCode.SPDU_TOKEN);
		}
		internal static int GetHeaderLength(byte[] sessionKey)
		{
			// One key length byte, plus one type tag byte, plus the key itself: a 4-byte key gives
			// 6.
			return 2 + sessionKey.Length;
		}
		internal static void ValidateTag(byte tag)
		{
			// Subtracting 1 and comparing unsigned accepts only tags 1 to 9. Tag 0 becomes -1,
			// which is a huge unsigned value, and tag 10 gives 9, which is greater than 8.
			if ((uint)(tag - 1) <= 8u)
			{
				return;
			}
			throw OpenAccessException.FromCode(ErrorCode.SPDU_TAG);
		}
	}
}
