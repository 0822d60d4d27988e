/*
 * Pooled database session that owns a network connection context and the logged-in server session,
 * and answers the connection object's requests against them. OpenCore runs EstablishSession, which
 * picks a server from DescriptorList, logs in with timed retries and fails over to least-used or
 * alternate servers, then classifies the backend from its reported DBMS name. Most readers take
 * lock(this) and query SessionContext, so they need a completed open. Transaction state is split
 * between InUserLocalTransaction, driven by SetAutoCommit, and a weak reference to the current
 * transaction object. Server messages go to the owning connection, or are held while connecting
 * and replayed on enlistment.
 */
using System;

using BriveNia.SuiteAnalyticsConnect;

namespace App.Security {
	using App.Resources;
	using App.Core;
    internal sealed class OpenAccessSession : global::ConnectionPooling.SessionBase {
        internal const string footprint = "$Revision$";
        internal ServerList DescriptorList;
        /// <summary>
        /// True between SetAutoCommit(false) and SetAutoCommit(true); Reset rolls the server back
        /// when it is still set on return to the pool.
        /// </summary>
        internal bool InUserLocalTransaction;
        /// <summary>
        /// When true, TryReconnect refuses to reconnect and dooms the session instead.
        /// </summary>
        internal bool SuccessfulRead;
        /// <summary>
        /// Server last returned by one of the Select methods; GetHost, GetPort and
        /// GetServerDataSource report it.
        /// </summary>
        private ServerDescriptor currentConnectionDescriptor;
        /// <summary>
        /// Weak reference, so this session does not keep a dropped transaction object alive;
        /// SetCurrentTransaction reuses the same WeakReference instance.
        /// </summary>
        private System.WeakReference transaction;
        /// <summary>
        /// Weakly held SessionEventHandler delegates for RaiseSessionEvent; entries whose targets
        /// were collected are pruned while raising.
        /// </summary>
        private System.Collections.Generic.List<System.WeakReference> eventHandlers;
        /// <summary>
        /// Wraps ReportErrors and is passed to server calls that should surface errors and warnings
        /// through HandleInfoMessage.
        /// </summary>
        private ErrorsHandler infoHandler_;
        /// <summary>
        /// Set true by Reset and false again after a successful OpenCore.
        /// </summary>
        private bool fresh;
        /// <summary>
        /// branded_ records the brand state of the current login; EstablishSession reconnects
        /// whenever it differs from branded, the value passed to Login.
        /// </summary>
        private bool branded_;
        private bool branded;
        private DatabaseType backendType_;
        /// <summary>
        /// Cached version strings, cleared by Reset and CloseCore so a reopened session reads them
        /// again from the server.
        /// </summary>
        private System.String strVersion;
        private System.String strNormalizedVersion;
        /// <summary>
        /// Messages raised while connecting before any connection owns the session;
        /// EnlistTransactionCore replays and clears them.
        /// </summary>
        private System.Collections.Generic.List<OpenAccessInfoMessageEventArgs> connectWarnings;
        /// <summary>
        /// Network-level context; replaced with a fresh instance whenever a login fails fatally or
        /// the network session is no longer connected.
        /// </summary>
        internal DataSourceSession ConnectionContext;
        /// <summary>
        /// Logged-in server session; null until EstablishSession succeeds and again after
        /// CloseCore.
        /// </summary>
        internal ServerConnection SessionContext;
        internal bool IsLogonSSL;
        /// <summary>
        /// Set by the connection's ChangeDatabase; null or empty means the database name from the
        /// settings applies.
        /// </summary>
        internal string currentDatabase;
        /// <summary>
        /// Three-state cache for GetQueryTimeoutSupported: -1 means not yet asked, any other value
        /// is the server's raw answer.
        /// </summary>
        private int m_isQueryTimeoutSupported = -1;
        /// <summary>
        /// Builds the failover list from the settings' host, port and server data source, each
        /// falling back to its default, together with the alternate servers, load-balancing flag,
        /// retry count and retry delay. A non-null brand string from the license manager sets
        /// branded_. The error handler wraps ReportErrors so server warnings flow into
        /// HandleInfoMessage.
        /// </summary>
        internal OpenAccessSession(global::ConnectionPooling.ConnectionSettings options, int sessionNumber) : base(SuiteDriver.SingletonInstance,  options,  sessionNumber) {
			// The primary is read from the connection string itself: EstablishSession overwrites Host,
			// Port and ServerDataSource of these shared settings with the server it last tried.
			DescriptorList = new ServerList(options.GetStringValue("host", global::ConnectionPooling.ConnectionSettings.ConnectionDefaults.HostName), options.GetIntValue("port", global::ConnectionPooling.ConnectionSettings.ConnectionDefaults.Port), options.GetStringValue("server data source", global::ConnectionPooling.ConnectionSettings.ConnectionDefaults.ServerDataSource), options.AlternateServers, options.LoadBalancing, options.GetConnectionRetryCount(), options.GetConnectionRetryDelay());
			string licenseInfo;
			string brandInfo;
			global::ConnectionPooling.LicenseManager.GetLicenseInfo(out licenseInfo, out brandInfo);
			branded_ = ((brandInfo) != null);
			ConnectionContext = new DataSourceSession( options, this);
			infoHandler_ = new ErrorsHandler(this.ReportErrors);
        }
        internal global::Connections.ConnectionBase GetNetSession() { return ConnectionContext.GetNetSession(); }
        internal ErrorsHandler GetInfoHandler() { return infoHandler_; }
		/// <summary>
		/// Wraps a plain message and raises it on the owning connection; with no owner the message
		/// is dropped, unlike HandleInfoMessage, which buffers during connect.
		/// </summary>
		internal void AddInfoMessage(string message) {
            OpenAccessConnection connection = this.GetOwningConnection();
			if ((connection != null) ) {
                OpenAccessInfoMessageEventArgs args = new OpenAccessInfoMessageEventArgs(message);
				connection.OnInfoMessage(args);
			}
		}
		/// <summary>
		/// Delivers to the owning connection if there is one; otherwise keeps the message only
		/// while the base reports a connect in progress, and drops it in any other state.
		/// </summary>
		internal void HandleInfoMessage(OpenAccessInfoMessageEventArgs args) {
            OpenAccessConnection connection = this.GetOwningConnection();
			if ((connection) != null) {
				connection.OnInfoMessage(args);
			} else if ((base.IsConnecting() ) ) {
				if ((connectWarnings == null) )
					connectWarnings = new System.Collections.Generic.List<OpenAccessInfoMessageEventArgs>();
				connectWarnings.Add(args);
			}
		}
		
