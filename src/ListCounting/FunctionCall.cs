using System;
using ConnectionPooling;
using Connections;

namespace ListCounting
{
	/// <summary>
	/// A {fn name(args)} escape. The function-name node's type is the function id: the position of
	/// the name in the alphabetical list of ODBC scalar functions below, or 1016 for other names.
	/// </summary>
	internal class FunctionCall : FunctionNode
	{
		internal const string footprint = "$Revision$";

		private static readonly string[] s_functionNames = {
			"ABS", "ACOS", "ASCII", "ASIN", "ATAN", "ATAN2", "BIT_LENGTH", "CEILING", "CHAR", "CHAR_LENGTH",
			"CHARACTER_LENGTH", "CONCAT", "CONVERT", "COS", "COT", "CURDATE", "CURRENT_DATE", "CURRENT_TIME",
			"CURRENT_TIMESTAMP", "CURTIME", "DATABASE", "DAYNAME", "DAYOFMONTH", "DAYOFWEEK", "DAYOFYEAR",
			"DEGREES", "DIFFERENCE", "EXP", "EXTRACT", "FLOOR", "HOUR", "IFNULL", "INSERT", "LCASE", "LEFT",
			"LENGTH", "LOCATE", "LOG", "LOG10", "LTRIM", "MINUTE", "MOD", "MONTH", "MONTHNAME", "NOW",
			"OCTET_LENGTH", "PI", "POSITION", "POWER", "QUARTER", "RADIANS", "RAND", "REPEAT", "REPLACE",
			"RIGHT", "ROUND", "RTRIM", "SECOND", "SIGN", "SIN", "SOUNDEX", "SPACE", "SQRT", "SUBSTRING",
			"TAN", "TIMESTAMPADD", "TIMESTAMPDIFF", "TRUNCATE", "UCASE", "USER", "WEEK", "YEAR" };

		internal FunctionCall(SqlNode escapeRoot) : base(escapeRoot)
		{
		}

		internal static int LookupFunctionId(string name)
		{
			for (int i = 0; i < s_functionNames.Length; i++)
			{
				if (string.Compare(name, s_functionNames[i], StringComparison.OrdinalIgnoreCase) == 0)
				{
					return i;
				}
			}
			return SqlNode.NODE_UNKNOWN;
		}

		internal int GetFunctionId()
		{
			return GetChild(2).NodeType;
		}

		/// <summary>
		/// The call as written without the braces and FN, for example "ucase(name)".
		/// </summary>
		internal string GetOriginalText()
		{
			return (generator.GenerateSql(GetChild(2)) + generator.GenerateSql(GetArgumentList())).Trim();
		}
	}
}
