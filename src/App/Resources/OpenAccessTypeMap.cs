/*
 * Builds two static lookup tables of type-mapping entries. Each entry pairs an OpenAccessType with
 * a System.Data.DbType, an OpenAccessDbType code and the CLR type that carries its values. The
 * static constructor fills the OpenAccessDbType table first, one new entry per type. It then fills
 * the DbType table, indexed by DbType's integer value, mostly with references to those same
 * entries, so several slots share one object. Three lookups read the tables: by OpenAccessDbType
 * code, by DbType, or by a CLR value or Type, which is matched by TypeCode or exact array type.
 */
namespace App.Resources {
    using ConnectionPooling;
    using BriveNia.SuiteAnalyticsConnect;
    using System;
    using System.Data;
    using System.IO;

    /// <summary>
    /// The fields are writable, yet one instance can sit in several slots. For example,
    /// DbType.Currency, Decimal, UInt32, UInt64 and VarNumeric all return the one Decimal entry, so
    /// changing a field through any of them changes it for all.
    /// </summary>
    internal class OpenAccessTypeMap {
        internal DbType DbType;
        internal OpenAccessDbType OpenAccessDbType;
        internal OpenAccessType OpenAccessType;
        /// <summary>
        /// When the constructor's switch has no case for the OpenAccessType, BaseType stays null
        /// and DbType stays at its default, AnsiString (0).
        /// </summary>
        internal Type BaseType;
        /// <summary>
        /// One slot per DbType integer value 0 to 24; higher values, such as Xml (25) or
        /// DateTimeOffset (27), are rejected by FromDbType.
        /// </summary>
        private const int dbTypeCount = 25;
        private static OpenAccessTypeMap[] DbTypeMetaType;
        /// <summary>
        /// Slots 1 to 22 hold entries; slot 0 stays null, and FromOpenAccessDbType rejects index 0
        /// rather than return it.
        /// </summary>
        private const int OpenAccessDbTypeCount = 23;
        private static OpenAccessTypeMap[] OpenAccessDbTypeMetaType;
        internal const string footprint = "$Revision$";