		/// <summary>
		/// Any binding mode other than ANSI selects the vendor dialect, so only an explicit ANSI
		/// mode yields the ANSI dialect.
		/// </summary>
		internal global::Connections.DatabaseVendor GetSqlDialect() {
			if (m_options.GetParameterMode() != global::ConnectionPooling.BindingMode.ANSI) {
				return global::Connections.DatabaseVendor.SuiteAnalyticsConnect;
			} else {
				return global::Connections.DatabaseVendor.Ansi;
			}
		}
		
		/// <summary>
		/// Each Select method records its choice, so the host, port and data source getters reflect
		/// the server tried last.
		/// </summary>
		internal ServerDescriptor SelectNextServer() {
			ServerDescriptor descriptor = DescriptorList.GetNextServer();
            currentConnectionDescriptor = descriptor;
            return descriptor;
		}
		
		/// <summary>
		/// Used first when load balancing is on, and again after a failure to look for a different
		/// target.
		/// </summary>
		internal ServerDescriptor SelectLeastUsedServer() {
			ServerDescriptor descriptor = DescriptorList.GetLeastUsedServer();
            currentConnectionDescriptor = descriptor;
            return descriptor;
		}

		/// <summary>
		/// Returns null when no alternate is left, which ends EstablishSession's failover loop.
		/// </summary>
		internal ServerDescriptor SelectAlternateServer() {
			ServerDescriptor descriptor = DescriptorList.GetAlternateServer();
            currentConnectionDescriptor = descriptor;
            return descriptor;
		}
		
