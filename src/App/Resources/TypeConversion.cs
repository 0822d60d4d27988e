/*
 * Maps data types among CLR types, System.Data.DbType, integer ODBC type codes, the server's
 * ICredential service-type codes and the OpenAccessDbType enum, and reads or coerces single values
 * to match. All members are static and the enum sits in the middle: a DbType or CLR type enters
 * through FromDbType or FromClrType, can be checked by ValidateDbType and leaves through
 * ToServiceType, while a service type comes back through FromServiceType into the same enum that
 * ReadValue and ToClrType take. The only shared state is the server major version, and
 * SetServerMajorVersion has to run before ToServiceType for the N-prefixed string types to map to
 * the wide service types. ToDbType and the default branch of ToServiceType convert between the two
 * enums by raw number, not by name.
 */
using App.Core;
using ConnectionPooling;
using System;
using System.Data;
using System.Runtime.CompilerServices;

namespace App.Resources
{
    internal abstract class TypeConversion
    {
        /// <summary>
        /// Server major version parsed by SetServerMajorVersion. It stays -1 until that call, and
        /// -1 is below 7, so until then ToServiceType sends the narrow CHAR, VARCHAR and
        /// LONGVARCHAR codes for NChar, NVarChar and NLVarChar. Because the field is static it
        /// holds one value for the whole process, and each call overwrites the last.
        /// </summary>
        private static int serverMajorversion = -1;

        /// <summary>
        /// Keeps only the digits before the first dot: "8.1.0" gives Substring(0, 1) = "8" and
        /// stores 8. With no dot, IndexOf returns -1 and Substring throws
        /// ArgumentOutOfRangeException. A leading dot leaves an empty string, so int.Parse throws
        /// FormatException. On either throw the stored version keeps its previous value.
        /// </summary>
        [SpecialName]
        internal static void SetServerMajorVersion(string version)
        {
            serverMajorversion = int.Parse(version.Substring(0, version.IndexOf('.')));
        }

        /// <summary>
        /// Reads one value of the given type from source, which must be a DataValue or the cast
        /// throws InvalidCastException. The read method has to match what the server wrote for that
        /// type, or every later value from the same reader is misread.
        /// </summary>
        internal static object ReadValue(BriveNia.SuiteAnalyticsConnect.OpenAccessDbType dbType, object source)
        {
            DataValue reader = (DataValue)source;
            // The cases are grouped the same way as in ToClrType: Float shares the Double getter,
            // Numeric shares the Decimal one, and every character type, Clob and the N types
            // included, is read through GetString.
            switch (dbType)
            {
                // All four binary kinds, Blob included, go through the same GetBytes call.
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Blob:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.LVarBinary:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.VarBinary:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Binary:
                    return reader.GetBytes();
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Byte:
                    return reader.GetByte();
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Bit:
                    return reader.GetBoolean();
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Char:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.VarChar:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.NChar:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.NVarChar:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Clob:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.LVarChar:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.NLVarChar:
                    return reader.GetString();
                // Time stays the TimeSpan the wire gives, as ToClrType reports for Time.
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Time:
                    return reader.GetObject();
                // Date and TimeStamp share one getter, which matches ToClrType giving DateTime for
                // both.
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Date:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.TimeStamp:
                    return reader.GetDateTime();
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Numeric:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Decimal:
                    return reader.GetDecimal();
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Float:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Double:
                    return reader.GetDouble();
                // Single, not Float, is the one read with GetFloat.
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Single:
                    return reader.GetFloat();
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.SmallInt:
                    return reader.GetInt16();
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.BigInt:
                    return reader.GetInt64();
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Int:
                    return reader.GetInt32();
                // Any type not listed, such as UniqueIdentifier or Unknown, returns DBNull.Value
                // without calling any method on the reader.
                default:
                    return DBNull.Value;
            }
        }

        /// <summary>
        /// Only static members are reached from outside. With the class abstract and this
        /// constructor protected, it can be instantiated only through a subclass.
        /// </summary>
        protected TypeConversion()
        {
        }

