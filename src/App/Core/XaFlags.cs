/*
 * Integer constants for XA-style transaction handling: a code range, size limits and flag bits.
 */
namespace App.Core
{
    internal class XaFlags
    {
        /// <summary>
        /// Lower and upper bound of a code range, 100 to 107.
        /// </summary>
        internal const int XA_RBBASE = 100;
        internal const int XA_RBEND = 107;

        /// <summary>
        /// 128 is the two 64-byte maximums added together.
        /// </summary>
        internal const int XIDDATASIZE = 128;
        internal const int MAXGTRIDSIZE = 64;
        internal const int MAXBQUALSIZE = 64;
        internal const int RMNAMESZ = 32;
        internal const int MAXINFOSIZE = 256;

        /// <summary>
        /// Each flag other than TMNOFLAGS is a single bit, so several can be ORed into one int.
        /// </summary>
        internal const int TMNOFLAGS = 0x00000000;
        internal const int TMREGISTER = 0x00000001;
        internal const int TMNOMIGRATE = 0x00000002;
        internal const int TMUSEASYNC = 0x00000004;

        /// <summary>
        /// 0x80000000 does not fit in an int, so unchecked turns it into the sign bit,
        /// int.MinValue.
        /// </summary>
        internal const int TMASYNC = unchecked((int)0x80000000);
        internal const int TMONEPHASE = 0x40000000;
        internal const int TMFAIL = 0x20000000;
        internal const int TMNOWAIT = 0x10000000;
        internal const int TMRESUME = 0x08000000;
        internal const int TMSUCCESS = 0x04000000;
        internal const int TMSUSPEND = 0x02000000;
        internal const int TMSTARTRSCAN = 0x01000000;
        internal const int TMENDRSCAN = 0x00800000;
        internal const int TMMULTIPLE = 0x00400000;
        internal const int TMJOIN = 0x00200000;
        internal const int TMMIGRATE = 0x00100000;
    }
}