		/// <summary>
		/// Connects under lock(this), clears fresh, and upper-cases the DBMS name so the prefix
		/// tests below ignore case.
		/// </summary>
		protected override void OpenCore() {
			System.String dbmsName = System.String.Empty;
			lock (this) {
				this.EstablishSession();
				fresh = false;
				dbmsName = SessionContext.GetStringProperty(ConnectionPropertyId.kRSRVC_PID_DBMS_NAME, null).ToUpper();
			}
			// The first matching prefix wins; an unrecognised name leaves the backend as Unknown
			// rather than failing the open.
			if (dbmsName.StartsWith("DB2")) {
				backendType_ = DatabaseType.DB2;
			} else if (dbmsName.StartsWith("INFORMIX")) {
				backendType_ = DatabaseType.Informix;
            } else if (dbmsName.StartsWith("MICROSOFT SQL SERVER")) {
				backendType_ = DatabaseType.MSSqlServer;
			} else if (dbmsName.StartsWith("SQL SERVER")) {
				backendType_ = DatabaseType.Sybase;
			} else if (dbmsName.StartsWith("ORACLE")) {
				backendType_ = DatabaseType.Oracle;
			} else if (dbmsName.StartsWith("PROGRESS")) {
				backendType_ = DatabaseType.BriveNia;
			} else if (dbmsName.StartsWith("ACCESS")) {
				backendType_ = DatabaseType.Access;
			} else {
				backendType_ = DatabaseType.Unknown;
			}
		}
		/// <summary>
		/// Like the readers below, takes lock(this) so the property request does not interleave
		/// with other traffic on SessionContext.
		/// </summary>
		internal int GetCatalogUsage() {
			int catalogUsage;
			lock (this) {
				catalogUsage = SessionContext.GetIntProperty(ConnectionPropertyId.kRSRVC_PID_CATALOG_USAGE, null);
			}
			return catalogUsage;
		}
		
		internal bool IsTransactionCapable() {
			bool transactionCapable;
			lock (this) {
				// Any non-zero value counts as transaction capable.
				transactionCapable = (SessionContext.GetIntProperty(ConnectionPropertyId.kRSRVC_PID_TXN_CAPABLE, null) != 0);
			}
			return transactionCapable;
		}
		
		/// <summary>
		/// These three readers test single bits of one ODBC3 property: 8 for read uncommitted, 16
		/// for partially stateful, 128 for SQL-92 text. For example 152 (128+16+8) sets all three,
		/// while 136 (128+8) leaves partially stateful false.
		/// </summary>
		internal bool SupportsReadUncommitted() {
			bool readUncommitted;
			lock (this) {
				readUncommitted = ((SessionContext.GetIntProperty(ConnectionPropertyId.kRSRVC_PID_RSN_ODBC3, null) & 8) != 0);
			}
			return readUncommitted;
		}

		internal bool IsPartiallyStateful() {
            bool partiallyStateful;
			lock (this) {
				partiallyStateful = ((SessionContext.GetIntProperty(ConnectionPropertyId.kRSRVC_PID_RSN_ODBC3, null) & 16) != 0);
			}
			return partiallyStateful;
		}
		
		internal bool SupportsSql92Text() {
			bool sql92Text;
			lock (this) {
				sql92Text = ((SessionContext.GetIntProperty(ConnectionPropertyId.kRSRVC_PID_RSN_ODBC3, null) & 128) != 0);
			}
			return sql92Text;
		}

		/// <summary>
		/// Maximum identifier lengths as the server reports them; a zero catalog length makes the
		/// connection skip setting the current catalog.
		/// </summary>
		internal int GetMaxCatalogNameLength() {
			int length;
			lock (this) {
				length = SessionContext.GetIntProperty(ConnectionPropertyId.kRSRVC_PID_MAX_CATALOG_NAME_LEN, null);
			}
			return length;
		}
		
		internal int GetMaxColumnNameLength() {
			int length;
			lock (this) {
				length = SessionContext.GetIntProperty(ConnectionPropertyId.kRSRVC_PID_MAX_COLUMN_NAME_LEN, null);
			}
			return length;
		}
		
		internal int GetMaxProcedureNameLength() {
			int length;
			lock (this) {
				length = SessionContext.GetIntProperty(ConnectionPropertyId.kRSRVC_PID_MAX_PROCEDURE_NAME_LEN, null);
			}
			return length;
		}
		
		internal int GetMaxSchemaNameLength() {
			int length;
			lock (this) {
				length = SessionContext.GetIntProperty(ConnectionPropertyId.kRSRVC_PID_MAX_SCHEMA_NAME_LEN, null);
			}
			return length;
		}
		
