using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using App.Core;
using App.Resources;
using App.Security;
using ConnectionPooling;
using Connections;
using ADP = ConnectionPooling.ExceptionFactory;
using DatabaseVendor = Connections.DatabaseVendor;

namespace BriveNia.SuiteAnalyticsConnect {

	/// <summary>
	/// A SQL statement or stored procedure run on an OpenAccessConnection. The server work is done
	/// by an App.Security.Statement, opened on the connection's session on first use.
	/// </summary>
	public sealed class OpenAccessCommand : DbCommand, ICloneable {

		internal const string footprint = "$Revision$";

		private OpenAccessConnection connection_;
		private OpenAccessTransaction transaction_;
		private string commandText_ = string.Empty;
		private CommandType commandType_ = CommandType.Text;
		private int commandTimeout_ = 30;
		private UpdateRowSource updatedRowSource_ = UpdateRowSource.Both;
		private bool designTimeVisible_ = true;
		private OpenAccessParameterCollection parameters_ = new OpenAccessParameterCollection();

		// Server statement and the session it was opened on; a different session (reopen) gets a new one.
		private Statement statement_;
		private OpenAccessSession statementSession_;
		private char quoteChar_;
		private int timeoutSent_ = -1;
		private string preparedSql_;

		// State of the current execution and result set.
		private OpenAccessDataReader dataReader_;
		private OpenAccessParameter[] boundParameters_;
		private ColumnCollection preparedColumns_;
		private SspResultKind resultKind_;
		private SspResultKind pendingKind_;
		private bool nextResultPending_;
		private bool resultsEnded_ = true;
		private int rowsAffected_ = -1;
		private long rowsFetched_;

		public OpenAccessCommand() {
		}

		public OpenAccessCommand(string cmdText) : this() {
			CommandText = cmdText;
		}

		public OpenAccessCommand(string cmdText, OpenAccessConnection connection) : this(cmdText) {
			connection_ = connection;
		}

		public OpenAccessCommand(string cmdText, OpenAccessConnection connection, OpenAccessTransaction transaction) : this(cmdText, connection) {
			transaction_ = transaction;
		}

		#region Properties

		public override string CommandText {
			get { return commandText_; }
			set {
				commandText_ = value ?? string.Empty;
				preparedSql_ = null;
			}
		}

		public override int CommandTimeout {
			get { return commandTimeout_; }
			set { commandTimeout_ = value; }
		}

		public override CommandType CommandType {
			get { return commandType_; }
			set {
				if (value != CommandType.Text && value != CommandType.StoredProcedure && value != CommandType.TableDirect) {
					throw ADP.CreateCommandTypeOutOfRange(value);
				}
				commandType_ = value;
				preparedSql_ = null;
			}
		}

		public new OpenAccessConnection Connection {
			get { return connection_; }
			set {
				if (connection_ != value) {
					preparedSql_ = null;
				}
				connection_ = value;
			}
		}

		protected override DbConnection DbConnection {
			get { return connection_; }
			set { Connection = (OpenAccessConnection)value; }
		}

		public new OpenAccessParameterCollection Parameters {
			get { return parameters_; }
		}

		protected override DbParameterCollection DbParameterCollection {
			get { return parameters_; }
		}

		public new OpenAccessTransaction Transaction {
			get { return transaction_; }
			set { transaction_ = value; }
		}

		protected override DbTransaction DbTransaction {
			get { return transaction_; }
			set { transaction_ = (OpenAccessTransaction)value; }
		}

		[Browsable(false), DefaultValue(true), DesignOnly(true)]
		public override bool DesignTimeVisible {
			get { return designTimeVisible_; }
			set { designTimeVisible_ = value; }
		}

		public override UpdateRowSource UpdatedRowSource {
			get { return updatedRowSource_; }
			set {
				if (value < UpdateRowSource.None || value > UpdateRowSource.Both) {
					throw ADP.CreateUpdateRowSourceOutOfRange(value);
				}
				updatedRowSource_ = value;
			}
		}

		#endregion

		#region Public methods

		public new OpenAccessParameter CreateParameter() {
			return new OpenAccessParameter();
		}

		protected override DbParameter CreateDbParameter() {
			return new OpenAccessParameter();
		}

		public new OpenAccessDataReader ExecuteReader() {
			return (OpenAccessDataReader)ExecuteDbDataReader(CommandBehavior.Default);
		}

