/*
 * Integer constants shared by protocol code. Several groups hold single-bit values meant to be
 * combined with OR into one mask, while others hold exclusive values that must be compared one by
 * one.
 */
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace App.Core
{
    internal class DriverFlags
    {

        /// <summary>
        /// Consecutive version numbers 7 to 9, compared as numbers rather than as bits.
        /// </summary>
        internal const int kSSPP_VERSION7 = 7;
        internal const int kSSPP_VERSION8 = 8;
        internal const int kSSPP_VERSION9 = 9;

        internal const int CLIENTTYPE_ADODOTNET = 0x10;

        internal const int kSSPP_OUTPUT_NOTAVAILABLE = 0;
        internal const int kSSPP_OUTPUT_AVAILABLE = 1;

        // local protocol support bitmask constants
        internal const int kSSP_SUPPORTS_NONE = 0x00;
        /// <summary>
        /// Each type has its own bit, so a support mask of INT32 plus CHAR is 0x04 | 0x08 = 0x0C,
        /// and NONE (0) means no bit is set.
        /// </summary>
        internal const int kSSP_SUPPORTS_INT8 = 0x01; // TSIInt8
        internal const int kSSP_SUPPORTS_INT16 = 0x02; // TSIInt16
        internal const int kSSP_SUPPORTS_INT32 = 0x04; // TSIInt32
        internal const int kSSP_SUPPORTS_CHAR = 0x08; // TSIChar
        internal const int kSSP_SUPPORTS_BINARY = 0x10; // TSIBinary
        internal const int kSSP_SUPPORTS_REAL = 0x20; // TSIReal
        internal const int kSSP_SUPPORTS_FLOAT = 0x40; // TSIFloat
        internal const int kSSP_SUPPORTS_TIME = 0x80; // TSITime
        internal const int kSSP_SUPPORTS_DATE = 0x100; // TSIDate
        internal const int kSSP_SUPPORTS_TIMESTAMP = 0x200; // TSITimestamp
        internal const int kSSP_SUPPORTS_BCD = 0x400;

        /// <summary>
        /// Powers of two from 1 to 1024, so several can be combined in one mask; 0 is the empty
        /// mask.
        /// </summary>
        internal const int kRSRVC_PIDRSN_NONE_ODBC3 = 0;
        internal const int kRSRVC_PIDRSN_COLUMNPRIVILEGES_ODBC3 = 1;
        internal const int kRSRVC_PIDRSN_COLUMNS_ODBC3 = 2;
        internal const int kRSRVC_PIDRSN_FOREIGNKEYS_ODBC3 = 4;
        internal const int kRSRVC_PIDRSN_PRIMARYKEYS_ODBC3 = 8;
        internal const int kRSRVC_PIDRSN_PROCEDURECOLUMNS_ODBC3 = 16;
        internal const int kRSRVC_PIDRSN_PROCEDURES_ODBC3 = 32;
        internal const int kRSRVC_PIDRSN_SPECIALCOLUMNS_ODBC3 = 64;
        internal const int kRSRVC_PIDRSN_STATISTICS_ODBC3 = 128;
        internal const int kRSRVC_PIDRSN_TABLEPRIVILEGES_ODBC3 = 256;
        internal const int kRSRVC_PIDRSN_TABLES_ODBC3 = 512;
        internal const int kRSRVC_PIDRSN_TYPEINFO_ODBC3 = 1024;

        /// <summary>
        /// Also single bits, so a mask of read committed and serializable is 2 | 8 = 10.
        /// </summary>
        internal const int kRSRVC_TXN_NOSUPPORT = 0;
        internal const int kRSRVC_TXN_READ_UNCOMMITTED = 1;
        internal const int kRSRVC_TXN_READ_COMMITTED = 2;
        internal const int kRSRVC_TXN_REPEATABLE_READ = 4;
        internal const int kRSRVC_TXN_SERIALIZABLE = 8;

        /// <summary>
        /// Plain values 0 to 4 rather than bits. Since 3 equals 1 | 2, these must be compared, not
        /// masked.
        /// </summary>
        internal const int kRSRVC_TC_NONE = 0;
        internal const int kRSRVC_TC_DML = 1;
        internal const int kRSRVC_TC_ALL = 2;
        internal const int kRSRVC_TC_DDL_COMMIT = 3;
        internal const int kRSRVC_TC_DDL_IGNORE = 4;

        /// <summary>
        /// Exclusive values 0 to 2.
        /// </summary>
        internal const int kRSRVC_CL_NOT = 0;
        internal const int kRSRVC_CL_START = 1;
        internal const int kRSRVC_CL_END = 2;

        /// <summary>
        /// Single bits again, combinable like the ones above.
        /// </summary>
        internal const int kRSRVC_CU_NONE = 0;
        internal const int kRSRVC_CU_DML_STATEMENTS = 1;
        internal const int kRSRVC_CU_PROCEDURE_INVOCATION = 2;
        internal const int kRSRVC_CU_TABLE_DEFINITION = 4;
        internal const int kRSRVC_CU_INDEX_DEFINITION = 8;
        internal const int kRSRVC_CU_PRIVILEGE_DEFINITION = 16;

        /// <summary>
        /// Per-column flag bits.
        /// </summary>
        internal const int kRSRVC_DID_COLUMNFLAGS_ISROWVER = 0x01;
        internal const int kRSRVC_DID_COLUMNFLAGS_ISROWID = 0x02;

        internal const int kSSP_UC_SUCCESS_NO_INFO = (-2);
        internal const int kSSP_UC_EXECUTE_FAILED = (-3);

    }
}
