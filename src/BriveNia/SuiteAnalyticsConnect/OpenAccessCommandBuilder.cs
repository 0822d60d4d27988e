/*
 * Generates insert, update and delete commands for an OpenAccessDataAdapter by extending
 * DbCommandBuilder, and fixes the SQL details that generation needs: identifiers are quoted with
 * double quotes, "." is the catalog and schema separator, and the parameter placeholder depends on
 * the select connection's binding mode. Assigning DataAdapter hooks the adapter's RowUpdating and
 * RowUpdated events through SetRowUpdatingHandler. The handlers are kept in fields so they can be
 * unhooked when the adapter is replaced or the builder is disposed. During an update,
 * HandleRowUpdating lets the base class supply a generated command and remembers it if the row is
 * an insert. HandleRowUpdated then copies that command's ReturnValue parameters back into the
 * updated DataRow.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using BriveNia.SuiteAnalyticsConnect;

namespace BriveNia.SuiteAnalyticsConnect {

	public sealed class OpenAccessCommandBuilder : DbCommandBuilder {

		internal const string footprint = "$Revision$";
		/// <summary>
		/// These delegates are kept so that the same instances can be removed from the adapter
		/// later; SetRowUpdatingHandler sets them.
		/// </summary>
		private OpenAccessRowUpdatingEventHandler rowUpdatingHandler;
		private OpenAccessRowUpdatedEventHandler rowUpdatedHandler;
		/// <summary>
		/// Holds the insert command the base class generated during the last RowUpdating for an
		/// insert. HandleRowUpdated copies return values only when the event's command is this same
		/// object.
		/// </summary>
		private OpenAccessCommand insertCommand;

		public override CatalogLocation CatalogLocation {
			get { return CatalogLocation.Start; }
			// Only CatalogLocation.Start is accepted and any other value throws, so the getter's
			// fixed answer stays true.
			set {
				if (value != CatalogLocation.Start) {
					throw global::ConnectionPooling.ExceptionFactory.CreateArgument();
				}
			}
		}

		public override string CatalogSeparator {
			get { return "."; }
			set {
				if (value != ".") {
					throw global::ConnectionPooling.ExceptionFactory.CreateArgument();
				}
			}
		}

		public OpenAccessDataAdapter DataAdapter {
			get {
				return base.DataAdapter as OpenAccessDataAdapter;
			}
			set {
				var adp = (OpenAccessDataAdapter)base.DataAdapter; 
				if (adp != value) {
					
					// The previous adapter's handlers are removed before switching; the base
					// setter then hooks the new adapter by calling SetRowUpdatingHandler.
					if (adp != null) {
						
						adp.RowUpdating -= rowUpdatingHandler; 
						rowUpdatingHandler = null; 
						adp.RowUpdated -= rowUpdatedHandler; 
						rowUpdatedHandler = null;
					}
					

					base.DataAdapter = value;
				}
			}
		}

		public override string SchemaSeparator {
			get { return "."; }
			set {
				if (value != ".") {
					throw global::ConnectionPooling.ExceptionFactory.CreateArgument();
				}
			}
		}

		public OpenAccessCommandBuilder() {
			// Component declares a finalizer, and suppressing it means the garbage collector does
			// not call Dispose(false) on this builder. The quote assignments that follow go
			// through the QuotePrefix and QuoteSuffix overrides, which accept the double quote.
			System.GC.SuppressFinalize(this);
			this.QuotePrefix = "\"";
			this.QuoteSuffix = "\"";
		}

		public OpenAccessCommandBuilder(OpenAccessDataAdapter adapter)
			: this() {
			DataAdapter = adapter;
		}

		/// <summary>
		/// Requires a command on an open connection with CommandType.StoredProcedure. Existing
		/// parameters are cleared before DeriveParameters runs.
		/// </summary>
		public static void DeriveParameters(OpenAccessCommand command) {
			// The checks run in this order: null command, then a missing or closed connection,
			// then the command type. A command that fails several checks reports the first one.
			if (command == null) {
				throw global::ConnectionPooling.ExceptionFactory.CreateArgumentNull();
			}

			if (command.Connection == null || command.Connection.State != ConnectionState.Open) {
				throw global::ConnectionPooling.ExceptionFactory.CreateConnectionRequiredToDeriveParameters();
			}

			if (command.CommandType != CommandType.StoredProcedure) {
				throw global::App.Security.ExceptionFactory.CreateCommandTextNotSp();
			}

			// Clearing first means any parameters the caller had set are gone before derivation
			// adds the server's list.
			command.Parameters.Clear();
			command.DeriveParameters();
		}

		public OpenAccessCommand GetDeleteCommand() {
			// The base class builds the statement from the schema of the DataAdapter's
			// SelectCommand, and the result is cast to the OpenAccess command type.
			return (OpenAccessCommand)base.GetDeleteCommand();
		}

		public OpenAccessCommand GetInsertCommand() {
			return (OpenAccessCommand)base.GetInsertCommand();
		}

		public OpenAccessCommand GetUpdateCommand() {
			return (OpenAccessCommand)base.GetUpdateCommand();
		}

		public override string QuoteIdentifier(string unquotedIdentifier) {


			if (unquotedIdentifier == null) {
				throw global::ConnectionPooling.ExceptionFactory.CreateArgumentNull();
			}
			// Embedded double quotes are doubled, so a"b becomes "a""b". QuotePrefix and
			// QuoteSuffix are not read here, because the double quote is fixed.
			StringBuilder builder = new StringBuilder();
			builder.Append("\"");
			builder.Append(unquotedIdentifier.Replace("\"", "\"\""));
			builder.Append("\"");

			return builder.ToString();
		}

		public override string QuotePrefix {
			get { return base.QuotePrefix; }
			set {
				// A null value is stored as the empty string, and the empty string and the double
				// quote are accepted. Anything else, such as "[", throws.
				if (value == null) {
					base.QuotePrefix = string.Empty;;
				}
				else if (("\"" != value) && (0 < value.Length)) {
					throw global::ConnectionPooling.ExceptionFactory.CreateArgument();
				}
				else {
					base.QuotePrefix = value;
				}
			}
		}

		public override string QuoteSuffix {
			get { return base.QuoteSuffix; }
			set {
				// This follows the same rule as QuotePrefix.
				if (value == null) {
					base.QuoteSuffix = string.Empty;
				}
				else if (("\"" != value) && (0 < value.Length)) {
					throw global::ConnectionPooling.ExceptionFactory.CreateArgument();
				}
				else {
					base.QuoteSuffix = value;
				}
			}
		}

		public override string UnquoteIdentifier(string quotedIdentifier) {
			if (null == quotedIdentifier) {
				throw global::ConnectionPooling.ExceptionFactory.CreateArgumentNull();
			}
			// The input needs at least two characters, with a double quote at each end. For
			// example, "a""b" gives a"b and two bare quotes give the empty string, while a lone
			// quote or an unquoted name throws.
			if ((quotedIdentifier.Length < 2) || ('"' != quotedIdentifier[0]) || ('"' != quotedIdentifier[quotedIdentifier.Length - 1])) {
				throw global::ConnectionPooling.ExceptionFactory.CreateArgument();
			}
			return quotedIdentifier.Substring(1, quotedIdentifier.Length - 2).Replace("\"\"", "\"");
		}

		protected override void Dispose(bool disposing) {
			try {
				// When disposing, the RowUpdating delegate is removed through the typed
				// DataAdapter property. base.Dispose sits in finally, so it runs even if that
				// removal throws.
				if (disposing) {
					if (rowUpdatingHandler != null) {
						DataAdapter.RowUpdating -= rowUpdatingHandler;
					}
				}
			}
			finally {
				base.Dispose(disposing);
			}
		}

		protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause) {
			OpenAccessParameter param = parameter as OpenAccessParameter;
			// row is a row of the schema table that the base builder reads. If ProviderType is
			// DBNull, the code falls back to mapping the column's CLR DataType through
			// OpenAccessTypeMap.
			object value = row["ProviderType", DataRowVersion.Default];

			if (value is System.DBNull) {
				value = row["DataType", DataRowVersion.Default];
				Type ptype = (Type)value;
				param.OpenAccessDbType = global::App.Resources.OpenAccessTypeMap.FromClrValue(ptype, 0).OpenAccessDbType;
			}
			else {
				short providerNum;
				// ProviderType is read through its text, and text that does not parse as a short
				// leaves the parameter's type as it was.
				if (short.TryParse(value.ToString(), out providerNum)) {

					OpenAccessDbType providerType = (OpenAccessDbType)providerNum;
					param.OpenAccessDbType = providerType;
				} //try parse
			}
			return;
		}

		protected override string GetParameterName(int parameterOrdinal) {
			// Ordinal 3 gives "P3", and GetParameterPlaceholder prefixes that with "@" outside
			// ANSI mode.
			return "P" + parameterOrdinal.ToString(CultureInfo.CurrentCulture);
		}

		protected override string GetParameterName(string parameterName) {
			// Names pass through unchanged.
			return parameterName;
		}

		protected override string GetParameterPlaceholder(int parameterOrdinal) {
			// Needs DataAdapter, its SelectCommand and that command's Connection. Gives the
			// positional "?" when GetParameterMode() returns BindingMode.ANSI, and @P<ordinal>
			// otherwise.
			if (DataAdapter.SelectCommand.Connection.GetParameterMode() == global::ConnectionPooling.BindingMode.ANSI) {
				return "?";
			}
			else {
				return "@" + GetParameterName(parameterOrdinal);
			}
		}

		protected override void SetRowUpdatingHandler(DbDataAdapter adapter) {
			// Adapters of other types get no handlers. The delegates are bound to this builder,
			// and the adapter's RowUpdating add accessor checks for that through value.Target.
			OpenAccessDataAdapter da = adapter as OpenAccessDataAdapter;
			if (da != null) {
				rowUpdatingHandler = new OpenAccessRowUpdatingEventHandler(this.HandleRowUpdating);
				da.RowUpdating += rowUpdatingHandler;
				rowUpdatedHandler = new OpenAccessRowUpdatedEventHandler(this.HandleRowUpdated);
				da.RowUpdated += rowUpdatedHandler;

			}
		}

		private void HandleRowUpdating(Object sender, OpenAccessRowUpdatingEventArgs e) {
			// This is computed before RowUpdatingHandler because the base handler fills a null
			// Command with the generated one. A null command on an insert therefore marks the
			// command as one the builder made.
			bool generated = (e.StatementType == StatementType.Insert) && (null == e.Command);
			RowUpdatingHandler(e);
			if (generated) {
				insertCommand = e.Command;
			}
		}

		private void HandleRowUpdated(Object sender, OpenAccessRowUpdatedEventArgs e) {
			// Return values are copied only for inserts that ran with Continue status and used the
			// command remembered in HandleRowUpdating, so insert commands supplied by the user are
			// left alone.
			if (e.StatementType == StatementType.Insert) {
				try {
					if (UpdateStatus.Continue == e.Status) {
						if (null != e.Command) {
							if (e.Command == insertCommand) {
								ApplyReturnValues(insertCommand.Parameters, e);
							}
						}
					}

				}
				catch (Exception exc) {
					// A failure while copying is reported through the event arguments rather than
					// thrown, so the adapter applies its own error handling to the row.
					e.Status = UpdateStatus.ErrorsOccurred;
					e.Errors = exc;
				}
			}
		}

		private void ApplyReturnValues(IDataParameterCollection parameters, OpenAccessRowUpdatedEventArgs e) {
			DataRow row = e.Row;
			DataTableMapping map = e.TableMapping;
			// Passthrough is kept, and every other action, Ignore included, becomes Error. An
			// unmapped SourceColumn therefore throws, and HandleRowUpdated turns that into
			// ErrorsOccurred.
			MissingMappingAction action = (DataAdapter.MissingMappingAction == MissingMappingAction.Passthrough) ? MissingMappingAction.Passthrough : MissingMappingAction.Error;
			int limit = parameters.Count;
			for (int index = 0; index < limit; index++) {
				IDataParameter returnParam = (IDataParameter)(((System.Collections.IList)parameters)[index]);
				// Only ReturnValue parameters are copied; Output and InputOutput parameters are
				// skipped.
				if (ParameterDirection.ReturnValue == returnParam.Direction) {
					DataColumnMapping columnmap = null;
					DataColumn datacolumn = null;
					columnmap = map.GetColumnMappingBySchemaAction(returnParam.SourceColumn, action);
					if (columnmap != null) {
						// MissingSchemaAction.Error makes a mapped column that is absent from the
						// row's table throw instead of being added.
						datacolumn = columnmap.GetDataColumnBySchemaAction(row.Table, null, MissingSchemaAction.Error);
						if (datacolumn != null) {
							row[datacolumn] = returnParam.Value;
						}
					}
				}
			}
		}
	}
}