        /// <summary>
        /// Coerces a parameter value to the CLR type that ProviderBase.ToClrType gives for
        /// dataType, with a few exceptions chosen by service type. A value already of exactly that
        /// type is returned unchanged. value must not be null, because GetType on null throws
        /// NullReferenceException.
        /// </summary>
        internal static object ConvertValue(SspDataType dataType, ICredential serviceType, object value)
        {
            // The target type comes from dataType alone. serviceType only selects the special
            // cases below, and the two arguments are not checked against each other.
            Type type = ProviderBase.ToClrType(dataType);
            if (value.GetType() != type)
            {
                // A Bit value given as a string becomes an int, not a bool: "True" returns 1 and
                // "false" returns 0. Any other text makes bool.Parse throw FormatException.
                if (serviceType == ICredential.kRSRVC_TYPE_BIT && value is string)
                {
                    return bool.Parse((string)value) ? 1 : 0;
                }
                // For the four narrow character service types, a char array becomes a string of
                // the same characters. Wide types such as WVARCHAR are not in this test and go on
                // to Convert.ChangeType.
                if ((serviceType == ICredential.kRSRVC_TYPE_CHAR || serviceType == ICredential.kRSRVC_TYPE_VARCHAR
                     || serviceType == ICredential.kRSRVC_TYPE_LONGVARCHAR || serviceType == ICredential.kRSRVC_TYPE_CLOB) && value is char[])
                {
                    return new string((char[])value);
                }
                // Decimal and Numeric values of any type are passed through exactly as given, with
                // no conversion to the type from ToClrType. For example, an int 5 for a DECIMAL
                // parameter stays an int.
                if (serviceType == ICredential.kRSRVC_TYPE_DECIMAL  || serviceType == ICredential.kRSRVC_TYPE_NUMERIC)
                {
                    return value;
                }
                // Every other mismatch relies on IConvertible. A long 42 for an int target gives
                // int 42. A value outside the target's range throws OverflowException, and a value
                // that can't be converted throws InvalidCastException or FormatException.
                return Convert.ChangeType(value, type);
            }
            return value;
        }

        /// <summary>
        /// Matches exact types only, in order, and falls back to VarChar. A nullable such as int?,
        /// or an unlisted type like char, Guid or uint, therefore ends up VarChar instead of
        /// throwing. DateTime gives TimeStamp, never Date.
        /// </summary>
        internal static BriveNia.SuiteAnalyticsConnect.OpenAccessDbType FromClrType(Type type)
        {
            if (type.Equals(typeof(string)))
            {
                return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.VarChar;
            }
            if (type.Equals(typeof(int)))
            {
                return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Int;
            }
            if (type.Equals(typeof(decimal)))
            {
                return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Decimal;
            }
            if (type.Equals(typeof(bool)))
            {
                return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Bit;
            }
            if (type.Equals(typeof(byte)))
            {
                return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Byte;
            }
            if (type.Equals(typeof(DateTime)))
            {
                return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.TimeStamp;
            }
            if (type.Equals(typeof(double)))
            {
                return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Double;
            }
            if (type.Equals(typeof(float)))
            {
                return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Single;
            }
            if (type.Equals(typeof(short)))
            {
                return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.SmallInt;
            }
            if (type.Equals(typeof(long)))
            {
                return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.BigInt;
            }
            // TimeSpan gives Time, and ToClrType gives TimeSpan for Time, so the pair maps back
            // and forth.
            if (type.Equals(typeof(TimeSpan)))
            {
                return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Time;
            }
            // Only an exact byte[] matches here. Any other collection of bytes falls through to
            // VarChar.
            if (type.Equals(typeof(byte[])))
            {
                return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.VarBinary;
            }
            return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.VarChar;
        }