		internal int GetMaxTableNameLength() {
			int length;
			lock (this) {
				length = SessionContext.GetIntProperty(ConnectionPropertyId.kRSRVC_PID_MAX_TABLE_NAME_LEN, null);
			}
			return length;
		}
		/// <summary>
		/// With a null buffer, only the LOB's length is requested and returned. Otherwise bytes are
		/// read from position into buffer at offset until length bytes arrive, a chunk returns 0,
		/// or the locator stops reporting more data, and each chunk is handed to received. The
		/// result is the number of bytes read, not the new position.
		/// </summary>
		internal long ReadLob(LobLocator locator, long position, byte[] buffer, int offset, int length, BufferReceivedHandler received) {
			int totalRead = 0;
			long current;
			lock (this) {
				if (buffer == null) {
					return this.GetLobLength(locator);
				}
				else {
					current = position;
					int ret;
					totalRead = 0;
					do {
						// Each request asks only for the bytes still missing. Example: length 100
						// and a first chunk of 40 means 60 are requested next; if 60 arrive,
						// totalRead reaches 100 and the loop ends.
						ret = this.ReadLobChunk(locator, current, buffer, offset, length-totalRead);
						if (ret > 0) {
							if ((received != null) ) {
								received(buffer, offset, ret);
							}
							// Position and buffer offset advance together, so the next chunk lands
							// after the previous one both in the LOB and in the buffer.
							current += ret;
							offset += ret;
							totalRead += ret;
						}
					}
					while ((ret > 0 && length  > totalRead && locator.moreToCome == FetchStatus.kSSPP_FETCH_MORETOCOME));
				}
			}
			return totalRead;
		}
		
		/// <summary>
		/// A non-positive length returns 0 without a server call, which also ends ReadLob's loop;
		/// the position is narrowed to uint for the request.
		/// </summary>
		internal int ReadLobChunk(LobLocator locator, long position, byte[] buffer, int offset, int length) {
			lock (this) {
				if( length > 0 ) {
					return SessionContext.ReadLobData(locator, (uint) position, buffer,  offset,  length, GetInfoHandler());
				}
			}	
			return 0;
		}
		
		/// <summary>
		/// The length request fills locator.lobLength, which is read back afterwards.
		/// </summary>
		internal long GetLobLength(LobLocator locator) {
			lock (this) {
				SessionContext.SendGetLobLength(locator, GetInfoHandler());
				return locator.lobLength;
			}
		}
		
		/// <summary>
		/// Reuses an existing SessionContext only when the network session is still connected and
		/// the brand flag is unchanged; otherwise it tears down and logs in anew. For each
		/// candidate server it writes the target into the shared settings, tries one login, then up
		/// to the retry count more, sleeping the retry delay in seconds before each. Fatal server
		/// errors and socket errors rebuild ConnectionContext and carry on; any other error
		/// propagates at once.
		/// </summary>
		private void EstablishSession() {
			System.Exception firstError = null;
			if ((branded_ != branded || !GetNetSession().IsConnected())) {
                base.Disconnect();
				ConnectionContext = new DataSourceSession(base.GetOptions(), this);
				SessionContext = null;
			}
			if ((SessionContext == null) ) {
				ServerDescriptor descriptor;
				// Load balancing starts at the least-used server; otherwise the next server in
				// list order is used.
				if ((((global::ConnectionPooling.ConnectionSettings)base.GetOptions()).LoadBalancing)) {
					descriptor = SelectLeastUsedServer();
				} else {
                    descriptor = SelectNextServer();
				}
				for(;;) {
					((global::ConnectionPooling.ConnectionSettings)base.GetOptions()).Host = descriptor.Host;
					((global::ConnectionPooling.ConnectionSettings)base.GetOptions()).Port = descriptor.Port;
					((global::ConnectionPooling.ConnectionSettings)base.GetOptions()).ServerDataSource = descriptor.ServerDataSource;
					try {
						// The first attempt for a server logs in while holding the settings
						// object's lock; the retries below do not take it.
						lock (base.GetOptions()) {
							SessionContext = ConnectionContext.Login(base.GetOptions().GetEnlist(), branded, GetInfoHandler(), this);
						}
						// Success leaves the for loop at once, skipping the retries and any
						// failover.
						break;
					} catch (System.Exception loginError) {
						// Only the first failure is kept, so the exception finally thrown
						// describes the primary attempt rather than the last alternate tried.
						if (firstError == null ) {
							firstError = loginError;
						}
						if ((loginError is OpenAccessException && ((OpenAccessException)loginError).HasFatalError() ||
							loginError is System.Net.Sockets.SocketException) ) {
						
							// The connection context is replaced so the next attempt starts on a
							// new network session.
							base.Disconnect();

							ConnectionContext = new DataSourceSession(base.GetOptions(), this);
						} else {
							throw loginError;
						}
                    }
					int retries = base.GetOptions().GetConnectionRetryCount();
					// Runs retry-count times: with count 2 and delay 3 it sleeps 3000 ms, tries,
					// and if that fails sleeps again and tries once more; a count of 0 skips
					// retries.
					while (retries-- != 0) {
						System.Threading.Thread.Sleep(base.GetOptions().GetConnectionRetryDelay()*1000);
						try {
							SessionContext = ConnectionContext.Login(base.GetOptions().GetEnlist(), branded, GetInfoHandler(), this);
						} catch (System.Exception retryError) {
							if ((retryError is OpenAccessException && ((OpenAccessException)retryError).HasFatalError() ||
								retryError is System.Net.Sockets.SocketException) ) {
							
								base.Disconnect();

								ConnectionContext = new DataSourceSession((global::ConnectionPooling.ConnectionSettings)base.GetOptions(), this);
							} else {
								throw retryError;
							}
							// A recoverable failure moves on to the next retry; a successful login
							// falls through to the break below.
							continue;
						}
						break;
					}
					// A successful retry ends the search; no other server is tried.
					if ((SessionContext != null)) {
						break;
					}
					// With load balancing, the least-used server is asked again; getting the same
					// descriptor back means there is no other candidate, so the search stops.
					if( ((global::ConnectionPooling.ConnectionSettings)base.GetOptions()).LoadBalancing ) {
						ServerDescriptor leastUsed = SelectLeastUsedServer();
						if ((leastUsed != descriptor)) {
							descriptor = leastUsed;
							continue;
						}
						break;
					}
					// Without load balancing, walks the alternate servers until none is left.
					descriptor = SelectAlternateServer();
					if ((descriptor == null) ) {
						break;
					}
				}
			}
			// Reached with a null SessionContext only after every candidate failed, so at least
			// one login has set firstError.
			if ((SessionContext == null) ) {
				throw firstError;
			}
			// The brand flag is recorded only after a successful login, so the next open compares
			// against the state actually logged in.
			branded_ = branded;
		}

