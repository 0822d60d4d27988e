/*
 * Converts between SQL type names, OpenAccessDbType and OpenAccessType, and looks up localized
 * strings. The static constructor fills a name table and a table indexed by OpenAccessType values
 * before any method runs; ParseDbType reads the first, ToDbType the second, and ToAccessType is a
 * plain switch. The mappings are not exact inverses: no name maps to Numeric or Float, and
 * ToAccessType folds Numeric into Decimal and Float into Double.
 */
namespace App.Resources
{
	using System.Collections;
	using System.Runtime.CompilerServices;
	using BriveNia.Common;
	using BriveNia.SuiteAnalyticsConnect;

	internal class TypeMapping
	{
		internal const string footprint = "$Revision$";
		
		internal static Int32Union Union;
		
		internal const int MaxIdentifierLength = 512;
		
		/// <summary>
		/// Keys are upper-case and the lookups are case-sensitive, which is why ParseDbType
		/// upper-cases its input. Add throws on a duplicate key, so each name can appear only once.
		/// </summary>
		private static Hashtable SQL2OpenAccessDbType;
		
		/// <summary>
		/// Indexed by the integer value of an OpenAccessType. Slots not assigned below, such as 0,
		/// hold the enum's zero value.
		/// </summary>
		private static OpenAccessDbType[] OpenAccessTypeToOpenAccessDbType;
		
		static TypeMapping()
		{
			SQL2OpenAccessDbType = new Hashtable();
			// 23 slots cover the highest index assigned below, 22.
			OpenAccessTypeToOpenAccessDbType = new OpenAccessDbType[23];
			SQL2OpenAccessDbType.Add("BIGINT", OpenAccessDbType.BigInt);
			SQL2OpenAccessDbType.Add("BINARY", OpenAccessDbType.Binary);
			SQL2OpenAccessDbType.Add("BIT", OpenAccessDbType.Bit);
			SQL2OpenAccessDbType.Add("BLOB", OpenAccessDbType.Blob);
			SQL2OpenAccessDbType.Add("BYTE", OpenAccessDbType.Byte);
			SQL2OpenAccessDbType.Add("CHAR", OpenAccessDbType.Char);
			SQL2OpenAccessDbType.Add("CLOB", OpenAccessDbType.Clob);
			SQL2OpenAccessDbType.Add("DATE", OpenAccessDbType.Date);
			SQL2OpenAccessDbType.Add("DECIMAL", OpenAccessDbType.Decimal);
			// NUMERIC is an alias: it maps to Decimal, and no name yields
			// OpenAccessDbType.Numeric.
			SQL2OpenAccessDbType.Add("NUMERIC", OpenAccessDbType.Decimal);
			SQL2OpenAccessDbType.Add("DOUBLE", OpenAccessDbType.Double);
			SQL2OpenAccessDbType.Add("INT", OpenAccessDbType.Int);
			SQL2OpenAccessDbType.Add("INTEGER", OpenAccessDbType.Int);
			SQL2OpenAccessDbType.Add("LVARBINARY", OpenAccessDbType.LVarBinary);
			SQL2OpenAccessDbType.Add("LVARCHAR", OpenAccessDbType.LVarChar);
			SQL2OpenAccessDbType.Add("NCHAR", OpenAccessDbType.NChar);
			SQL2OpenAccessDbType.Add("NVARCHAR", OpenAccessDbType.NVarChar);
			SQL2OpenAccessDbType.Add("NLVARCHAR", OpenAccessDbType.NLVarChar);
			// NTEXT is an alias for NLVarChar.
			SQL2OpenAccessDbType.Add("NTEXT", OpenAccessDbType.NLVarChar);
			SQL2OpenAccessDbType.Add("SMALLINT", OpenAccessDbType.SmallInt);
			SQL2OpenAccessDbType.Add("TIME", OpenAccessDbType.Time);
			SQL2OpenAccessDbType.Add("TIMESTAMP", OpenAccessDbType.TimeStamp);
			SQL2OpenAccessDbType.Add("VARBINARY", OpenAccessDbType.VarBinary);
			SQL2OpenAccessDbType.Add("VARCHAR", OpenAccessDbType.VarChar);
			// The switch below maps this Single member to OpenAccessType.Float.
			SQL2OpenAccessDbType.Add("SINGLE", OpenAccessDbType.Single);
			OpenAccessTypeToOpenAccessDbType[15] = OpenAccessDbType.BigInt;
			OpenAccessTypeToOpenAccessDbType[12] = OpenAccessDbType.Binary;
			OpenAccessTypeToOpenAccessDbType[17] = OpenAccessDbType.Bit;
			OpenAccessTypeToOpenAccessDbType[18] = OpenAccessDbType.Blob;
			OpenAccessTypeToOpenAccessDbType[16] = OpenAccessDbType.Byte;
			OpenAccessTypeToOpenAccessDbType[1] = OpenAccessDbType.Char;
			OpenAccessTypeToOpenAccessDbType[19] = OpenAccessDbType.Clob;
			OpenAccessTypeToOpenAccessDbType[7] = OpenAccessDbType.Date;
			OpenAccessTypeToOpenAccessDbType[2] = OpenAccessDbType.Decimal;
			OpenAccessTypeToOpenAccessDbType[6] = OpenAccessDbType.Double;
			OpenAccessTypeToOpenAccessDbType[3] = OpenAccessDbType.Int;
			OpenAccessTypeToOpenAccessDbType[14] = OpenAccessDbType.LVarBinary;
			OpenAccessTypeToOpenAccessDbType[11] = OpenAccessDbType.LVarChar;
			OpenAccessTypeToOpenAccessDbType[20] = OpenAccessDbType.NChar;
			OpenAccessTypeToOpenAccessDbType[21] = OpenAccessDbType.NVarChar;
			OpenAccessTypeToOpenAccessDbType[22] = OpenAccessDbType.NLVarChar;
			OpenAccessTypeToOpenAccessDbType[5] = OpenAccessDbType.Single;
			OpenAccessTypeToOpenAccessDbType[4] = OpenAccessDbType.SmallInt;
			OpenAccessTypeToOpenAccessDbType[8] = OpenAccessDbType.Time;
			OpenAccessTypeToOpenAccessDbType[9] = OpenAccessDbType.TimeStamp;
			OpenAccessTypeToOpenAccessDbType[13] = OpenAccessDbType.VarBinary;
			OpenAccessTypeToOpenAccessDbType[10] = OpenAccessDbType.VarChar;
		}
		
