/*
 * Rewrites parsed SQL escape nodes into the server's SQL text. GetTranslationLevel chooses how
 * much translation each node type gets. The TranslateRequest overloads then turn procedure calls,
 * date/time literals and scalar functions into server syntax, and unknown functions fall back to
 * their original text.
 */
using System;
using ListCounting;
using NodeSearch;
using App.Encryption;
using App.Resources;
using ConnectionPooling;
using Connections;

namespace App.Security
{
	/// <summary>   Helper class to that defines/implements functionality like as function mapping, legal escape, parsing etc.
	/// </summary>
	class SqlFunctionRewriter : SqlTranslator
	{

        internal const string footprint = "$Revision$";

		internal override int GetTranslationLevel(int type)
		{
			// Outer joins and LIKE escapes get the unadorned level; all other types get full
			// translation.
			if (type == SqlNode.NODE_OUTER_JOIN_ESCAPE || type == SqlNode.NODE_ESCAPE_ESCAPE)
				return UNADORN_TRANSLATION_NEEDED;
			else
				return FULL_TRANSLATION_NEEDED;
		}

		//------------ Override Helper Class interface --------------------------

		internal override string TranslateRequest(FunctionExpression function)
		{
			// A null procedure name leaves desc null. String concatenation turns it into an empty
			// string, so only " args" reaches CallStatement.
			Object id = function.GetProcedureName();
			String desc = (id == null) ? null : id.ToString();
			// CallStatement rebuilds "name args" as CALL NAME(args); {?=call} keeps its return marker.
			String call = new CallStatement(desc + " " + function.getAllParameters(), 0, false).CallText();
			return (function.GetEscapeType() == SqlNode.NODE_CALL_FUNCTION_ESCAPE) ? "? = " + call : call;
		}

		internal override String TranslateRequest(DateTimeLiteral dt)
		{
			String outbuf;

			switch (dt.GetEscapeType())
			{
				// Parts are joined as returned, with no padding, in year-month-day order with
				// hyphens.
				case SqlNode.NODE_DATE_ESCAPE: { // SQL_DATE_LITERAL
						String Date = dt.GetYear() + "-" + dt.GetMonth() + "-" + dt.GetDay();
						outbuf = "DATE('" + Date + "')";
					}
					break;
				case SqlNode.NODE_TIME_ESCAPE: { // SQL_TIME_LITERAL
						// Time parts are separated by dots, not colons.
						String time = dt.GetHour() + "." + dt.GetMinute() + "." + dt.GetSecond();
						outbuf = "TIME('" + time + "')";
					}
					break;
				// Every escape type other than date and time is treated as a timestamp.
				default: { // SQL_TIMESTAMP_LITERAL
						String yearStr = dt.GetYear();
						String monthStr = dt.GetMonth();
						String dayStr = dt.GetDay();
						String hourStr = dt.GetHour();
						String minuteStr = dt.GetMinute();
						String secondStr = dt.GetSecond();
						String fractionStr = dt.GetFraction();
						outbuf = "TIMESTAMP('" + yearStr + "-" + monthStr + "-" + dayStr + "-" +
								hourStr + "." + minuteStr + "." + secondStr;
						// A missing fraction becomes ".000000". A non-empty fraction is appended
						// as-is, so it must carry its own leading dot.
						if (string.IsNullOrEmpty(fractionStr))
							fractionStr = ".000000";
						outbuf += fractionStr + "')";
					}
					break;
			}
			return outbuf;
		}

		internal override String TranslateRequest(FunctionCall dt)
		{
			String buf;
			// Function ids with no case here, and ids 22 and 31, pass through as their original
			// text.
			switch (dt.GetFunctionId())
			{
				case 8:
					buf = "CHR(" + dt.getAllParameters() + ")";
					break;
				case 9:
				case 10:
					buf = "LENGTH(" + dt.getAllParameters() + ")";
					break;
				case 12:
					// Parameters are 1-based here. The target type text is upper-cased with the
					// invariant culture, so "varchar" becomes "VARCHAR".
					String strDataType = dt.getParameter(2).ToString();
					buf = "CAST(" + dt.getParameter(1) + " AS " + strDataType.ToUpper(System.Globalization.CultureInfo
                        .InvariantCulture) + ")";
					break;
				case 14:
					// Cotangent is expressed as the reciprocal of TAN.
					buf = "(1/TAN(" + dt.getAllParameters() + "))";
					break;
				case 15:
				case 16:
					buf = "CURRENT DATE";
					break;
				case 17:
				case 19:
					buf = "CURRENT TIME";
					break;
				case 18:
					buf = "CURRENT TIMESTAMP";
					break;
				case 20:
					buf = "CURRENT SERVER";
					break;
				case 21:
					// DAYOFWEEK numbers 1 to 7 map to day names starting at Sunday. Any other
					// value yields NULL.
					buf = "CASE DAYOFWEEK(" + dt.getAllParameters() + ") WHEN 1 THEN 'Sunday' " +
										"WHEN 2 THEN 'Monday' " +
										"WHEN 3 THEN 'Tuesday' " +
										"WHEN 4 THEN 'Wednesday' " +
										"WHEN 5 THEN 'Thursday' " +
										"WHEN 6 THEN 'Friday' " +
										"WHEN 7 THEN 'Saturday' ELSE NULL END";
					break;
				case 22:
					buf = dt.GetOriginalText();
					break;
				case 31:
					buf = dt.GetOriginalText();
					break;
				case 35:
					buf = "LENGTH(RTRIM(" + dt.getAllParameters() + "))";
					break;
				case 37: // natural log
					buf = "LN(" + dt.getAllParameters() + ")";
					break;
				case 43:
					buf = "CASE MONTH(" + dt.getAllParameters() + ") WHEN 1 THEN 'January' " +
										"WHEN 2 THEN 'February' " +
										"WHEN 3 THEN 'March' " +
										"WHEN 4 THEN 'April' " +
										"WHEN 5 THEN 'May' " +
										"WHEN 6 THEN 'June' " +
										"WHEN 7 THEN 'July' " +
										"WHEN 8 THEN 'August' " +
										"WHEN 9 THEN 'September' " +
										"WHEN 10 THEN 'October' " +
										"WHEN 11 THEN 'November' " +
										"WHEN 12 THEN 'December' ELSE NULL END";
					break;
				case 44:
					buf = "CURRENT TIMESTAMP";
					break;
				case 46:
					// The constant is built as RADIANS(180), which evaluates to pi.
					buf = "RADIANS(180)";
					break;
				case 47:
					// If there are more than  parameters, this is a native PSI
					// escape clause which is
					//{ fn position(<pattern1> IN <pattern2>, <start>)} which should
					// be passed to the server as
					// posstr(<pattern2>,<pattern1>).  That is why we change the
					// order and syntax here.
					if (dt.GetParameterCount() == 3 && (!StringComparer.InvariantCultureIgnoreCase.Equals(dt.getParameter(2).ToString(), "IN")))
						buf = "POSSTR(" + dt.getParameter(3) + "," + dt.getParameter(1) + ")";
					else
						buf = dt.GetOriginalText();
					break;
				case 63:
					buf = "SUBSTR(" + dt.getAllParameters() + ")";
					break;
				case 69:
					buf = "USER";
					break;
				default:
					buf = dt.GetOriginalText();
					break;
			}
			return buf;
		}
	}
}