        /// <summary>
        /// When connection reset is configured, a communication-link failure during the reset gets
        /// one TryReconnect; any other error, or a failed reconnect, propagates. Buffered connect
        /// messages are then replayed in arrival order and discarded, but kept while no connection
        /// owns the session.
        /// </summary>
        internal override void EnlistTransactionCore(System.Transactions.Transaction systemTransaction) {
            OpenAccessConnection connection = this.GetOwningConnection();
			if ((m_options.GetConnectionReset()) ) {
				try {
					this.ResetConnection();
				} catch (OpenAccessException ac) {
					if (ac.Number != ExceptionFactory.CommunicationLinkFailureNumber || !this.TryReconnect())
						throw;
				}
			}
			if ((connectWarnings != null && connection != null) ) {
				for (int i = 0; i < connectWarnings.Count; i++) {
					connection.OnInfoMessage(connectWarnings[i]);
				}
				connectWarnings = null;
			}
		}
		
		/// <summary>
		/// Prepares a session for reuse: drops the cached version and marks it fresh. A user local
		/// transaction left open is rolled back unless a base transaction exists or the session is
		/// already doomed; a failing rollback dooms the session instead of throwing, and leaves
		/// InUserLocalTransaction set.
		/// </summary>
		internal override void Reset() {
			strVersion = null;
			strNormalizedVersion = null;
			fresh = true;
			if ((! base.HasTransaction() ) &&
				(! base.IsDoomed() ) ) {
				try {
					if (InUserLocalTransaction) {
						this.RollbackLocalTransaction();
					}
					InUserLocalTransaction = false;
				} catch (System.Exception) {
					base.SetDoomed(true);
				}
			}
		}
		
		/// <summary>
		/// Closes the server session before the network context. Any exception is traced and
		/// discarded, so closing does not throw, though a failure in the first step skips the
		/// second.
		/// </summary>
		protected override void CloseCore() {
			strVersion = null;
			strNormalizedVersion = null;
			// Close Session
			try {
				if (SessionContext != null) {
					SessionContext.Process(GetInfoHandler());
					SessionContext = null;
				}					
				// Close Connection
				if (ConnectionContext != null)
					ConnectionContext.Process(GetInfoHandler());
			} catch (System.Exception x) {
				global::ConnectionPooling.TraceLog.TraceDiscard(x);
			}
		}

