/*
 * Splits SQL text into typed tokens, one NextToken call at a time. Each call reads one token at
 * scanPosition and leaves scanPosition just past it. Init must run first to set the text, the
 * quote characters and the dialect. When the text is exhausted, the scanner keeps answering type 6
 * without moving. The branches are tried in a fixed order, so a character that could start two
 * token kinds gets the earlier one.
 */
using System;

namespace Connections
{
	/// <summary>
	/// SQL scanner for JdbcSqlParser. NextToken reads one token at scanPosition and moves past it;
	/// the parser rewinds by setting scanPosition back. Token types: 1 ',', 2 comment, 3 comparison
	/// operator, 4 quoted identifier, 5 '.', 6 end of input, 7 '=', 8 '?', 9 word or other symbol,
	/// 10 '{', 11 '(', 12 '}', 13 ')', 14 string literal, 15 ';', 16 number, 17 whitespace,
	/// 18 '@name', 19 ':name'.
	/// </summary>
	internal class CharHelper
	{
		internal const string footprint = "$Revision$";

		/// <summary>
		/// Written by the parser to rewind. Any value at or past the text's length makes the next
		/// token type 6.
		/// </summary>
		internal int scanPosition;

		private string m_text = "";

		private char m_stringQuote;

		private char m_identifierQuote;

		private DatabaseVendor m_dialect;

		internal void Init(string sql, char stringQuote, char identifierQuote, DatabaseVendor dialect)
		{
			// A null text is scanned as empty, so the first token is already type 6.
			m_text = (sql == null) ? "" : sql;
			m_stringQuote = stringQuote;
			m_identifierQuote = identifierQuote;
			m_dialect = dialect;
			scanPosition = 0;
		}

		internal string GetText()
		{
			return m_text;
		}

		internal TypedValue NextToken()
		{
			int start = scanPosition;
			int length = m_text.Length;
			if (start >= length)
			{
				// The value is null and scanPosition stays put, so repeated calls keep returning
				// this token.
				return new TypedValue(6, null);
			}
			char c = m_text[start];
			// '\0' stands in for "no next character", so a lookahead past the end never matches a
			// real pair such as "--" or "<=".
			char next = (start + 1 < length) ? m_text[start + 1] : '\0';
			int end = start + 1;
			// An unmatched character falls through to type 9 as a single-character token.
			int type = 9;
			if (char.IsWhiteSpace(c))
			{
				while (end < length && char.IsWhiteSpace(m_text[end]))
				{
					end++;
				}
				type = 17;
			}
			else if (c == '-' && next == '-')
			{
				// A line comment stops before the line break, so the break is scanned next as
				// whitespace.
				while (end < length && m_text[end] != '\n' && m_text[end] != '\r')
				{
					end++;
				}
				type = 2;
			}
			else if (c == '/' && next == '*')
			{
				int close = m_text.IndexOf("*/", start + 2, StringComparison.Ordinal);
				// An unclosed block comment takes the rest of the text.
				end = (close < 0) ? length : close + 2;
				type = 2;
			}
			else if (c == m_stringQuote)
			{
				// This is tested before the identifier quote, so if both quotes are the same
				// character, it scans as a string literal.
				end = EndOfQuoted(start, c);
				type = 14;
			}
			else if (c == m_identifierQuote || (c == '[' && (m_dialect == DatabaseVendor.SQLServer || m_dialect == DatabaseVendor.Sybase)))
			{
				end = EndOfQuoted(start, (c == '[') ? ']' : c);
				type = 4;
			}
			else if (char.IsDigit(c) || (c == '.' && char.IsDigit(next)))
			{
				// The ".5" form is allowed by the test above: a dot followed by a digit starts a
				// number.
				end = EndOfNumber(start);
				type = 16;
			}
			else if (IsWordChar(c))
			{
				while (end < length && IsWordChar(m_text[end]))
				{
					end++;
				}
			}
			else if ((c == '@' && (IsWordChar(next) || next == '@')) || (c == ':' && IsWordChar(next)))
			{
				// "@@version" scans as one type 18 token, because '@' is accepted after the first
				// character. ':' followed by a word character is taken here, before the "::" test
				// below.
				while (end < length && (IsWordChar(m_text[end]) || m_text[end] == '@'))
				{
					end++;
				}
				type = (c == '@') ? 18 : 19;
			}
			else if (c == '<' || c == '>' || (c == '!' && (next == '=' || next == '<' || next == '>')))
			{
				// "<=", "<>", ">=", "!=", "!<" and "!>" take two characters, while a lone "<" or
				// ">" takes one.
				if (next == '=' || (c == '<' && next == '>') || c == '!')
				{
					end++;
				}
				type = 3;
			}
			else if ((c == ':' && next == ':') || (c == '|' && next == '|'))
			{
				// "::" and "||" become one two-character token of type 9.
				end++;
			}
			else
			{
				int index = ",.=?{(})".IndexOf(c);
				if (index >= 0)
				{
					// The positions in ",.=?{(})" select the type, for example '(' at index 5
					// gives 11.
					type = new int[] { 1, 5, 7, 8, 10, 11, 12, 13 }[index];
				}
				else if (c == ';')
				{
					type = 15;
				}
			}
			scanPosition = end;
			return new TypedValue(type, m_text.Substring(start, end - start));
		}

		// A doubled closing character inside the quotes stands for itself; an unclosed quote runs to
		// the end of the text.
		private int EndOfQuoted(int start, char close)
		{
			int i = start + 1;
			while (i < m_text.Length)
			{
				if (m_text[i] == close)
				{
					if (i + 1 < m_text.Length && m_text[i + 1] == close)
					{
						i += 2;
						continue;
					}
					return i + 1;
				}
				i++;
			}
			return m_text.Length;
		}

		private int EndOfNumber(int start)
		{
			int i = start;
			while (i < m_text.Length && char.IsDigit(m_text[i]))
			{
				i++;
			}
			if (i < m_text.Length && m_text[i] == '.')
			{
				i++;
				while (i < m_text.Length && char.IsDigit(m_text[i]))
				{
					i++;
				}
			}
			// For "3.14E+2", digits, dot and fraction are read, then E, '+' and 2. In "1e+x" no
			// digit follows the sign, so the number stays "1".
			if (i + 1 < m_text.Length && (m_text[i] == 'e' || m_text[i] == 'E'))
			{
				int j = i + 1;
				if (m_text[j] == '+' || m_text[j] == '-')
				{
					j++;
				}
				if (j < m_text.Length && char.IsDigit(m_text[j]))
				{
					i = j;
					while (i < m_text.Length && char.IsDigit(m_text[i]))
					{
						i++;
					}
				}
			}
			return i;
		}

		private static bool IsWordChar(char c)
		{
			return char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#';
		}

		internal static bool IsWhitespace(char c)
		{
			return char.IsWhiteSpace(c);
		}

		/// <summary>
		/// True when c can start a column name: a letter, '_' or '"', and for SQL Server and Sybase
		/// also '[', '#' or '@'.
		/// </summary>
		internal static bool IsIdentifierStart(DatabaseVendor dialect, char c)
		{
			if (char.IsLetter(c) || c == '_' || c == '"')
			{
				return true;
			}
			return (dialect == DatabaseVendor.SQLServer || dialect == DatabaseVendor.Sybase) && (c == '[' || c == '#' || c == '@');
		}
	}
}