        static OpenAccessTypeMap()
        {
            DbTypeMetaType = new OpenAccessTypeMap[dbTypeCount];
            OpenAccessDbTypeMetaType = new OpenAccessTypeMap[OpenAccessDbTypeCount];
            // This table must be filled before the DbType table, because most DbType slots copy
            // references out of it; reading it earlier would store nulls.
            OpenAccessDbTypeMetaType[0] = null;
            OpenAccessDbTypeMetaType[1] = new OpenAccessTypeMap(OpenAccessType.Char);
            OpenAccessDbTypeMetaType[2] = new OpenAccessTypeMap(OpenAccessType.Decimal);
            OpenAccessDbTypeMetaType[3] = new OpenAccessTypeMap(OpenAccessType.Int);
            OpenAccessDbTypeMetaType[4] = new OpenAccessTypeMap(OpenAccessType.SmallInt);
            OpenAccessDbTypeMetaType[5] = new OpenAccessTypeMap(OpenAccessType.Float);
            OpenAccessDbTypeMetaType[6] = new OpenAccessTypeMap(OpenAccessType.Double);
            OpenAccessDbTypeMetaType[7] = new OpenAccessTypeMap(OpenAccessType.Date);
            OpenAccessDbTypeMetaType[8] = new OpenAccessTypeMap(OpenAccessType.Time);
            OpenAccessDbTypeMetaType[9] = new OpenAccessTypeMap(OpenAccessType.TimeStamp);
            OpenAccessDbTypeMetaType[10] = new OpenAccessTypeMap(OpenAccessType.VarChar);
            OpenAccessDbTypeMetaType[11] = new OpenAccessTypeMap(OpenAccessType.LVarChar);
            OpenAccessDbTypeMetaType[12] = new OpenAccessTypeMap(OpenAccessType.Binary);
            OpenAccessDbTypeMetaType[13] = new OpenAccessTypeMap(OpenAccessType.VarBinary);
            OpenAccessDbTypeMetaType[14] = new OpenAccessTypeMap(OpenAccessType.LVarBinary);
            OpenAccessDbTypeMetaType[15] = new OpenAccessTypeMap(OpenAccessType.BigInt);
            OpenAccessDbTypeMetaType[16] = new OpenAccessTypeMap(OpenAccessType.Byte);
            OpenAccessDbTypeMetaType[17] = new OpenAccessTypeMap(OpenAccessType.Bit);
            OpenAccessDbTypeMetaType[18] = new OpenAccessTypeMap(OpenAccessType.Blob);
            OpenAccessDbTypeMetaType[19] = new OpenAccessTypeMap(OpenAccessType.Clob);
            OpenAccessDbTypeMetaType[20] = new OpenAccessTypeMap(OpenAccessType.NChar);
            OpenAccessDbTypeMetaType[21] = new OpenAccessTypeMap(OpenAccessType.NVarChar);
            OpenAccessDbTypeMetaType[22] = new OpenAccessTypeMap(OpenAccessType.NLVarChar);
            // AnsiString (0) and Binary (1) get their own new instances rather than the VarChar
            // and VarBinary entries in slots 10 and 13; every later slot reuses an existing entry.
            DbTypeMetaType[0] = new OpenAccessTypeMap(OpenAccessType.VarChar, true);
            DbTypeMetaType[1] = new OpenAccessTypeMap(OpenAccessType.VarBinary, true);
            // Hex and decimal indexes mix here: 0x10 is 16, the Byte entry, stored for DbType.Byte
            // (2), and 0x11 (17) is Bit, stored for Boolean.
            DbTypeMetaType[2] = OpenAccessDbTypeMetaType[0x10];
            DbTypeMetaType[3] = OpenAccessDbTypeMetaType[0x11];
            DbTypeMetaType[4] = OpenAccessDbTypeMetaType[2];
            DbTypeMetaType[5] = OpenAccessDbTypeMetaType[7];
            DbTypeMetaType[6] = OpenAccessDbTypeMetaType[9];
            DbTypeMetaType[7] = OpenAccessDbTypeMetaType[2];
            DbTypeMetaType[8] = OpenAccessDbTypeMetaType[6];
            // DbType.Guid (9) is carried by the Binary entry, so its BaseType is byte[], not Guid.
            DbTypeMetaType[9] = OpenAccessDbTypeMetaType[12];
            DbTypeMetaType[10] = OpenAccessDbTypeMetaType[4];
            DbTypeMetaType[11] = OpenAccessDbTypeMetaType[3];
            DbTypeMetaType[12] = OpenAccessDbTypeMetaType[15];
            DbTypeMetaType[13] = OpenAccessDbTypeMetaType[0x12];
            DbTypeMetaType[14] = OpenAccessDbTypeMetaType[4];
            DbTypeMetaType[15] = OpenAccessDbTypeMetaType[5];
            // Slot 0x10 is DbType.String (16), mapped to NVarChar in slot 0x15 (21).
            DbTypeMetaType[0x10] = OpenAccessDbTypeMetaType[0x15];
            DbTypeMetaType[0x11] = OpenAccessDbTypeMetaType[8];
            // UInt16 (0x12) takes the Int entry; UInt32 and UInt64 take Decimal, whose range
            // covers theirs.
            DbTypeMetaType[0x12] = OpenAccessDbTypeMetaType[3];
            DbTypeMetaType[0x13] = OpenAccessDbTypeMetaType[2];
            DbTypeMetaType[20] = OpenAccessDbTypeMetaType[2];
            DbTypeMetaType[0x15] = OpenAccessDbTypeMetaType[2];
            DbTypeMetaType[0x16] = OpenAccessDbTypeMetaType[1];
            DbTypeMetaType[0x17] = OpenAccessDbTypeMetaType[0x14];
            // Slot 0x18 (24) holds the Clob entry and is reached only by casting 24 to DbType.
            DbTypeMetaType[0x18] = OpenAccessDbTypeMetaType[0x13];
        }