		public new OpenAccessDataReader ExecuteReader(CommandBehavior behavior) {
			return (OpenAccessDataReader)ExecuteDbDataReader(behavior);
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) {
			int methId = 0;
			if (TraceLog.EnableTrace > 0) {
				methId = TraceLog.TraceEnter("Command::ExecuteReader", this, behavior);
				ResolveArrayTypes(parameters_); // the trace reads each DbType, which an array value must not set
				TraceLog.TraceCommand(this);
			}
			OpenAccessDataReader reader = null;
			try {
				reader = ExecuteReaderCore(behavior, true);
				return reader;
			} finally {
				if (TraceLog.EnableTrace > 0) {
					TraceLog.TraceExit("Command::ExecuteReader", this, reader, methId);
				}
			}
		}

		/// <summary>
		/// Runs every statement of the text and returns the summed affected-row count, -1 when none
		/// reported one.
		/// </summary>
		public override int ExecuteNonQuery() {
			int methId = 0;
			if (TraceLog.EnableTrace > 0) {
				methId = TraceLog.TraceEnter("Command::ExecuteNonQuery", this);
				ResolveArrayTypes(parameters_); // the trace reads each DbType, which an array value must not set
				TraceLog.TraceCommand(this);
			}
			int result = -1;
			try {
				using (OpenAccessDataReader reader = ExecuteReaderCore(CommandBehavior.Default, false)) {
					while (reader.NextResult()) {
					}
					result = reader.RecordsAffected;
					TraceLog.TraceRecordsAffected(reader);
				}
				return result;
			} finally {
				if (TraceLog.EnableTrace > 0) {
					TraceLog.TraceExit("Command::ExecuteNonQuery", this, result, methId);
				}
			}
		}

		public override object ExecuteScalar() {
			int methId = 0;
			if (TraceLog.EnableTrace > 0) {
				methId = TraceLog.TraceEnter("Command::ExecuteScalar", this);
				ResolveArrayTypes(parameters_); // the trace reads each DbType, which an array value must not set
				TraceLog.TraceCommand(this);
			}
			object result = null;
			try {
				using (OpenAccessDataReader reader = ExecuteReaderCore(CommandBehavior.Default, true)) {
					if (reader.Read() && reader.FieldCount > 0) {
						result = reader.GetValue(0);
					}
				}
				return result;
			} finally {
				if (TraceLog.EnableTrace > 0) {
					TraceLog.TraceExit("Command::ExecuteScalar", this, result, methId);
				}
			}
		}

		/// <summary>
		/// Associates the text with the server statement (and describes its parameters); later
		/// executions of the same text run the prepared statement.
		/// </summary>
		public override void Prepare() {
			int methId = 0;
			if (TraceLog.EnableTrace > 0) {
				methId = TraceLog.TraceEnter("Command::Prepare", this);
			}
			try {
				ValidateCommand();
				OpenAccessSession session = connection_.session_;
				lock (session) {
					try {
						Statement statement = GetStatement();
						OpenAccessParameter[] parameters;
						string sql = BuildSql(out parameters);
						statement.ExecuteDirect(sql, parameters != null && parameters.Length > 0, session.GetInfoHandler());
						preparedSql_ = sql;
					} catch (OpenAccessException x) {
						connection_.HandleException(x);
						throw;
					}
				}
			} finally {
				if (TraceLog.EnableTrace > 0) {
					TraceLog.TraceExit("Command::Prepare", this, null, methId);
				}
			}
		}

		/// <summary>
		/// Asks the transport to cancel the running request and makes the open reader report
		/// COMMAND_CANCELED once. Takes no session lock, so it can run from another thread.
		/// </summary>
		public override void Cancel() {
			OpenAccessConnection connection = connection_;
			if (connection == null || connection.session_ == null) {
				return;
			}
			if (connection.session_.IsCancelSupported()) {
				connection.session_.CancelRequest();
			}
			OpenAccessDataReader reader = dataReader_;
			if (reader != null) {
				reader.UserRequestCancel = true;
			}
		}