		private TypeMapping()
		{
		}
		
		/// <summary>
		/// Input is trimmed and upper-cased, so " varchar " matches VARCHAR. Null input throws.
		/// A name not in the table gives Unknown.
		/// </summary>
		internal static OpenAccessDbType ParseDbType(string typeName)
		{
			object dbType = SQL2OpenAccessDbType[typeName.Trim().ToUpper()];
			// A missing key makes the indexer return null, which becomes Unknown rather than an
			// exception.
			return dbType == null ? OpenAccessDbType.Unknown : (OpenAccessDbType) dbType;
		}
		
		internal static OpenAccessType ToAccessType(OpenAccessDbType dbType)
		{
			switch (dbType)
			{
				// Unknown falls out of the switch to the exception below, like any unlisted
				// member.
				case OpenAccessDbType.Unknown: break;
				case OpenAccessDbType.BigInt:
				{
					return OpenAccessType.BigInt;
				}
				
				case OpenAccessDbType.Binary:
				{
					return OpenAccessType.Binary;
				}
				
				case OpenAccessDbType.Bit:
				{
					return OpenAccessType.Bit;
				}
				
				case OpenAccessDbType.Blob:
				{
					return OpenAccessType.Blob;
				}
				
				case OpenAccessDbType.Byte:
				{
					return OpenAccessType.Byte;
				}
				
				case OpenAccessDbType.Char:
				{
					return OpenAccessType.Char;
				}
				
				case OpenAccessDbType.Clob:
				{
					return OpenAccessType.Clob;
				}
				
				case OpenAccessDbType.Date:
				{
					return OpenAccessType.Date;
				}
				
				case OpenAccessDbType.Decimal:
				// Numeric shares the Decimal result.
				case OpenAccessDbType.Numeric:
				{
					return OpenAccessType.Decimal;
				}
				
				case OpenAccessDbType.Double:
				// Float becomes OpenAccessType.Double, while Single becomes OpenAccessType.Float.
				case OpenAccessDbType.Float:
				{
					return OpenAccessType.Double;
				}
				
				case OpenAccessDbType.Int:
				{
					return OpenAccessType.Int;
				}
				
				case OpenAccessDbType.LVarBinary:
				{
					return OpenAccessType.LVarBinary;
				}
				
				case OpenAccessDbType.LVarChar:
				{
					return OpenAccessType.LVarChar;
				}
				
				case OpenAccessDbType.NChar:
				{
					return OpenAccessType.NChar;
				}
				
				case OpenAccessDbType.NLVarChar:
				{
					return OpenAccessType.NLVarChar;
				}
				
				case OpenAccessDbType.NVarChar:
				{
					return OpenAccessType.NVarChar;
				}
				
				case OpenAccessDbType.Single:
				{
					return OpenAccessType.Float;
				}
				
				case OpenAccessDbType.SmallInt:
				{
					return OpenAccessType.SmallInt;
				}
				
				case OpenAccessDbType.Time:
				{
					return OpenAccessType.Time;
				}
				
				case OpenAccessDbType.TimeStamp:
				{
					return OpenAccessType.TimeStamp;
				}
				
				case OpenAccessDbType.VarBinary:
				{
					return OpenAccessType.VarBinary;
				}
				
				case OpenAccessDbType.VarChar:
				{
					return OpenAccessType.VarChar;
				}
				
				default: break;
			}
			
			throw new System.ArgumentOutOfRangeException("OpenAccessDbType", global::App.Security.ExceptionFactory.GetCodeMessage(9537, null));
		}
		
		internal static OpenAccessDbType ToDbType(OpenAccessType accessType)
		{
			// There is no bounds check here: a value outside 0 to 22 throws
			// IndexOutOfRangeException, and an unassigned slot returns the enum's zero value
			// instead of failing.
			return OpenAccessTypeToOpenAccessDbType[(int) accessType];
		}
		
		internal static string LocalizeString(string key)
		{
			// Looks in the app resources first, then in the common strings, and finally returns
			// the key itself, so for a non-null key the result is never null.
			string text = ResourceStrings.Resources.GetString(key);
			if (text == null)
			{
				text = CommonStrings.ResourceManager.GetString(key);
				if (text == null)
				{
					text = key;
				}
			}
			return text;
		}
	}
}
