/*
 * Holds one SPDU's kind and optional session key. Encoding hands the output stream and this object
 * to SpduWriterBase and returns that writer's size() as the byte count. The class also maps the
 * kind to a readable token name and checks the lengths of selector buffers.
 */
using System.IO;

using BriveNia.SuiteAnalyticsConnect;
using App.Resources;
using App.Connections;

namespace Connections
{
	/// <summary> class represents an SPDU with its type and session key and encodes
	/// it into a byte stream
	/// </summary>
	internal class Spdu
	{
		private byte[] sessionKey_;
		private int sessionKeyLen_;
		private SessionConstants.SpduKind spduType_;
		private const int kSELECTORLENV4 = 6;
		private const int kSELECTORLENV6 = 18;
		
		internal Spdu(SessionConstants.SpduKind spduType)
		{
			spduType_ = spduType;
			// An empty array rather than null, so getSessionKey always yields an array and the key
			// length is 0 when no key is given.
			sessionKey_ = new byte[0];
			sessionKeyLen_ = 0;
		}
		
		internal Spdu(SessionConstants.SpduKind spduType, byte[] key)
		{
			spduType_ = spduType;
			sessionKey_ = key;
			// The length is taken from the key, so a null key fails here with an exception.
			sessionKeyLen_ = key.Length;
		}
		
		public SessionConstants.SpduKind getSpduType()
		{
			return spduType_;
		}
		
		public byte[] getSessionKey()
		{
			return sessionKey_;
		}
		
		/* Encode the SPDU object into the output stream */
		public virtual int encode(System.IO.Stream os)
		{
			// Constructing the writer performs the encoding into os.
			SpduWriterBase spdu = new SpduWriterBase(os, this);
			return spdu.size();
		}
		
		public string getTokenString()
		{
			switch (spduType_)
			{
				
				case SessionConstants.SpduKind.kCONNECT:  return "CONNECT";
				
				case SessionConstants.SpduKind.kACCEPT:  return "ACCEPT";
					
				case SessionConstants.SpduKind.kREFUSE:  return "REFUSE";
					
				case SessionConstants.SpduKind.kSINGLE:  return "SINGLE";
					
				case SessionConstants.SpduKind.kBEGIN:  return "BEGIN";
					
				case SessionConstants.SpduKind.kMIDDLE:  return "MIDDLE";
					
				case SessionConstants.SpduKind.kEND:  return "END";
					
				case SessionConstants.SpduKind.kGT:  return "GT";
					
				case SessionConstants.SpduKind.kND:  return "ND";
					
				case SessionConstants.SpduKind.kSINGLE_GDT:  return "SINGLE_GDT";
					
				case SessionConstants.SpduKind.kEND_GDT:  return "END_GDT";
					
				case SessionConstants.SpduKind.kUABORT:  return "UABORT";
					
				case SessionConstants.SpduKind.kPABORT:  return "PABORT";
					
				case SessionConstants.SpduKind.kABORTACC:  return "ABORTACC";

				case SessionConstants.SpduKind.kFINISH:  return "FINISH";

				case SessionConstants.SpduKind.kDISC:  return "DISC";

				case SessionConstants.SpduKind.kNOTFIN:  return "NOTFIN";

				case SessionConstants.SpduKind.kPT:  return "PT";

				case SessionConstants.SpduKind.kEXPDATA:  return "EXPDATA";

				case SessionConstants.SpduKind.kTYPEDATA:  return "TYPEDATA";

				case SessionConstants.SpduKind.kEXCDATA:  return "EXCDATA";

				case SessionConstants.SpduKind.kEXCRPT:  return "EXCRPT";
			}
			// Reached only for values cast into SpduKind that match none of its named members.
			return "UNKNOWN TOKEN";
		}
		
		/// <summary>
		/// validates that the selector length is 0, 6 or 18
		/// </summary>
		/// <param name="buf"></param>
		internal void ValidateSelector(byte[] buf)
		{
			// Only selectors of exactly 6 or 18 bytes, or an empty one, pass. For example, a
			// 7-byte buffer throws SPDU_SELECTORLEN.
			if (buf.Length != kSELECTORLENV4 && buf.Length != kSELECTORLENV6 && buf.Length != 0)
			{
				throw OpenAccessException.FromCode(ErrorCode.SPDU_SELECTORLEN);
			}
		}
	}
}
