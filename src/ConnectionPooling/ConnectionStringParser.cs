using System;
using System.Globalization;
using System.Text;

namespace ConnectionPooling
{
	/// <summary>
	/// Splits a connection string into "key=value" segments separated by ';'. Keys are trimmed and
	/// lower-cased ("==" stands for '=' in a key); values are trimmed, or quoted with ' or " where a
	/// doubled quote stands for the quote itself. The value is kept in a builder that Clear wipes.
	/// </summary>
	internal sealed class ConnectionStringParser
	{
		private readonly StringBuilder m_text;

		private readonly StringBuilder m_value = new StringBuilder();

		private string m_key = string.Empty;

		internal ConnectionStringParser(StringBuilder text)
		{
			m_text = text;
		}

		/// <summary>
		/// Parses the segment that begins at start and returns how many characters it takes,
		/// its ';' included. A segment holding only blanks gives an empty key.
		/// </summary>
		internal int ParseNext(int start)
		{
			int length = m_text.Length;
			int pos = SkipBlanks(start);
			Clear();
			if (pos >= length || m_text[pos] == ';')
			{
				return Math.Min(pos + 1, length) - start;
			}
			StringBuilder key = new StringBuilder();
			while (true)
			{
				if (pos >= length || m_text[pos] == ';')
				{
					throw ExceptionFactory.CreateConnectionStringSyntax(start);
				}
				char c = m_text[pos++];
				if (c == '=')
				{
					if (pos < length && m_text[pos] == '=')
					{
						pos++;
					}
					else
					{
						break;
					}
				}
				key.Append(c);
			}
			m_key = key.ToString().Trim().ToLower(CultureInfo.InvariantCulture);
			if (m_key.Length == 0)
			{
				throw ExceptionFactory.CreateConnectionStringSyntax(start);
			}
			pos = SkipBlanks(pos);
			if (pos < length && (m_text[pos] == '\'' || m_text[pos] == '"'))
			{
				char quote = m_text[pos++];
				while (true)
				{
					if (pos >= length)
					{
						throw ExceptionFactory.CreateConnectionStringSyntax(start);
					}
					char c = m_text[pos++];
					if (c == quote)
					{
						if (pos < length && m_text[pos] == quote)
						{
							pos++;
						}
						else
						{
							break;
						}
					}
					m_value.Append(c);
				}
				pos = SkipBlanks(pos);
				if (pos < length && m_text[pos] != ';')
				{
					throw ExceptionFactory.CreateConnectionStringSyntax(start);
				}
			}
			else
			{
				while (pos < length && m_text[pos] != ';')
				{
					m_value.Append(m_text[pos++]);
				}
				while (m_value.Length > 0 && char.IsWhiteSpace(m_value[m_value.Length - 1]))
				{
					m_value[m_value.Length - 1] = '\0';
					m_value.Length--;
				}
			}
			// The ';' that ends the segment belongs to it.
			if (pos < length)
			{
				pos++;
			}
			return pos - start;
		}

		internal string GetKey()
		{
			return m_key;
		}

		internal string GetValue()
		{
			return m_value.ToString();
		}

		/// <summary>
		/// The value builder itself, for sensitive values; Clear overwrites it.
		/// </summary>
		internal StringBuilder GetSecureValue()
		{
			return m_value;
		}

		internal void Clear()
		{
			for (int i = 0; i < m_value.Length; i++)
			{
				m_value[i] = '\0';
			}
			m_value.Length = 0;
			m_key = string.Empty;
		}

		private int SkipBlanks(int pos)
		{
			while (pos < m_text.Length && char.IsWhiteSpace(m_text[pos]))
			{
				pos++;
			}
			return pos;
		}
	}
}