		/// <summary>
		/// Formats the server's 32-bit version as two digits, dot, two digits, dot, four digits,
		/// and caches it until Reset or CloseCore.
		/// </summary>
		internal override string ServerVersion() {
			if ((strVersion == null)) {			
				TypeMapping.Union.Int32 = ConnectionContext.Ssp().GetServerVersion();
				// Bytes are taken from B3 down to B0, so B3 supplies the first two characters.
				byte[] versionBytes = new byte[]{TypeMapping.Union.B3, TypeMapping.Union.B2, TypeMapping.Union.B1, TypeMapping.Union.B0};
				System.Text.StringBuilder builder = new System.Text.StringBuilder("00.00.0000");
				int index = 0;
				foreach (byte by in versionBytes)
				{
					// Each byte gives two characters, its high nibble and then its low nibble
					// added to '0'. Example: bytes 0x09, 0x01, 0x00, 0x25 yield '09', a dot, '01',
					// a dot, '00', '25', that is '09.01.0025'.
					builder[index++] = (char)(((by & 0xF0) >> 4) + (byte)'0');
					builder[index++] = (char)((by & 0x0F) + (byte)'0');
					// Dots go at positions 2 and 5, after the first and second bytes; the last two
					// bytes fill the four trailing characters.
					if (index == 2 || index == 5)
					{
						builder[index++] = '.';
					}
				}
				strVersion = builder.ToString();
			}
			return strVersion;
		}
		
		internal override string DatabaseName() {
			return this.GetCurrentDatabase();
		}
		
		internal override void ChangeDatabase(string databaseName) {
			throw new System.Exception("The method or operation is not implemented.");
		}
		
		internal override string ComputeCacheKey() {
			throw new System.Exception("The method or operation is not implemented.");
		}
		
		/// <summary>
		/// Asks the server once per session object and caches the raw answer; only exactly 1 means
		/// supported. The cache is not cleared by Reset or CloseCore.
		/// </summary>
		internal bool GetQueryTimeoutSupported() {
			if (m_isQueryTimeoutSupported == -1)
				m_isQueryTimeoutSupported = SessionContext.GetIntProperty(ConnectionPropertyId.kRSRVC_PID_SUPPORTSQUERYTIMEOUT, infoHandler_);
			return m_isQueryTimeoutSupported == 1;
		}
		
		#region Accessor Methods
		/// <summary>
		/// ValueKind selects the typed getter; any kind other than String or Integer yields null
		/// without a server call.
		/// </summary>
		internal object GetProperty(ConnectionPropertyId propertyId, ValueKind kind) {
			object value;
			lock (this) {
				if (kind == ValueKind.String) {
					value = SessionContext.GetStringProperty(propertyId, GetInfoHandler());
				} else if (kind == ValueKind.Integer) {
					value = SessionContext.GetIntProperty(propertyId, GetInfoHandler());
				} else {
					value = null;
				}
			}
			return value;
		}
		#endregion Accessor Methods

		// Transactions
        internal OpenAccessTransaction BeginTransaction(OpenAccessConnection connection, System.Data.IsolationLevel level) {
            global::BriveNia.SuiteAnalyticsConnect.OpenAccessTransaction ret;
            // A user local transaction or a base-tracked transaction already in progress forbids
            // starting another.
            if ((this.HasActiveLocalTransaction() ) ) {
                throw global::ConnectionPooling.ExceptionFactory.CreateNoParallelTransactions();
            }
			// The transaction object is created before autocommit is turned off. On a server error
			// the owning connection may reconnect, after which both steps run once more; a second
			// failure goes to HandleException, which can close the connection, and is then
			// rethrown.
			try {
                ret = new OpenAccessTransaction(connection, level);
				this.SetAutoCommit(false);
            } catch (OpenAccessException x) {
				if ((this.GetOwningConnection().TryRecover(x)) ) {
					try {
                        ret = new OpenAccessTransaction(connection, level);
						this.SetAutoCommit(false);
					} catch (OpenAccessException x1) {
						this.GetOwningConnection().HandleException(x1);
						throw;
					}
				} else {
					throw;
				}
            }
            // Reached only on success; the new transaction becomes current and is held weakly.
            this.SetCurrentTransaction(ret);
            return ret;
        }
        #region Accessor Methods

        #region Methods
        /// <summary>
        /// False before a connection context exists; otherwise the context decides.
        /// </summary>
        internal bool IsCancelSupported() {

			if ((ConnectionContext == null) ) {
				return false;
			}
			return ConnectionContext.IsCancelSupported();
		}
		