        /// <summary>
        /// Maps a System.Data.DbType to the enum. Unsigned types go to a wider type: UInt16 goes to
        /// Int, and UInt32 and UInt64 go to Decimal. SByte shares Byte's target, and Currency is
        /// carried as Decimal.
        /// </summary>
        internal static BriveNia.SuiteAnalyticsConnect.OpenAccessDbType FromDbType(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.AnsiString:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.VarChar;
                case DbType.String:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.NVarChar;
                case DbType.AnsiStringFixedLength:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Char;
                case DbType.StringFixedLength:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.NChar;
                case DbType.Binary:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.VarBinary;
                case DbType.Boolean:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Bit;
                case DbType.Byte:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Byte;
                case DbType.Date:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Date;
                case DbType.DateTime:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.TimeStamp;
                case DbType.Currency:
                case DbType.Decimal:
                case DbType.UInt32:
                case DbType.UInt64:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Decimal;
                case DbType.Double:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Double;
                case DbType.Int16:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.SmallInt;
                case DbType.Int32:
                case DbType.UInt16:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Int;
                case DbType.Int64:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.BigInt;
                case DbType.SByte:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Byte;
                case DbType.Single:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Single;
                case DbType.Time:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Time;
                // Guid, Object and VarNumeric are recognised but raise the provider's
                // UNSUPP_DBTYPE error. A DbType not listed at all, such as Xml, DateTime2 or
                // DateTimeOffset, ends in ArgumentOutOfRangeException instead.
                case DbType.Guid:
                case DbType.Object:
                case DbType.VarNumeric:
                    throw BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromCode(ErrorCode.UNSUPP_DBTYPE);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Maps an integer ODBC type code to the enum through a fixed table. Several codes share a
        /// target: 2 and 3 give Decimal, 6 and 8 give Double, 9, 11 and 93 give TimeStamp, and 10
        /// and 92 give Time. Any code not in the table, for example 0 or 99, falls back to VarChar
        /// and does not fail.
        /// </summary>
        internal static BriveNia.SuiteAnalyticsConnect.OpenAccessDbType FromOdbcType(int odbcType)
        {
            switch (odbcType)
            {
                case 1:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Char;
                case 2:
                case 3:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Decimal;
                case 4:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Int;
                case 5:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.SmallInt;
                case 6:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Double;
                case 7:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Single;
                case 8:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Double;
                case 9:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.TimeStamp;
                case 12:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.VarChar;
                case 91:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Date;
                case 92:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Time;
                case 93:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.TimeStamp;
                case 10:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Time;
                case 11:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.TimeStamp;
                case -1:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.LVarChar;
                case -2:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Binary;
                case -3:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.VarBinary;
                case -4:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.LVarBinary;
                case -5:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.BigInt;
                case -6:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Byte;
                case -7:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Bit;
                default:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.VarChar;
            }
        }

        /// <summary>
        /// Reports the CLR type that values of dbType are read as. Float maps to double, not float,
        /// and only Single maps to float. UniqueIdentifier and Unknown give object, and any value
        /// outside the listed cases throws ArgumentOutOfRangeException.
        /// </summary>
        internal static Type ToClrType(BriveNia.SuiteAnalyticsConnect.OpenAccessDbType dbType)
        {
            switch (dbType)
            {
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Char:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.VarChar:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.NChar:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.NVarChar:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.LVarChar:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.NLVarChar:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Clob:
                    return typeof(string);
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Byte:
                    return typeof(byte);
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Bit:
                    return typeof(bool);
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Decimal:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Numeric:
                    return typeof(decimal);
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Double:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Float:
                    return typeof(double);
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Single:
                    return typeof(float);
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.SmallInt:
                    return typeof(short);
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.BigInt:
                    return typeof(long);
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Int:
                    return typeof(int);
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Binary:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.VarBinary:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.LVarBinary:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Blob:
                    return typeof(byte[]);
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Date:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.TimeStamp:
                    return typeof(DateTime);
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Time:
                    return typeof(TimeSpan);
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.UniqueIdentifier:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Unknown:
                    return typeof(object);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Each case is an ICredential constant cast to the enum, so dbType matches by its
        /// underlying number alone. It hits a case only when its value equals that service-type
        /// code, and any other number raises INTERNALERR_10. CHAR and WCHAR both give
        /// StringFixedLength, while VARCHAR, the long varchars and CLOB all give String.
        /// </summary>
        internal static DbType ToDbType(BriveNia.SuiteAnalyticsConnect.OpenAccessDbType dbType)
        {
            switch (dbType)
            {
                case (BriveNia.SuiteAnalyticsConnect.OpenAccessDbType)ICredential.kRSRVC_TYPE_CHAR:
                case (BriveNia.SuiteAnalyticsConnect.OpenAccessDbType)ICredential.kRSRVC_TYPE_WCHAR:
                    return DbType.StringFixedLength;
                case (BriveNia.SuiteAnalyticsConnect.OpenAccessDbType)ICredential.kRSRVC_TYPE_NUMERIC:
                case (BriveNia.SuiteAnalyticsConnect.OpenAccessDbType)ICredential.kRSRVC_TYPE_DECIMAL:
                    return DbType.Decimal;
                case (BriveNia.SuiteAnalyticsConnect.OpenAccessDbType)ICredential.kRSRVC_TYPE_INTEGER:
                    return DbType.Int32;
                case (BriveNia.SuiteAnalyticsConnect.OpenAccessDbType)ICredential.kRSRVC_TYPE_SMALLINT:
                    return DbType.Int16;
                // FLOAT and REAL both give DbType.Single, and only DOUBLE gives Double.
                case (BriveNia.SuiteAnalyticsConnect.OpenAccessDbType)ICredential.kRSRVC_TYPE_FLOAT:
                case (BriveNia.SuiteAnalyticsConnect.OpenAccessDbType)ICredential.kRSRVC_TYPE_REAL:
                    return DbType.Single;
                case (BriveNia.SuiteAnalyticsConnect.OpenAccessDbType)ICredential.kRSRVC_TYPE_DOUBLE:
                    return DbType.Double;
                case (BriveNia.SuiteAnalyticsConnect.OpenAccessDbType)ICredential.kRSRVC_TYPE_VARCHAR:
                case (BriveNia.SuiteAnalyticsConnect.OpenAccessDbType)ICredential.kRSRVC_TYPE_WVARCHAR:
                case (BriveNia.SuiteAnalyticsConnect.OpenAccessDbType)ICredential.kRSRVC_TYPE_LONGVARCHAR:
                case (BriveNia.SuiteAnalyticsConnect.OpenAccessDbType)ICredential.kRSRVC_TYPE_WLONGVARCHAR:
                case (BriveNia.SuiteAnalyticsConnect.OpenAccessDbType)ICredential.kRSRVC_TYPE_CLOB:
                    return DbType.String;
                case (BriveNia.SuiteAnalyticsConnect.OpenAccessDbType)ICredential.kRSRVC_TYPE_DATE:
                    return DbType.Date;
                case (BriveNia.SuiteAnalyticsConnect.OpenAccessDbType)ICredential.kRSRVC_TYPE_TIME:
                    return DbType.Time;
                case (BriveNia.SuiteAnalyticsConnect.OpenAccessDbType)ICredential.kRSRVC_TYPE_TIMESTAMP:
                    return DbType.DateTime;
                case (BriveNia.SuiteAnalyticsConnect.OpenAccessDbType)ICredential.kRSRVC_TYPE_BINARY:
                case (BriveNia.SuiteAnalyticsConnect.OpenAccessDbType)ICredential.kRSRVC_TYPE_VARBINARY:
                case (BriveNia.SuiteAnalyticsConnect.OpenAccessDbType)ICredential.kRSRVC_TYPE_LONGVARBINARY:
                case (BriveNia.SuiteAnalyticsConnect.OpenAccessDbType)ICredential.kRSRVC_TYPE_BLOB:
                    return DbType.Binary;
                case (BriveNia.SuiteAnalyticsConnect.OpenAccessDbType)ICredential.kRSRVC_TYPE_BIGINT:
                    return DbType.Int64;
                case (BriveNia.SuiteAnalyticsConnect.OpenAccessDbType)ICredential.kRSRVC_TYPE_TINYINT:
                    return DbType.Byte;
                case (BriveNia.SuiteAnalyticsConnect.OpenAccessDbType)ICredential.kRSRVC_TYPE_BIT:
                    return DbType.Boolean;
                // NONE and UNIQUEIDENTIFIER have no more specific DbType and report Object.
                case (BriveNia.SuiteAnalyticsConnect.OpenAccessDbType)ICredential.kRSRVC_TYPE_NONE:
                case (BriveNia.SuiteAnalyticsConnect.OpenAccessDbType)ICredential.kRSRVC_TYPE_UNIQUEIDENTIFIER:
                    return DbType.Object;
                default:
                    throw BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromCode(ErrorCode.INTERNALERR_10);
            }
        }

        /// <summary>
        /// Turns the enum into the service type sent to the server. Only the three N string types
        /// depend on serverMajorversion. From version 7 up they become the wide codes. Below 7,
        /// including the -1 left when SetServerMajorVersion was never called, they become the
        /// narrow ones. So NVarChar gives VARCHAR with version 6 and WVARCHAR with version 7.
        /// </summary>
        internal static ICredential ToServiceType(BriveNia.SuiteAnalyticsConnect.OpenAccessDbType dbType)
        {
            switch (dbType)
            {
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.NChar:
                    if (serverMajorversion >= 7)
                    {
                        return ICredential.kRSRVC_TYPE_WCHAR;
                    }
                    return ICredential.kRSRVC_TYPE_CHAR;
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.NVarChar:
                    if (serverMajorversion >= 7)
                    {
                        return ICredential.kRSRVC_TYPE_WVARCHAR;
                    }
                    return ICredential.kRSRVC_TYPE_VARCHAR;
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.NLVarChar:
                    if (serverMajorversion >= 7)
                    {
                        return ICredential.kRSRVC_TYPE_WLONGVARCHAR;
                    }
                    return ICredential.kRSRVC_TYPE_LONGVARCHAR;
                // Every other value is cast across by its number. It reaches a meaningful service
                // type only where both enums give that number the same meaning.
                default:
                    return (ICredential)dbType;
            }
        }

        /// <summary>
        /// Returns dbType unchanged when it is one of the listed types and otherwise throws
        /// INVALID_SQLNKDBTYPE. UniqueIdentifier and Unknown are accepted by ToClrType, but they
        /// are not listed here and are rejected.
        /// </summary>
        internal static BriveNia.SuiteAnalyticsConnect.OpenAccessDbType ValidateDbType(BriveNia.SuiteAnalyticsConnect.OpenAccessDbType dbType)
        {
            switch (dbType)
            {
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Numeric:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Decimal:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Int:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.SmallInt:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Float:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Single:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Double:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Bit:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Byte:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.BigInt:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Char:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.VarChar:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.NChar:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.NVarChar:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.NLVarChar:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Date:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Time:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.TimeStamp:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.LVarChar:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Binary:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.VarBinary:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.LVarBinary:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Blob:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Clob:
                    return dbType;
                default:
                    throw BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromCode(ErrorCode.INVALID_SQLNKDBTYPE);
            }
        }

        /// <summary>
        /// Maps a service type reported by the server back to the enum. NUMERIC and DECIMAL both
        /// give Decimal, and FLOAT joins DOUBLE as Double, while REAL alone gives Single. GRAPHIC,
        /// VARGRAPHIC and LONGVARGRAPHIC fold into NChar, NVarChar and NLVarChar, the same targets
        /// as the W codes.
        /// </summary>
        internal static BriveNia.SuiteAnalyticsConnect.OpenAccessDbType FromServiceType(ICredential serviceType)
        {
            switch (serviceType)
            {
                case ICredential.kRSRVC_TYPE_CHAR:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Char;
                case ICredential.kRSRVC_TYPE_NUMERIC:
                case ICredential.kRSRVC_TYPE_DECIMAL:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Decimal;
                case ICredential.kRSRVC_TYPE_INTEGER:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Int;
                case ICredential.kRSRVC_TYPE_SMALLINT:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.SmallInt;
                case ICredential.kRSRVC_TYPE_REAL:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Single;
                case ICredential.kRSRVC_TYPE_FLOAT:
                case ICredential.kRSRVC_TYPE_DOUBLE:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Double;
                case ICredential.kRSRVC_TYPE_VARCHAR:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.VarChar;
                case ICredential.kRSRVC_TYPE_LONGVARCHAR:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.LVarChar;
                case ICredential.kRSRVC_TYPE_BINARY:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Binary;
                case ICredential.kRSRVC_TYPE_VARBINARY:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.VarBinary;
                case ICredential.kRSRVC_TYPE_LONGVARBINARY:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.LVarBinary;
                case ICredential.kRSRVC_TYPE_BIGINT:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.BigInt;
                case ICredential.kRSRVC_TYPE_TINYINT:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Byte;
                case ICredential.kRSRVC_TYPE_BIT:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Bit;
                case ICredential.kRSRVC_TYPE_WCHAR:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.NChar;
                case ICredential.kRSRVC_TYPE_WVARCHAR:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.NVarChar;
                case ICredential.kRSRVC_TYPE_WLONGVARCHAR:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.NLVarChar;
                case ICredential.kRSRVC_TYPE_DATE:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Date;
                case ICredential.kRSRVC_TYPE_TIME:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Time;
                case ICredential.kRSRVC_TYPE_TIMESTAMP:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.TimeStamp;
                case ICredential.kRSRVC_TYPE_BLOB:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Blob;
                case ICredential.kRSRVC_TYPE_CLOB:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Clob;
                case ICredential.kRSRVC_TYPE_GRAPHIC:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.NChar;
                case ICredential.kRSRVC_TYPE_VARGRAPHIC:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.NVarChar;
                case ICredential.kRSRVC_TYPE_LONGVARGRAPHIC:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.NLVarChar;
                case ICredential.kRSRVC_TYPE_UNIQUEIDENTIFIER:
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.UniqueIdentifier;
                // An unrecognised code never throws. It is logged only when TraceLog.EnableTrace
                // is above zero, with the raw number shown through a cast to short, and then maps
                // to Unknown. For Unknown, ToClrType gives object and ReadValue returns
                // DBNull.Value.
                default:
                    if (TraceLog.EnableTrace > 0)
                    {
                        TraceLog.WriteRaw(string.Format("WARNING: Found an Unknown Service Data Type value : {0}. Mapping to ProviderDbType.Unknown.", (short)serviceType));
                    }
                    return BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Unknown;
            }
        }
    }
}
