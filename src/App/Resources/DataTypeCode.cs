/*
 * Enumeration of data type codes, numbered from zero in declaration order, so reordering members
 * changes their integer values.
 */
namespace App.Resources
{
	internal enum DataTypeCode
	{
		OpenAccessDecimal,
		Boolean,
		Byte,
		ByteArray,
		CharArray,
		Char,
		DateTime,
		DBNull,
		Decimal,
		Double,
		Empty,
		Int16,
		Int32,
		Int64,
		SByte,
		Single,
		String,
		TimeSpan,
		UInt16,
		UInt32,
		UInt64,
		Object
	}
}