		/// <summary>
		/// Does not take lock(this), so it is not blocked by a request running on another thread.
		/// </summary>
		internal bool CancelRequest() {
			return GetNetSession().Cancel();
		}

		internal int GetLobLocatorSize() {
			return SessionContext.GetIntProperty(ConnectionPropertyId.kRSRVC_PID_LOBLOCATORSIZE, null);
		}
		
		/// <summary>
		/// Returns the server's quote character only when it is exactly one character; null, empty
		/// or longer values fall back to the double quote.
		/// </summary>
		internal System.Char GetIdentifierQuoteChar() {
			System.String qc = SessionContext.GetStringProperty(ConnectionPropertyId.kRSRVC_PID_IDENTIFIER_QUOTE_CHAR, null);
			if (qc != null && qc.Length == 1) {
				return qc.ToCharArray()[0];
			}
			return '"';
		}
		
		/// <summary>
		/// The raw integer is cast to IdentifierCase2 without a range check.
		/// </summary>
		internal IdentifierCase2 GetIdentifierCase() {
			return (IdentifierCase2) SessionContext.GetIntProperty(ConnectionPropertyId.kRSRVC_PID_IDENTIFIER_CASE, null);
		}
		
		/// <summary>
		/// Reconnects only when no base transaction exists and SuccessfulRead is false: closes and
		/// reopens under lock(this), then raises a Reconnect event. A non-fatal open failure is
		/// traced and swallowed; a fatal one propagates without dooming. Whenever no reconnect
		/// happened, the session is doomed and false returned.
		/// </summary>
		internal bool TryReconnect() {
			bool reset = false;
			if ((! base.HasTransaction() && ! this.SuccessfulRead)) {
				lock (this) {
					this.CloseCore();
					try {
						this.OpenCore();
						this.RaiseSessionEvent(SessionEventKind.Reconnect);
						reset = true;
					} catch (System.Exception x) {
						if ((!global::ConnectionPooling.ExceptionFactory.IsNonFatal(x))) {
							throw;
						}
						global::ConnectionPooling.TraceLog.TraceDiscard(x);
					}
				}
			}
			if ((! reset) ) {
				base.SetDoomed(true);
			}
			return reset;
		}
		
		internal void RaiseSessionEvent(SessionEventKind sessionEvent) {
			// Broadcast to others
			if ((eventHandlers != null) ) {
				// Iterates by index because dead references are removed in place; i-- keeps the
				// next entry from being skipped.
				for (int i = 0; i < eventHandlers.Count; i++) {
					if (eventHandlers[i].IsAlive ) {
						SessionEventHandler handler = (SessionEventHandler) (eventHandlers[i].Target);
						if ( handler != null) {
							handler(this,sessionEvent);
						}
					} else {
						eventHandlers.RemoveAt(i--);
					}
				}
			}
		}
		
		/// <summary>
		/// Sends only the rollback; autocommit is not turned back on here.
		/// </summary>
		private void RollbackLocalTransaction() {
            this.RollbackSession();
		}

        /// <summary>
        /// A transaction whose Connection is null counts as finished: the weak target is cleared so
        /// later calls return null straight away.
        /// </summary>
        internal OpenAccessTransaction GetCurrentTransaction() {
            if ((transaction != null && transaction.IsAlive)) {
				if ((((OpenAccessTransaction) transaction.Target).Connection != null)) {
					return (OpenAccessTransaction) transaction.Target;
				} else {
					transaction.Target = null;
				}
			}
            return null;
        }

        /// <summary>
        /// Reuses one WeakReference per session; passing null clears the current transaction.
        /// </summary>
        internal void SetCurrentTransaction(OpenAccessTransaction current) {
            if ((transaction != null)) {
				transaction.Target = current;
			} else {
                transaction = new System.WeakReference(current);
			}
		}
		
		/// <summary>
		/// True for a transaction started through SetAutoCommit(false) as well as one the base
		/// class tracks.
		/// </summary>
		internal bool HasActiveLocalTransaction() {
			return (this.InUserLocalTransaction || base.HasTransaction());
		}
		
		/// <summary>
		/// Null when the session has no owner or the owner is of another type.
		/// </summary>
		internal OpenAccessConnection GetOwningConnection() {
			return base.GetOwner() as OpenAccessConnection;
		}
		
