/*
 * Wraps the ADO.NET row-updating and row-updated event arguments so that handlers get the command
 * typed as OpenAccessCommand. The base arguments still store it as IDbCommand.
 */
using System.Data;
using System.Data.Common;

namespace BriveNia.SuiteAnalyticsConnect
{
    public class OpenAccessRowUpdatingEventArgs : RowUpdatingEventArgs
    {
        public OpenAccessRowUpdatingEventArgs(DataRow row, IDbCommand command, StatementType statementType,
                                              DataTableMapping tableMapping)
            : base(row, command, statementType, tableMapping)
        {
        }

        public new OpenAccessCommand Command
        {
            // The explicit cast throws InvalidCastException if the base command is some other
            // IDbCommand type. A null command comes back as null.
            get { return (OpenAccessCommand) base.Command; }
            set { base.Command = value; }
        }
    }

    public class OpenAccessRowUpdatedEventArgs : RowUpdatedEventArgs
    {
        public OpenAccessRowUpdatedEventArgs(DataRow row, IDbCommand command, StatementType statementType,
                                             DataTableMapping tableMapping)
            : base(row, command, statementType, tableMapping)
        {
        }

        public new OpenAccessCommand Command
        {
            // Read-only here, unlike the updating arguments, because a command can no longer be
            // swapped once the row is updated.
            get { return (OpenAccessCommand) base.Command; }
        }
    }
}
