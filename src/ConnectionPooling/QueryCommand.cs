/*
 * Pairs a database command with an optional column-index array; SchemaCollectionBase runs the
 * command and uses the array to place reader values into table columns.
 */
using System.Data.Common;

namespace ConnectionPooling
{
	internal sealed class QueryCommand
	{
		// Fields
		private DbCommand m_command;
		private int[] m_columnMapping;

		// Methods
		public QueryCommand()
		{
		}

		internal DbCommand GetCommand()
		{
			return m_command;
		}

		internal void SetCommand(DbCommand command)
		{
			m_command = command;
		}

		internal int[] GetColumnMapping()
		{
			return m_columnMapping;
		}

		internal void SetColumnMapping(int[] columnMapping)
		{
			m_columnMapping = columnMapping;
		}
	}
}