		/// <summary>
		/// Forgets the transaction locally only; the server's autocommit setting is not touched.
		/// </summary>
		internal void ClearTransactionReference() {
			this.SetCurrentTransaction(null);
			this.InUserLocalTransaction = false;
		}
		
		internal string GetCurrentDatabase() {
			if ((!string.IsNullOrEmpty(currentDatabase)) ) {
				return currentDatabase;
			} else {
				return ((global::ConnectionPooling.ConnectionSettings)(base.GetOptions())).DatabaseName;
			}
		}

		/// <summary>
		/// Reports the descriptor last selected, which after a successful open is the server logged
		/// into.
		/// </summary>
		internal string GetHost() {
			return currentConnectionDescriptor.Host;
		}
		
		internal int GetPort() {
			return currentConnectionDescriptor.Port;
		}
		
		internal string GetServerDataSource() {
			return currentConnectionDescriptor.ServerDataSource;
		}
		
		internal DatabaseType GetBackendType() {
			return backendType_;
		}
		
		/// <summary>
		/// Isolation is read and written as the server's raw integer code, each call under
		/// lock(this).
		/// </summary>
		internal int GetTransactionIsolationOption() {
			lock (this) {
				return SessionContext.GetIntProperty(ConnectionPropertyId.kRSRVC_PID_TXN_ISOLATION_OPTION, null);
			}
		}
		
		internal int GetTransactionIsolation() {
			lock (this) {
				return SessionContext.GetIntProperty(ConnectionPropertyId.kRSRVC_PID_TXN_ISOLATION, null);
			}
		}
		
		internal void SetTransactionIsolation(int isolation) {
			lock (this) {
				SessionContext.SetIntProperty(ConnectionPropertyId.kRSRVC_PID_TXN_ISOLATION, isolation, GetInfoHandler());
			}
		}
		
		/// <summary>
		/// False starts a user local transaction and true ends it.
		/// </summary>
		internal void SetAutoCommit(bool autoCommit) {
			// The flag changes only after the server accepted the property, so a failed request
			// leaves InUserLocalTransaction as it was.
			lock (this) {
				SessionContext.SetIntProperty(ConnectionPropertyId.kRSRVC_PID_AUTOCOMMIT, autoCommit ? 1 : 0, GetInfoHandler());
				InUserLocalTransaction = !autoCommit;
			}
		}

        /// <summary>
        /// Commit and rollback leave autocommit and the current transaction alone;
        /// OpenAccessConnection restores them afterwards.
        /// </summary>
        internal void RollbackSession() {
			lock (this) {
				SessionContext.SendRollback(GetInfoHandler());
			}
		}
		
		/// <summary>
		/// Savepoints are named by the caller's string, passed unchanged to the server.
		/// </summary>
		internal void SetSavepoint(string value) {
			lock (this) {
				SessionContext.SendSetSavepoint(value, GetInfoHandler());
			}
		}
		
		internal void RollbackToSavepoint(string value) {
			lock (this) {
				SessionContext.SendRollbackToSavepoint(value, GetInfoHandler());
			}
		}

		internal void CommitSession() {
			lock (this) {
				SessionContext.SendCommit(true, GetInfoHandler());
			}
		}
		
		/// <summary>
		/// Routes a server error collection to HandleInfoMessage as a single info-message event.
		/// </summary>
		private void ReportErrors(System.Collections.ICollection errors) {
            OpenAccessErrorCollection errorCollection = errors as OpenAccessErrorCollection;
            if (errors != null) {
                this.HandleInfoMessage(new OpenAccessInfoMessageEventArgs(errorCollection));
            }
		}
		
		#endregion Methods
        #endregion Accessor Methods

        #region Enumerations

		/// <summary>
		/// Kinds passed to RaiseSessionEvent; this file raises only Reconnect.
		/// </summary>
		internal enum SessionEventKind {
			Reconnect=0, Rollback=1, Commit=2
		};

        internal delegate void SessionEventHandler(OpenAccessSession session, SessionEventKind sessionEvent);

        #endregion Enumerations

		internal void SetErrorsHandler(ErrorsHandler handler) {
		}

		/// <summary>
		/// Re-checks the reset option and tries a reconnect; the boolean result is ignored here,
		/// but a failed reconnect has already doomed the session.
		/// </summary>
		private void ResetConnection() {
			if (base.GetOptions().GetConnectionReset()) {
				this.TryReconnect();
			}
		}
	}
}
