/*
 * Pairs a string value with an integer type code and compares that value with other text ignoring
 * case, so "abc" matches "ABC".
 */
using System;

namespace Connections
{
	internal class TypedValue
	{
		internal const string footprint = "$Revision$";

		private string m_value;

		private int m_type;

		internal TypedValue(int type, string value)
		{
			this.m_type = type;
			this.m_value = value;
		}

		internal int Type()
		{
			return this.m_type;
		}

		internal string Value()
		{
			return this.m_value;
		}

		internal bool EqualsValue(string text)
		{
			return string.Compare(text, this.m_value, true) == 0;
		}
	}
}
