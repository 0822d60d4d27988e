namespace Connections
{
	/// <summary> abstract class with nested enums and constants of the session protocol
	/// that is used for sending and receiving Session Protocol data units per ISO 8327.  
	/// 
	/// this class also holds the session tokens that are used for Expedited
	/// data, Session Accepts, Session Refuses, Connections etc...
	/// 
	/// </summary>
	internal abstract class SessionConstants
	{
		/// <summary> enumeration that holds all the SPDU kinds
		/// maintained by the Session Protocol
		/// </summary>
		internal enum SpduKind 
		{
			kCONNECT = 1,
			kACCEPT = 2,
			kREFUSE = 3,
			kSINGLE = 4,
			kBEGIN = 5,
			kMIDDLE = 6,
			kEND = 7,
			kGT = 8,
			kND = 9,
			kSINGLE_GDT = 10,
			kEND_GDT = 11,
			kUABORT = 12,
			kPABORT = 13,
			kABORTACC = 14,
			kFINISH = 15,
			kDISC = 16,
			kNOTFIN = 17,
			kPT = 18,
			kEXPDATA = 19,
			kTYPEDATA = 20,
			kEXCDATA = 21,
			kEXCRPT = 22
		}
		
		/* ENUM's */

		/// <summary> enumeration for all the ses spdu token values
		/// </summary>
		internal enum SiCode 
		{
			kSI_CONNECT = 13,
			kSI_ACCEPT = 14,
			kSI_REFUSE = 12,
			kSI_SINGLE = 246,
			kSI_BEGIN = 244,
			kSI_MIDDLE = 240,
			kSI_END = 242,
			kSI_GT = 1,
			/// <summary>
			/// GT and ND share the token value 1, so the value alone cannot tell them apart.
			/// </summary>
			kSI_ND = 1,
			kSI_SINGLE_GDT = 247,
			kSI_END_GDT = 243,
			kSI_PABORT = 25,
			kSI_UABORT = 32,
			kSI_ABORTACC = 26,
			kSI_FINISH = 9,
			kSI_DISC = 10,
			kSI_NOTFIN = 8,
			kSI_PT = 2,
			kSI_EXPDATA = 5,
			kSI_TYPEDATA = 33,
			kSI_EXCDATA = 48,
			/// <summary>
			/// Any zeroed field reads as the EXCRPT token value.
			/// </summary>
			kSI_EXCRPT = 0
		}
		/// <summary> functionality requirements
		/// </summary>
		internal const int kFUREQ_HALFDUPLEX = 0x1;
		internal const int kFUREQ_FULLDUPLEX = 0x2;
		internal const int kFUREQ_EXPEDITED = 0x4;
		internal const int kFUREQ_NEGOTIATED = 0x8;
		internal const int kFUREQ_EXCEPTION = 0x10;
		internal const int kFUREQ_TYPEDATA = 0x20;
		/// <summary>
		/// Example: expedited 0x4, type data 0x20, exception 0x10 and half duplex 0x1 give 0x35.
		/// </summary>
		internal const int kFUREQ_DEFAULT = kFUREQ_EXPEDITED | kFUREQ_TYPEDATA | kFUREQ_EXCEPTION | kFUREQ_HALFDUPLEX;
		/// <summary> protocol option
		/// </summary>
		internal const int kPROTO_NOOPT = 0x0;
		internal const int kPROTO_TRANSPORT = 0x2;
		internal const int kPROTO_INTERRUPT = 0x4;
		internal const int kPROTO_DEAD = 0x8;
		/// <summary>
		/// Transport 0x2, interrupt 0x4 and dead 0x8 give 0xE.
		/// </summary>
		internal const int kPROTO_DEFAULT = kPROTO_TRANSPORT | kPROTO_INTERRUPT | kPROTO_DEAD;
		/// <summary>  class constants
		/// </summary>
		internal const int kTag_DisCon = 1;
		internal const int kTag_ProtocolOptions = 2;
		internal const int kTag_Requirements = 3;
		internal const int kTag_MaxTduSize = 4;
		internal const int kTag_Version = 5;
		internal const int kTag_Reflect = 6;
		internal const int kTag_CallingSelector = 7;
		internal const int kTag_CalledSelector = 8;
		internal const int kTag_UserData = 9;
		internal const int kPAR_CONNECT_LEN = 33;
		internal const int kPAR_ACCEPT_LEN = 59;
		internal const int kPAR_REFUSE_LEN = 4;
		internal const int kPAR_PABORT_LEN = 7;
		internal const int kPAR_UABORT_LEN = 7;
		internal const int kPAR_EXCRPT_LEN = 4;
		internal const int kPAR_EXCDATA_LEN = 6;
		internal const int kPAR_SINGLE_GDT_LEN = 0;
		internal const int kPAR_FINISH_LEN = 0;
		internal const int kPAR_DISC_LEN = 0;
		internal const int kPAR_TYPEDATA_LEN = 0;
		internal const int kPAR_EXPDATA_LEN = 14;
		internal const int kPAR_ND_LEN = 0;
		internal const int kPAR_PT_LEN = 0;
		internal const int kPAR_NOTFIN_LEN = 0;
		internal const int kPAR_BEGIN_LEN = 0;
		internal const int kPAR_MIDDLE_LEN = 0;
		internal const int kPAR_END_LEN = 0;

		protected SessionConstants()
		{
		}
	}
}
