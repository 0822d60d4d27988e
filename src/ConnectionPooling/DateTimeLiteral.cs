using Connections;

namespace ConnectionPooling
{
	/// <summary>
	/// A {d 'yyyy-mm-dd'}, {t 'hh:mm:ss'} or {ts 'yyyy-mm-dd hh:mm:ss[.f...]'} escape split into
	/// its parts as written. Parts the escape does not have are "".
	/// </summary>
	internal class DateTimeLiteral : LiteralKind
	{
		internal const string footprint = "$Revision$";

		private string[] m_date = new string[0];

		private string[] m_time = new string[0];

		private string m_fraction = "";

		internal DateTimeLiteral(SqlNode escapeRoot) : base(escapeRoot)
		{
			string value = GetText(GetChild(2)).Trim('\'').Trim();
			string time = null;
			if (escapeRoot.NodeType == SqlNode.NODE_TIME_ESCAPE)
			{
				time = value;
				value = null;
			}
			else if (escapeRoot.NodeType == SqlNode.NODE_TIMESTAMP_ESCAPE)
			{
				int space = value.IndexOf(' ');
				time = (space < 0) ? "" : value.Substring(space + 1).Trim();
				value = (space < 0) ? value : value.Substring(0, space);
			}
			if (value != null)
			{
				m_date = value.Split('-');
			}
			if (time != null)
			{
				int dot = time.IndexOf('.');
				if (dot >= 0)
				{
					m_fraction = time.Substring(dot);
					time = time.Substring(0, dot);
				}
				m_time = time.Split(':');
			}
		}

		private static string Part(string[] parts, int index)
		{
			return (index < parts.Length) ? parts[index].Trim() : "";
		}

		internal string GetYear()
		{
			return Part(m_date, 0);
		}

		internal string GetMonth()
		{
			return Part(m_date, 1);
		}

		internal string GetDay()
		{
			return Part(m_date, 2);
		}

		internal string GetHour()
		{
			return Part(m_time, 0);
		}

		internal string GetMinute()
		{
			return Part(m_time, 1);
		}

		internal string GetSecond()
		{
			return Part(m_time, 2);
		}

		/// <summary>
		/// The fraction of a second with its leading '.', or "" when there is none.
		/// </summary>
		internal string GetFraction()
		{
			return m_fraction;
		}
	}
}