        /// <summary>
        /// OpenAccessDbType comes from TypeMapping.ToDbType, while BaseType and DbType come from
        /// the switch. Variable-length and long forms collapse: Binary, VarBinary, LVarBinary and
        /// Blob all give byte[] with DbType.Binary; Char gives AnsiStringFixedLength, VarChar,
        /// LVarChar and Clob give AnsiString, and the N-prefixed types give the Unicode String
        /// kinds.
        /// </summary>
        internal OpenAccessTypeMap(OpenAccessType type, bool flag)
        {
            this.OpenAccessType = type;
            this.OpenAccessDbType = TypeMapping.ToDbType(type);
            switch (type)
            {
                case OpenAccessType.BigInt:
                    this.BaseType = typeof(long);
                    this.DbType = DbType.Int64;
                    break;

                case OpenAccessType.Binary:
                case OpenAccessType.Blob:
                    this.BaseType = typeof(byte[]);
                    this.DbType = DbType.Binary;
                    break;

                case OpenAccessType.Bit:
                    this.BaseType = typeof(bool);
                    this.DbType = DbType.Boolean;
                    break;

                case OpenAccessType.Byte:
                    this.BaseType = typeof(byte);
                    this.DbType = DbType.Byte;
                    break;

                case OpenAccessType.Char:
                    this.BaseType = typeof(string);
                    this.DbType = DbType.AnsiStringFixedLength;
                    break;

                case OpenAccessType.Clob:
                    this.BaseType = typeof(string);
                    this.DbType = DbType.AnsiString;
                    break;

                case OpenAccessType.Date:
                    this.BaseType = typeof(DateTime);
                    this.DbType = DbType.Date;
                    break;

                case OpenAccessType.Decimal:
                    this.BaseType = typeof(decimal);
                    this.DbType = DbType.Decimal;
                    break;

                case OpenAccessType.Float:
                    this.BaseType = typeof(float);
                    this.DbType = DbType.Single;
                    break;

                case OpenAccessType.Double:
                    this.BaseType = typeof(double);
                    this.DbType = DbType.Double;
                    break;

                case OpenAccessType.Int:
                    this.BaseType = typeof(int);
                    this.DbType = DbType.Int32;
                    break;

                case OpenAccessType.LVarBinary:
                    this.BaseType = typeof(byte[]);
                    this.DbType = DbType.Binary;
                    break;

                case OpenAccessType.SmallInt:
                    this.BaseType = typeof(short);
                    this.DbType = DbType.Int16;
                    break;

                case OpenAccessType.Time:
                    // Time values travel as TimeSpan, which matches FromClrValue sending a
                    // TimeSpan to this entry through DbType.Time's slot.
                    this.BaseType = typeof(TimeSpan);
                    this.DbType = DbType.Time;
                    break;

                case OpenAccessType.TimeStamp:
                    this.BaseType = typeof(DateTime);
                    this.DbType = DbType.DateTime;
                    break;

                case OpenAccessType.VarBinary:
                    this.BaseType = typeof(byte[]);
                    this.DbType = DbType.Binary;
                    break;

                case OpenAccessType.VarChar:
                case OpenAccessType.LVarChar:
                    this.BaseType = typeof(string);
                    this.DbType = DbType.AnsiString;
                    break;

                case OpenAccessType.NChar:
                    this.BaseType = typeof(string);
                    this.DbType = DbType.StringFixedLength;
                    break;

                case OpenAccessType.NVarChar:
                case OpenAccessType.NLVarChar:
                    this.BaseType = typeof(string);
                    this.DbType = DbType.String;
                    break;
            }
        }

        internal OpenAccessTypeMap(OpenAccessType type) : this(type, false)
        {
        }

        internal static OpenAccessTypeMap FromOpenAccessDbType(OpenAccessDbType dbType)
        {
            // The code is turned into a table index through TypeMapping.ToAccessType, cast to
            // short. Only indexes 1 to 22 are served; anything else, including the empty slot 0,
            // throws the UNSUPP_DBTYPE error.
            int index = (short) TypeMapping.ToAccessType(dbType);
            if ((index < 1) || (index >= OpenAccessDbTypeMetaType.Length))
            {
                throw OpenAccessException.FromCode(ErrorCode.UNSUPP_DBTYPE);
            }
            return OpenAccessDbTypeMetaType[index];
        }

        internal static OpenAccessTypeMap DefaultStringMetadata()
        {
            // Uses the same index path for NVarChar but with no range check, so it depends on
            // ToAccessType giving a slot from 1 to 22.
            return OpenAccessDbTypeMetaType[(short) TypeMapping.ToAccessType(OpenAccessDbType.NVarChar)];
        }

        internal static OpenAccessTypeMap FromDbType(DbType dbType)
        {
            // Indexes by the enum's integer value; for example, DbType.Guid is 9, which returns
            // the Binary entry with BaseType byte[]. Values below 0 or from 25 up throw the
            // invalid parameter error.
            int index = (int) dbType;
            if ((index < 0) || (index >= DbTypeMetaType.Length))
            {
                throw ExceptionFactory.CreateInvalidParameterDbType();
            }
            return DbTypeMetaType[(int) dbType];
        }

