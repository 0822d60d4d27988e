using System.Data.Common;

namespace ConnectionPooling
{
	/// <summary>
	/// Pairs a command with an optional column mapping used by SchemaCollectionBase.MapValues.
	/// </summary>
	internal sealed class QueryCommand
	{
		// Fields
		private DbCommand m_command;
		/// <summary>
		/// One entry per result table column; a negative entry gives DBNull, and null copies fields
		/// by position.
		/// </summary>
		private int[] m_columnMapping;

		// Methods
		public QueryCommand()
		{
		}

		internal DbCommand Command
		{
			get
			{
				return m_command;
			}
			set
			{
				m_command = value;
			}
		}

		internal int[] ColumnMapping
		{
			get
			{
				return m_columnMapping;
			}
			set
			{
				m_columnMapping = value;
			}
		}
	}
}
