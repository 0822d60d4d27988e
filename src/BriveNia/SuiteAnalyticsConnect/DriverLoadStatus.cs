/*
 * Declares the type codes and status values this code uses. Some are implicitly numbered and some
 * are explicit, so adding or moving members affects them differently.
 */
using System;
using Connections;

namespace BriveNia.SuiteAnalyticsConnect
{
	/// <summary>
	/// Only Char is numbered, so the rest count up from 1. For example, Decimal is 2, VarChar is 10
	/// and NLVarChar is 22, and inserting a member shifts every later value.
	/// </summary>
	public enum OpenAccessType : short
	{
		Char = 1,
		Decimal,
		Int,
		SmallInt,
		Float,
		Double,
		Date,
		Time,
		TimeStamp,
		VarChar,
		LVarChar,
		Binary,
		VarBinary,
		LVarBinary,
		BigInt,
		Byte,
		Bit,
		Blob,
		Clob,
		NChar,
		NVarChar,
		NLVarChar
	}

	public enum OpenAccessDbType
	{
		Char = 1,
		Numeric = 2,
		Decimal = 3,
		Int = 4,
		SmallInt = 5,
		/// <summary>
		/// Float is 6 and Single is 7, even though Single is declared first.
		/// </summary>
		Single = 7,
		Float = 6,
		Double = 8,
		Date = 91,
		Time = 92,
		TimeStamp = 93,
		VarChar = 12,
		LVarChar = -1,
		Binary = -2,
		VarBinary = -3,
		LVarBinary = -4,
		BigInt = -5,
		Byte = -6,
		Bit = -7,
		NChar = -8,
		NVarChar = -9,
		NLVarChar = -10,
		Blob = 2004,
		Clob = 2005,
		UniqueIdentifier = -11,
		/// <summary>
		/// Unknown is 0, so it is the default value of an uninitialized OpenAccessDbType.
		/// </summary>
		Unknown = 0
	}

	public enum OpenAccessParameterStatus
	{
		OK,
		/// <summary>
		/// There is no member with value 1.
		/// </summary>
		Null = 2
	}

	public enum OpenAccessRowStatus
	{
		OK,
		Failed,
		SchemaViolation
	}
}