        /// <summary>
        /// value may be an instance or a Type; a null value throws NullReferenceException at
        /// GetType. An arrayFlag of 0 maps a single value by its TypeCode; any other flag expects
        /// an array type and maps it to its element type's entry.
        /// </summary>
        internal static OpenAccessTypeMap FromClrValue(object value, int arrayFlag)
        {
            Type type;
            if ((value as Type) != null)
            {
                type = (Type) value;
            }
            else
            {
                type = value.GetType();
            }
            if (arrayFlag == 0)
            {
                // GetTypeCode reports an enum by its underlying type, so an int-backed enum maps
                // like Int32; DBNull and other unlisted codes fall through to the throw.
                switch (Type.GetTypeCode(type))
                {
                    case TypeCode.Boolean:
                        return DbTypeMetaType[3];

                    case TypeCode.Char:
                        // A Char takes the SmallInt entry through DbType.Int16's slot 10, the same
                        // as Int16 below.
                        return DbTypeMetaType[10];

                    case TypeCode.SByte:
                        // SByte also reaches SmallInt, through DbType.SByte's slot 14.
                        return DbTypeMetaType[14];

                    case TypeCode.Byte:
                        return DbTypeMetaType[2];

                    case TypeCode.Int16:
                        return DbTypeMetaType[10];

                    case TypeCode.UInt16:
                        return DbTypeMetaType[0x12];

                    case TypeCode.Int32:
                        return DbTypeMetaType[11];

                    case TypeCode.UInt32:
                        return DbTypeMetaType[0x13];

                    case TypeCode.Int64:
                        return DbTypeMetaType[12];

                    case TypeCode.UInt64:
                        return DbTypeMetaType[20];

                    case TypeCode.Single:
                        return DbTypeMetaType[15];

                    case TypeCode.Double:
                        return DbTypeMetaType[8];

                    case TypeCode.Decimal:
                        return DbTypeMetaType[7];

                    case TypeCode.DateTime:
                        // DateTime goes to slot 6, the TimeStamp entry with DbType.DateTime, not
                        // to the Date entry.
                        return DbTypeMetaType[6];

                    case TypeCode.String:
                        // Strings go to slot 0, the separate VarChar instance with
                        // DbType.AnsiString, not to NVarChar.
                        return DbTypeMetaType[0];

                    case TypeCode.Object:
                        // Guid and TimeSpan are structs whose TypeCode is Object, so they are
                        // tested here alongside the char[] and byte[] array types.
                        if (type == typeof(char[]))
                        {
                            return DbTypeMetaType[0];
                        }
                        if (type == typeof(byte[]))
                        {
                            return DbTypeMetaType[1];
                        }
                        if (type == typeof(Guid))
                        {
                            return DbTypeMetaType[9];
                        }
                        if (type == typeof(TimeSpan))
                        {
                            return DbTypeMetaType[0x11];
                        }
                        // Streams are sent as LOBs: a TextReader as Clob, a Stream as Blob.
                        if (value is TextReader)
                        {
                            // These two tests read the value itself, not the resolved type, so
                            // passing typeof(MemoryStream) as a Type fails both and throws;
                            // matches go straight to slots 19 (Clob) and 18 (Blob) of the
                            // OpenAccessDbType table.
                            return OpenAccessDbTypeMetaType[19];
                        }
                        if (value is Stream)
                        {
                            return OpenAccessDbTypeMetaType[18];
                        }
                        break;
                }
                // Reached by any unlisted TypeCode and by an Object type that none of the tests
                // above match.
                throw ExceptionFactory.CreateArgument();
            }
            // In array mode each check is an exact type match and returns the element type's
            // entry; for example, int[] gives slot 11, the Int entry, just as a single int would.
            if (type == typeof(string[]))
            {
                return DbTypeMetaType[0x10];
            }
            if (type == typeof(sbyte[]))
            {
                return DbTypeMetaType[14];
            }
            if (type == typeof(byte[]))
            {
                // In array mode byte[] is a set of single bytes and gets the Byte entry, whereas
                // in scalar mode byte[] is one binary value and gets VarBinary.
                return DbTypeMetaType[2];
            }
            if (type == typeof(short[]))
            {
                return DbTypeMetaType[10];
            }
            if (type == typeof(ushort[]))
            {
                return DbTypeMetaType[0x12];
            }
            if (type == typeof(int[]))
            {
                return DbTypeMetaType[11];
            }
            if (type == typeof(uint[]))
            {
                return DbTypeMetaType[0x13];
            }
            if (type == typeof(long[]))
            {
                return DbTypeMetaType[12];
            }
            if (type == typeof(ulong[]))
            {
                return DbTypeMetaType[20];
            }
            if (type == typeof(decimal[]))
            {
                return DbTypeMetaType[7];
            }
            if (type == typeof(bool[]))
            {
                return DbTypeMetaType[3];
            }
            if (type == typeof(byte[][]))
            {
                // A byte[][] holds one binary value per element, so it takes the VarBinary entry
                // in slot 1.
                return DbTypeMetaType[1];
            }
            if (type == typeof(DateTime[]))
            {
                return DbTypeMetaType[6];
            }
            if (type == typeof(float[]))
            {
                return DbTypeMetaType[15];
            }
            if (type == typeof(double[]))
            {
                return DbTypeMetaType[8];
            }
            // Array types not listed, such as char[] or Guid[], throw here, even though char[] is
            // accepted when arrayFlag is 0.
            throw ExceptionFactory.CreateArgument();
        }
    }
}