		object ICloneable.Clone() {
			OpenAccessCommand clone = new OpenAccessCommand(commandText_, connection_, transaction_);
			clone.commandType_ = commandType_;
			clone.commandTimeout_ = commandTimeout_;
			clone.updatedRowSource_ = updatedRowSource_;
			clone.designTimeVisible_ = designTimeVisible_;
			foreach (OpenAccessParameter parameter in parameters_) {
				clone.parameters_.Add((OpenAccessParameter)((ICloneable)parameter).Clone());
			}
			return clone;
		}

		protected override void Dispose(bool disposing) {
			if (disposing && statement_ != null) {
				OpenAccessSession session = connection_ == null ? null : connection_.session_;
				// The server statement is closed only on the session it was opened on.
				if (session != null && session == statementSession_) {
					lock (session) {
						statement_.Process(session.GetInfoHandler());
					}
				}
				statement_ = null;
				statementSession_ = null;
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Internal members used by the reader, the columns, the builder and the schema collections

		/// <summary>
		/// Reads a metadata collection: the catalog request for the collection, with the
		/// restrictions as its parameters (null for none).
		/// </summary>
		internal DbDataReader ExecuteSchemaReader(string collectionName, string[] restrictions) {
			int methId = 0;
			if (TraceLog.EnableTrace > 0) {
				methId = TraceLog.TraceEnter("Command::ExecuteSchemaReader", this, collectionName, restrictions);
			}
			OpenAccessDataReader reader = null;
			try {
				reader = ExecuteCatalogReader(App.Encryption.CatalogCollectionBase.ReasonOf(collectionName), restrictions);
				return reader;
			} finally {
				if (TraceLog.EnableTrace > 0) {
					TraceLog.TraceExit("Command::ExecuteSchemaReader", this, reader, methId);
				}
			}
		}

		private OpenAccessDataReader ExecuteCatalogReader(MetadataReason reason, string[] restrictions) {
			if (connection_ == null || connection_.State != ConnectionState.Open) {
				throw ADP.CreateBadConnection();
			}
			OpenAccessSession session = connection_.session_;
			OpenAccessParameter[] values = new OpenAccessParameter[restrictions.Length];
			for (int i = 0; i < values.Length; i++) {
				values[i] = new OpenAccessParameter("p" + (i + 1), OpenAccessDbType.VarChar);
				values[i].Value = restrictions[i] == null ? DBNull.Value : restrictions[i];
				values[i].position = i + 1;
			}
			lock (session) {
				ErrorsHandler h = session.GetInfoHandler();
				Statement statement = GetStatement();
				statement.HandleResultEnd(SspBindKind.kSSP_KIND_ALL, h);
				statement.BindParameters(values, null, h);
				int rowCount;
				SspResultKind kind;
				statement.OpenCursor(reason, values, out rowCount, out kind, h);
				SetResult(values, rowCount, kind);
				preparedColumns_ = new ColumnCollection(this, statement.DescribeCursor(h));
				return new OpenAccessDataReader(this, connection_, CommandBehavior.Default, true);
			}
		}

		/// <summary>
		/// Fills Parameters from the server's procedure-columns catalog (EXECRSN, ODBC layout:
		/// 3 COLUMN_NAME, 4 COLUMN_TYPE, 5 DATA_TYPE, 7 COLUMN_SIZE, 9 DECIMAL_DIGITS).
		/// </summary>
		internal void DeriveParameters() {
			CallStatement call = new CallStatement(commandText_, 0, false);
			int count = call.IdentifierCount();
			string[] restrictions = new string[] {
				count >= 3 ? call.Identifiers[count - 3].Trim() : null,
				count >= 2 ? call.Identifiers[count - 2].Trim() : null,
				call.LastIdentifier(),
				null };
			using (OpenAccessDataReader reader = ExecuteCatalogReader(MetadataReason.kRSRVC_RSN_PROCEDURECOLUMNS_ODBC3, restrictions)) {
				while (reader.Read()) {
					int columnType = Convert.ToInt32(reader.GetValue(4));
					// 3 is a result-set column, not a parameter.
					if (columnType == 3) {
						continue;
					}
					OpenAccessParameter parameter = new OpenAccessParameter();
					parameter.ParameterName = reader.IsDBNull(3) ? string.Empty : reader.GetString(3);
					parameter.Direction = columnType == 2 ? ParameterDirection.InputOutput
						: columnType == 4 ? ParameterDirection.Output
						: columnType == 5 ? ParameterDirection.ReturnValue
						: ParameterDirection.Input;
					parameter.OpenAccessDbType = TypeConversion.FromOdbcType(Convert.ToInt32(reader.GetValue(5)));
					if (!reader.IsDBNull(7)) {
						parameter.Size = Convert.ToInt32(reader.GetValue(7));
					}
					if (!reader.IsDBNull(9)) {
						parameter.Scale = Convert.ToByte(reader.GetValue(9));
					}
					parameters_.Add(parameter);
				}
			}
			if (parameters_.Count == 0) {
				throw App.Security.ExceptionFactory.CreateProcedureNotFound();
			}
		}

		internal void SetDataReader(OpenAccessDataReader reader) {
			dataReader_ = reader;
		}

		/// <summary>Releases the bound parameters and columns when the reader closes.</summary>
		internal void Cleanup() {
			if (statement_ != null) {
				statement_.HandleResultEnd(SspBindKind.kSSP_KIND_ALL, statementSession_.GetInfoHandler());
			}
			preparedColumns_ = null;
			nextResultPending_ = false;
			resultsEnded_ = true;
		}

		internal bool HasPreparedColumns() {
			return preparedColumns_ != null;
		}

		internal ColumnCollection GetPreparedColumns() {
			ColumnCollection columns = preparedColumns_;
			preparedColumns_ = null;
			return columns;
		}

		/// <summary>Columns of the current result set, null unless it is a cursor.</summary>
		internal ColumnCollection GetColumns() {
			if (resultKind_ != SspResultKind.kSSP_RESULT_CURSOR) {
				return null;
			}
			return new ColumnCollection(this, statement_.DescribeCursor(statementSession_.GetInfoHandler()));
		}

		/// <summary>Affected rows of the current result set (of the next one once HasMoreResults said so).</summary>
		internal int RowsAffected {
			get { return rowsAffected_; }
		}

		/// <summary>Asks the server for the next result set; it becomes current on MoveToNextResult.</summary>
		internal bool HasMoreResults() {
			if (nextResultPending_) {
				return true;
			}
			if (resultsEnded_) {
				return false;
			}
			ErrorsHandler h = statementSession_.GetInfoHandler();
			statement_.HandleResultEnd(SspBindKind.kSSP_KIND_CURSOR, h);
			int rowCount;
			SspResultKind kind;
			if (statement_.TryExecuteNext(boundParameters_, out rowCount, out kind, h)) {
				pendingKind_ = kind;
				rowsAffected_ = kind == SspResultKind.kSSP_RESULT_ROWCOUNT ? rowCount : -1;
				nextResultPending_ = true;
				return true;
			}
			rowsAffected_ = -1;
			resultsEnded_ = true;
			return false;
		}

		internal void MoveToNextResult() {
			resultKind_ = pendingKind_;
			nextResultPending_ = false;
			preparedColumns_ = null;
			rowsFetched_ = 0;
		}

		internal void BindColumns(ColumnCollection columns) {
			statement_.BindParameters(null, columns, statementSession_.GetInfoHandler());
		}

		/// <summary>Fetches into the column buffer; true while the server has more rows.</summary>
		internal bool FetchRows(int rows, ColumnCollection columns) {
			int fetched;
			bool more = statement_.FetchRows(rows, columns, boundParameters_, out fetched, statementSession_.GetInfoHandler());
			rowsFetched_ += fetched;
			return more;
		}

		/// <summary>Rows fetched so far in the current result set.</summary>
		internal long GetRowsFetched() {
			return rowsFetched_;
		}

		/// <summary>
		/// Reads a chunk of a long column with PARTIALFETCH. A zero length asks only for the
		/// indicator, which carries the value's total length.
		/// </summary>
		internal SspIndicator ReadLongData(IStreamableValue column, int serverOffset, byte[] buffer, int offset, int length, out int read) {
			PartialFetchRequest request = statementSession_.ConnectionContext.Ssp().CreatePartialFetchRequest(column, statement_);
			request.setData(buffer, offset, length);
			request.setOffsetAtServer(serverOffset);
			statement_.EnqueueRequest(request);
			statement_.ExecuteLocked(statementSession_.GetInfoHandler());
			read = request.getLengthReturned();
			return request.getIndicator();
		}

		#endregion

		#region Private methods

		private OpenAccessDataReader ExecuteReaderCore(CommandBehavior behavior, bool describe) {
			ValidateCommand();
			OpenAccessSession session = connection_.session_;
			lock (session) {
				try {
					Execute(behavior, describe);
					OpenAccessDataReader reader = new OpenAccessDataReader(this, connection_, behavior, true);
					SetDataReader(reader);
					return reader;
				} catch (OpenAccessException x) {
					connection_.HandleException(x);
					throw;
				}
			}
		}

		/// <summary>
		/// Execution on a closed connection, without text, with a reader still open, or outside the
		/// connection's pending transaction is refused.
		/// </summary>
		private void ValidateCommand() {
			if (connection_ == null || connection_.State != ConnectionState.Open) {
				throw ADP.CreateBadConnection();
			}
			if (commandText_.Length == 0) {
				throw ADP.CreateCommandTextNotInitialized();
			}
			if (dataReader_ != null && !dataReader_.IsClosed) {
				throw ADP.CreateReaderOpen();
			}
			if (transaction_ != null && transaction_.Connection != null && transaction_.Connection != connection_) {
				throw ADP.CreateTransactionConnectionMismatch();
			}
			if (transaction_ == null && connection_.GetCurrentTransaction() != null) {
				throw ADP.CreateTransactionRequired();
			}
		}

		private Statement GetStatement() {
			OpenAccessSession session = connection_.session_;
			if (statement_ == null || statementSession_ != session) {
				statement_ = new Statement(session.ConnectionContext, session.SessionContext);
				statementSession_ = session;
				quoteChar_ = session.GetIdentifierQuoteChar();
				timeoutSent_ = -1;
				preparedSql_ = null;
			}
			return statement_;
		}

		private void Execute(CommandBehavior behavior, bool describe) {
			OpenAccessSession session = connection_.session_;
			ErrorsHandler h = session.GetInfoHandler();
			Statement statement = GetStatement();
			statement.HandleResultEnd(SspBindKind.kSSP_KIND_ALL, h);
			if (commandTimeout_ != timeoutSent_ && session.GetQueryTimeoutSupported()) {
				statement.SetQueryTimeout(commandTimeout_, h);
				timeoutSent_ = commandTimeout_;
			}
			statement.SetMaxRows((behavior & CommandBehavior.SingleRow) != 0 ? 1 : 0, h);
			OpenAccessParameter[] parameters;
			string sql = BuildSql(out parameters);
			int rowCount;
			SspResultKind kind;
			int arrayCount = GetArrayBindCount(parameters);
			if (arrayCount > 0) {
				// Array binding runs the prepared text once per value set in one EXECARRAY.
				TraceLog.TraceBatchCommand(sql, parameters_);
				if (sql != preparedSql_) {
					statement.ExecuteDirect(sql, false, h);
					preparedSql_ = sql;
				}
				BindParameters(statement, parameters, h);
				statement.ExecuteBatch(arrayCount, parameters, h);
				SetResult(parameters, statement.GetRowsAffected(), SspResultKind.kSSP_RESULT_ROWCOUNT);
				resultsEnded_ = true;
				return;
			}
			BindParameters(statement, parameters, h);
			if (sql == preparedSql_) {
				statement.ExecuteWithParameters(describe, parameters, out rowCount, out kind, h);
			} else {
				statement.ExecuteQuery(sql, describe, parameters, out rowCount, out kind, h);
			}
			SetResult(parameters, rowCount, kind);
			if (describe && kind == SspResultKind.kSSP_RESULT_CURSOR) {
				preparedColumns_ = new ColumnCollection(this, statement.DescribeCursor(h));
			}
		}

		private void SetResult(OpenAccessParameter[] parameters, int rowCount, SspResultKind kind) {
			boundParameters_ = parameters;
			resultKind_ = kind;
			rowsAffected_ = kind == SspResultKind.kSSP_RESULT_ROWCOUNT ? rowCount : -1;
			rowsFetched_ = 0;
			preparedColumns_ = null;
			nextResultPending_ = false;
			resultsEnded_ = false;
		}

		/// <summary>
		/// Queues the parameter descriptors (EXTENDEDDEFINE) and the long input values
		/// (PARTIALBIND) ahead of the execute.
		/// </summary>
		private void BindParameters(Statement statement, OpenAccessParameter[] parameters, ErrorsHandler h) {
			if (parameters == null || parameters.Length == 0) {
				return;
			}
			statement.BindParameters(parameters, null, h);
			ProviderBase provider = statementSession_.ConnectionContext.Ssp();
			foreach (OpenAccessParameter parameter in parameters) {
				parameter.SetEncoding(provider.ResolveEncoding(null));
				if ((parameter.Direction == ParameterDirection.Input || parameter.Direction == ParameterDirection.InputOutput) && parameter.IsVariableLength()) {
					statement.EnqueueRequest(provider.CreatePartialBindRequest(parameter.CreateLongDataAccessor(), statement));
				}
			}
		}

		/// <summary>
		/// Array binding is used when a parameter value is an array (other than byte[] or char[]);
		/// its length is the number of value sets. Output parameters cannot be array bound.
		/// </summary>
		private static int GetArrayBindCount(OpenAccessParameter[] parameters) {
			int count = 0;
			if (parameters != null) {
				count = ResolveArrayTypes(parameters);
				if (count > 0) {
					foreach (OpenAccessParameter parameter in parameters) {
						if (parameter.Direction != ParameterDirection.Input) {
							throw App.Security.ExceptionFactory.CreateCannotUseOutParmsWithArrayBind();
						}
					}
				}
			}
			return count;
		}

		/// <summary>
		/// An untyped array value takes its element type; returns the length of the last array.
		/// </summary>
		private static int ResolveArrayTypes(System.Collections.IEnumerable parameters) {
			int count = 0;
			foreach (OpenAccessParameter parameter in parameters) {
				if (parameter.Value is Array && !(parameter.Value is byte[]) && !(parameter.Value is char[])) {
					count = ((Array)parameter.Value).Length;
					parameter.ResolveMetaType(parameter.Value, 1);
				}
			}
			return count;
		}

		/// <summary>
		/// Turns the command into the text sent to the server: a stored procedure becomes
		/// CALL NAME(?, ...), escapes are translated, and named or ordinal markers (parameter mode
		/// other than ANSI) become '?' with the parameters put in marker order.
		/// </summary>
		private string BuildSql(out OpenAccessParameter[] parameters) {
			string sql = commandText_;
			bool hasReturn = parameters_.HasReturnValue();
			if (commandType_ == CommandType.StoredProcedure) {
				sql = new CallStatement(sql, parameters_.Count - (hasReturn ? 1 : 0), true).CallText();
				if (hasReturn) {
					sql = "? = " + sql;
				}
			} else if (commandType_ == CommandType.TableDirect) {
				sql = "SELECT * FROM " + sql;
			}
			DatabaseVendor dialect = statementSession_.GetSqlDialect();
			SqlStatement parsed = new SqlStatement(sql, SqlStatement.PROCESS_PARAMS | SqlStatement.PROCESS_ESCAPES, quoteChar_, false, new SqlFunctionRewriter(), dialect);
			int markers = parsed.GetParameterCount();
			parameters = null;
			if (dialect != DatabaseVendor.Ansi && markers > 0) {
				bool byName = connection_.GetParameterMode() == BindingMode.NativeByName;
				parameters = new OpenAccessParameter[markers];
				for (int i = 0; i < markers; i++) {
					string name = parsed.GetParameterName(i);
					int index = byName ? parameters_.IndexOf(name) : i;
					if (byName && index < 0) {
						index = parameters_.IndexOf(name.TrimStart('@', ':'));
					}
					if (index < 0 || index >= parameters_.Count) {
						throw ADP.CreateNamedParameterMarkerMismatch(name);
					}
					// A name used again gets its own copy, so each marker keeps its own position.
					parameters[i] = Array.IndexOf(parameters, parameters_[index], 0, i) < 0 ? parameters_[index] : (OpenAccessParameter)((ICloneable)parameters_[index]).Clone();
					parameters[i].position = i + 1;
					parsed.SetParameterValue(i, "?");
				}
			} else if (parameters_.Count > 0) {
				if (markers > parameters_.Count) {
					throw App.Security.ExceptionFactory.CreateParameterCountMismatch();
				}
				parameters = parameters_.GetParameterArray(commandType_ == CommandType.StoredProcedure ? parameters_.Count : markers);
			}
			return parsed.GetRawSqlText();
		}

		#endregion
	}
}
