/*
 * ADO.NET connection that turns a connection string into cached settings and, on Open, acquires a
 * pooled OpenAccessSession from the singleton driver; Close, Dispose or a fatal error releases it.
 * State is Open exactly while session_ is set, and most properties report from the session when
 * open and from the settings or built-in defaults otherwise. Transactions, schema queries and
 * catalog changes lock session_ and delegate to it. Public entry points emit trace enter and exit
 * records when tracing is enabled, and InfoMessage subscribers live in the component's Events
 * list.
 */
using System;

using System.Data;
using System.Data.Common;
using System.Text;

namespace BriveNia.SuiteAnalyticsConnect
{
    public sealed class OpenAccessConnection : DbConnection, ICloneable
    {
        internal const string footprint = "$Revision$";

        /// <summary>
        /// Key object identifying InfoMessage handlers in the Events list.
        /// </summary>
        private static readonly object EventInfoMessage;

        /// <summary>
        /// Set by Open and cleared by assigning ConnectionString; once set, the getter hides
        /// security details unless persist security info is enabled.
        /// </summary>
        private bool previouslyOpened;

        /// <summary>
        /// Settings shared with the driver's cache and with clones; null means no connection string
        /// has been set.
        /// </summary>
        private global::ConnectionPooling.ConnectionSettings connectionOptions;

        private readonly global::App.Security.SuiteDriver sessionFactory;

        private int m_objectID;

        private int s_objectTypeCount;

        /// <summary>
        /// Counts closes, including those forced by fatal errors in HandleException.
        /// </summary>
        internal int CloseCount;

        /// <summary>
        /// Pooled session while open; its presence alone decides State.
        /// </summary>
        internal global::App.Security.OpenAccessSession session_;

        /// <summary>
        /// Runs once per AppDomain: sets process-wide trace and helper assembly settings and
        /// creates the event key before any instance exists.
        /// </summary>
        static OpenAccessConnection()
        {
            global::ConnectionPooling.TraceLog.DefaultTraceFile = "SuiteAnalyticsConnect.txt";
            global::ConnectionPooling.SecurityHelper.AssemblyName = "JalroNia.OpenAccessHelper";
            global::ConnectionPooling.SecurityHelper.AssemblyPublicKeyToken = "9f0928b6ea506bde";
            EventInfoMessage = new object();
        }
        /// <summary>
        /// Handler for <see cref="OpenAccessConnection.InfoMessage"/> event.
        /// </summary>
        public event OpenAccessInfoMessageEventHandler InfoMessage {
            add {
                Events.AddHandler(EventInfoMessage, value);
            }
            remove {
                Events.RemoveHandler(EventInfoMessage, value);
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public OpenAccessConnection()
        {
            m_objectID = System.Threading.Interlocked.Increment(ref s_objectTypeCount);
            sessionFactory = global::App.Security.SuiteDriver.SingletonInstance;
            // Finalization is suppressed, so only Close or Dispose releases the session.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connectionString">The connection string</param>
        public OpenAccessConnection(string connectionString)
            : this()
        {
            // Goes through the setter, so parsing and trace setup happen here and an empty string
            // leaves the connection uninitialised.
            ConnectionString = connectionString;
        }
        /// <summary>
        /// Clone support: shares the source's settings object and starts closed, with
        /// previouslyOpened false.
        /// </summary>
        internal OpenAccessConnection(OpenAccessConnection source): this() {
            connectionOptions = source.connectionOptions;
            sessionFactory = global::App.Security.SuiteDriver.SingletonInstance;
        }
        /// <summary>
        /// Begin a transaction
        /// </summary>
        /// <returns>A new OpenAccessTransaction</returns>
        public OpenAccessTransaction BeginTransaction()
        {
            // Defaults to read committed; DbConnection.BeginTransaction routes to
            // BeginDbTransaction, which adds tracing and the closed check.
            return (OpenAccessTransaction)base.BeginTransaction(IsolationLevel.ReadCommitted);
        }
        /// <summary>
        /// Start a new transaction with the given IsolationLevel.
        /// </summary>
        /// <param name="level">IsolationLevel</param>
        /// <returns>A new OpenAccessTransaction</returns>
        public OpenAccessTransaction BeginTransaction(IsolationLevel level)
        {
            return (OpenAccessTransaction)base.BeginTransaction(level);
        }
        /// <summary>
        /// Call GetSchema with collection name set to MetaDataCollections.
        /// </summary>
        /// <returns>A DataTable with all the MetaDataCollections supported</returns>
        public override DataTable GetSchema()
        {
            return GetSchema(DbMetaDataCollectionNames.MetaDataCollections, null);
        }

        /// <summary>
        /// Call GetSchema with collection name set to specified collection name.
        /// </summary>
        /// <param name="collectionName">The collection name</param>
        /// <returns>A DataTable with the specified collection's metadata information</returns>
        public override DataTable GetSchema(string collectionName)
        {
            return GetSchema(collectionName, null);
        }

        /// <summary>
        /// Get schema information about the specified collection limited by the restriction values.
        /// </summary>
        /// <param name="collectionName">The collection name</param>
        /// <param name="restrictionValues">The restriction values.</param>
        /// <returns>A DataTable with the specified collection's metadata information for matching restriction criteria</returns>
        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            // Nested tracing is suppressed between enter and exit, so only this call and its
            // result table are logged. The lookup runs under the session lock and so needs an open
            // connection.
            int methId = 0;
            if (global::ConnectionPooling.TraceLog.EnableTrace > 0) {
                methId = global::ConnectionPooling.TraceLog.TraceEnter("Connection::GetSchema", this, collectionName, restrictionValues);
                global::ConnectionPooling.TraceLog.SuppressTrace();
            }
            DataTable result = null;
            try {
                lock (session_) {
                    result = session_.GetSchema(this, collectionName, restrictionValues);
                    return result;
                }
            } finally {
                if (global::ConnectionPooling.TraceLog.EnableTrace > 0) {
                    global::ConnectionPooling.TraceLog.ResumeTrace();
                    global::ConnectionPooling.TraceLog.TraceExit("Connection::GetSchema", this, result, methId);
                    global::ConnectionPooling.TraceLog.TraceDataTable(result);
                }
            }
        }

        /// <summary>
        /// Change the current database.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        public override void ChangeDatabase(string databaseName)
        {
            // Needs an open connection and a non-blank name; a whitespace-only name is rejected
            // like an empty one.
            if ((State != ConnectionState.Open) ) {
                throw global::ConnectionPooling.ExceptionFactory.CreateBadConnection();
            }
            if ((databaseName == null || databaseName.Trim().Length == 0) ) {
                throw global::ConnectionPooling.ExceptionFactory.CreateEmptyDatabaseName();
            }
            // Has no effect when the server reports a zero maximum catalog name length.
            this.SetCurrentCatalog(databaseName);
        }

        /// <summary>
        /// Close the connection to the database.
        /// </summary>
        public override void Close()
        {
            // Closing a connection that is already closed only traces, since nothing happens
            // without a session.
            int methId = 0;
            if (global::ConnectionPooling.TraceLog.EnableTrace > 0) {
                methId = global::ConnectionPooling.TraceLog.TraceEnter("Connection::Close", this);
            }
            try {
                if ((session_ != null) ) {
                    // An open local transaction is rolled back and autocommit restored before the
                    // session is released, so the released session carries no open local
                    // transaction.
                    if ((this.GetCurrentTransaction() != null) ) {
                        this.RollbackLocalTransaction();
                        session_.ClearTransactionReference();
                    }
                    sessionFactory.ReleaseConnection(session_);
                    session_ = null;
                    // Interlocked increment so concurrent closes are each counted.
                    System.Threading.Interlocked.Increment(ref CloseCount);
                    OnStateChange(global::ConnectionPooling.SessionBase.StateChangeClosed);
                }
            } finally {
                if (global::ConnectionPooling.TraceLog.EnableTrace > 0) {
                    global::ConnectionPooling.TraceLog.TraceExit("Connection::Close", this, null, methId);
                }
            }
        }
        /// <summary>
        /// Constructs and returns an OpenAccessCommand. 
        /// </summary>
        /// <returns>An OpenAccessCommand</returns>
        public OpenAccessCommand CreateCommand()
        {
            // Same result as CreateDbCommand, but typed and without tracing.
            return new OpenAccessCommand { Connection = this };
        }
        /// <summary>
        /// Open the connection to the database.
        /// </summary>
        public override void Open()
        {
            int methId = 0;
            if (global::ConnectionPooling.TraceLog.EnableTrace > 0) {
                methId = global::ConnectionPooling.TraceLog.TraceEnter("Connection::Open", this);
                global::ConnectionPooling.TraceLog.TraceConnection(this);
            }
            try {
                // Requires a connection string and a closed connection; a second Open without
                // Close throws instead of acquiring another session.
                if ((connectionOptions == null) ) {
                    throw global::ConnectionPooling.ExceptionFactory.CreateConnectionStringNotInitialized();
                }
                if ((session_ != null) ) {
                    throw global::ConnectionPooling.ExceptionFactory.CreateConnectionAlreadyOpen();
                }
                // The session returned by the driver is cast to this driver's session type.
                session_ = (global::App.Security.OpenAccessSession) sessionFactory.AcquireConnection(this, connectionOptions, true);
                // The server version string is pushed into shared type-conversion state each time
                // a connection opens.
                global::App.Resources.TypeConversion.SetServerMajorVersion(session_.ServerVersion());
                // From here on the ConnectionString getter may hide security details.
                previouslyOpened = true;
                OnStateChange(global::ConnectionPooling.SessionBase.StateChangeOpen);
            } finally {
                if (global::ConnectionPooling.TraceLog.EnableTrace > 0) {
                    global::ConnectionPooling.TraceLog.TraceExit("Connection::Open", this, null, methId);
                }
            }
        }
        /// <summary>
        /// Clear all the session descriptors in the connection pool.
        /// </summary>
        public static void ClearAllPools()
        {
            global::App.Security.SuiteDriver.SingletonInstance.ClearAllPools();
        }
        /// <summary>
        /// Remove the session descriptor matching the connection options
        /// the connection was constructed with.
        /// </summary>
        /// <param name="connection">A connection.</param>
        public static void ClearPool(OpenAccessConnection connection)
        {
            // A connection without a connection string has nothing to clear and is ignored.
            global::ConnectionPooling.ConnectionSettings connOptions = connection.connectionOptions;
            if ((connOptions != null) ) {
                global::App.Security.SuiteDriver.SingletonInstance.ClearPool(connOptions);
            }
        }
        /// <summary>
        /// ANSI binding is assumed until a connection string is set.
        /// </summary>
        internal global::ConnectionPooling.BindingMode GetParameterMode() {
            if ((connectionOptions == null) ) {
                return global::ConnectionPooling.BindingMode.ANSI;
            } else {
                return connectionOptions.GetParameterMode();
            }
        }
        #region DataMembers
        /// <summary>
        /// Get or set the database connection string.
        /// </summary>
        public override string ConnectionString {
            // Empty when unset; after an open, security details are omitted unless the settings
            // persist them, and assigning a new string restores the full form.
            get {
                if ((connectionOptions == null) ) {
                    return string.Empty;
                } else {
                    bool hideSecurityInfo = false;
                    if ((previouslyOpened && ! connectionOptions.GetPersistSecurityInfo()) ) {
                        hideSecurityInfo = true;
                    }
                    return connectionOptions.GetConnectionString(hideSecurityInfo);
                }
            }
            set {
                // Only a closed connection may change its string.
                if ((session_ != null) ) {
                    throw global::ConnectionPooling.ExceptionFactory.CreateInvalidConnectionState("ConnectionString", System.Data.ConnectionState.Open);
                }
                if ((global::ConnectionPooling.ExceptionFactory.IsNullOrEmpty(value))) {
                    connectionOptions = null;
                } else {
                    // Parsed settings come from the driver's options cache, and the trace level is
                    // taken from them; assembly details are traced when tracing is on.
                    connectionOptions = (global::ConnectionPooling.ConnectionSettings)sessionFactory.GetCachedOptions(new StringBuilder(value));
                    global::ConnectionPooling.TraceLog.InitializeTraceLevel(connectionOptions);
                    if ((global::ConnectionPooling.TraceLog.EnableTrace > 0) ) {
                       OpenAccessTrace.TraceAssemblyInfo();
                    }
                }
                // Also reached for empty values, which leave the connection uninitialised.
                previouslyOpened = false;
            }
        }
        /// <summary>
        /// Get the server name
        /// </summary>
        public override string DataSource {
            // When open, this is the server the session actually used, which may be an alternate;
            // when closed, the configured data source, or the built-in default with no settings.
            get {
                string sourceName = global::ConnectionPooling.ConnectionSettings.ConnectionDefaults.ServerDataSource;
                if ((session_ != null) ) {
                    return session_.GetServerDataSource();
                } else if ((connectionOptions != null) ) {
                    sourceName = connectionOptions.ServerDataSource;
                }
                return sourceName;
            }
        }
        /// <summary>
        /// Get the server name
        /// </summary>
        public string ServerDataSource {
            // Alias of DataSource, with the same open and closed behaviour.
            get { return DataSource; }
        }
        /// <summary>
        /// Set the application name.
        /// </summary>
        public string ApplicationID {
            set {
                // Only valid while open; the value is sent to the server through the connection
                // context rather than stored, and a closed connection throws.
                if ((session_ != null) ) {					
                    session_.ConnectionContext.SendApplicationIdHash(value, session_.GetInfoHandler());
                    return;
                }
                throw global::ConnectionPooling.ExceptionFactory.CreateBadConnection();
            }
        }
        /// <summary>
        /// Connection timeout.
        /// </summary>
        public override int ConnectionTimeout {
            get {
                if ((connectionOptions == null) ) {
                    // Fifteen seconds when no connection string is set.
                    return 15;
                } else {
                    return connectionOptions.GetConnectionTimeout();
                }
            }
        }
        /// <summary>
        /// Gets the current connection host.
        /// </summary>
        public string Host {
            // Same precedence as DataSource: session when open, then settings, then the default
            // host name.
            get {
                string sourceName = global::ConnectionPooling.ConnectionSettings.ConnectionDefaults.HostName;
                if ((session_ != null) ) {
                    return session_.GetHost();
                } else if ((connectionOptions != null) ) {
                    sourceName = connectionOptions.Host;
                }
                return sourceName;
            }
        }
        /// <summary>
        /// Gets the current connection port.
        /// </summary>
        public int Port {
            get {
                // Same precedence for the port: session, then default when no settings, then
                // settings.
                if ((session_ != null) ) {
                    return session_.GetPort();
                } else if ((connectionOptions == null) ) {
                    return global::ConnectionPooling.ConnectionSettings.ConnectionDefaults.Port;
                } else {
                    return connectionOptions.Port;
                }
            }
        }
        /// <summary>
        /// Gets the current database or the value specified at connection open.
        /// </summary>
        public override string Database {
            // While open, a database set by ChangeDatabase wins over the configured name.
            get {
                string name = string.Empty;
                if ((session_ != null) ) {
                    return session_.GetCurrentDatabase();
                } else if ((connectionOptions != null) ) {
                    name = connectionOptions.DatabaseName;
                }
                return name;
            }
        }
        /// <summary>
        /// Gets the server version string.
        /// </summary>
        public override string ServerVersion {
            get {
                // Unlike most properties, has no closed fallback and throws instead.
                if ((session_ != null) ) {
                    return session_.ServerVersion();
                }
                throw global::ConnectionPooling.ExceptionFactory.CreateBadConnection();
            }
        }
        /// <summary>
        /// Gets the connection state.
        /// </summary>
        public override ConnectionState State {
            get {
                if ((session_ != null) ) {
                    return ConnectionState.Open;
                }
                return ConnectionState.Closed;
            }
        }
        #endregion DataMembers
        #region Internal methods
        internal global::BriveNia.SuiteAnalyticsConnect.OpenAccessTransaction GetCurrentTransaction() {
            if ((session_ == null) ) {
                return null;
            } else {
                return session_.GetCurrentTransaction();
            }
        }
        /// <summary>
        /// Order matters: roll back first, then turn autocommit back on, which clears the session's
        /// local-transaction flag, then drop the transaction reference. A failing rollback leaves
        /// autocommit off.
        /// </summary>
        internal void RollbackLocalTransaction() {
            if ((session_ != null) ) {
                session_.RollbackSession();
                session_.SetAutoCommit(true);
                session_.SetCurrentTransaction(null);
            }
        }
        /// <summary>
        /// Same as RollbackLocalTransaction, but commits instead of rolling back.
        /// </summary>
        internal void CommitLocalTransaction() {
            // A failing commit leaves autocommit off and the transaction still current.
            if ((session_ != null) ) {
                session_.CommitSession();
                session_.SetAutoCommit(true);
                session_.SetCurrentTransaction(null);
            }
        }
        /// <summary>
        /// Only fatal errors act: the session is doomed, handed back to the driver, and the
        /// connection becomes closed even if the release throws. Non-fatal errors leave the
        /// connection open.
        /// </summary>
        internal void HandleException(OpenAccessException exception) {
            if ((exception.HasFatalError() && session_ != null) ) {
                session_.SetDoomed(true);
                try {
                    sessionFactory.ReleaseConnection(session_);
                } catch (System.Exception en) {
                    global::ConnectionPooling.TraceLog.TraceDiscard(en);
                }
                session_ = null;
                System.Threading.Interlocked.Increment(ref CloseCount);
                OnStateChange(global::ConnectionPooling.SessionBase.StateChangeClosed);
            }
        }
        /// <summary>
        /// Tries a reconnect only for a fatal error on an open connection; otherwise, or when
        /// reconnecting fails, falls back to HandleException. True means the session is usable
        /// again.
        /// </summary>
        internal bool TryRecover(OpenAccessException exception) {
            bool reset = false;
            if ((exception.HasFatalError() && session_ != null) ) {
                reset = session_.TryReconnect();
            }
            if ((!reset) ) {
                this.HandleException(exception);
            }
            return reset;
        }
        internal int GetMaxCatalogNameLength() {
            // Reads straight from the server session without taking the session lock.
            return session_.SessionContext.GetIntProperty((global::App.Core.ConnectionPropertyId.kRSRVC_PID_MAX_CATALOG_NAME_LEN), null);
        }
        internal void OnInfoMessage(OpenAccessInfoMessageEventArgs args) {
            // The Events entry is null when nobody has subscribed.
            OpenAccessInfoMessageEventHandler eventHandler = (OpenAccessInfoMessageEventHandler)(Events[OpenAccessConnection.EventInfoMessage]);
            if ((eventHandler != null) ) {
                eventHandler(this, args);
            }
        }
        #endregion Internal methods

        #region DbConnection methods

        protected override void Dispose(bool disposing)
        {
            // After disposal the settings are gone, so ConnectionString reads empty and Open
            // throws until a new string is set.
            if ((disposing)) {
                this.Close();
                connectionOptions = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Constructs and returns a DbCommand.
        /// </summary>
        /// <returns>An OpenAccessCommand</returns>
        protected override DbCommand CreateDbCommand()
        {
            int methId = 0;
            if (global::ConnectionPooling.TraceLog.EnableTrace > 0) {
                methId = global::ConnectionPooling.TraceLog.TraceEnter("Connection::CreateCommand", this);
            }
            OpenAccessCommand command = null;
            try {
                command = new OpenAccessCommand();
                command.Connection = this;
            } finally {
                if (global::ConnectionPooling.TraceLog.EnableTrace > 0) {
                    global::ConnectionPooling.TraceLog.TraceExit("Connection::CreateCommand", this, command, methId);
                }
            }
            return command;
        }

        /// <summary>
        /// Start a new transaction with specified isolation level.
        /// </summary>
        /// <param name="isolationLevel">The Isolation Level for the new transaction.</param>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // A closed connection throws; otherwise the session builds the transaction under its
            // lock.
            int methId = 0;
            DbTransaction result = null;
            if (global::ConnectionPooling.TraceLog.EnableTrace > 0) {
                methId = global::ConnectionPooling.TraceLog.TraceEnter("Connection::BeginTransaction", this);
            }
            try {
                if ((session_ == null) ) {
                    throw global::ConnectionPooling.ExceptionFactory.CreateBadConnection();
                }
                lock (session_) {
                    result = session_.BeginTransaction(this, isolationLevel);
                    return result;
                }
            } finally {
                if (global::ConnectionPooling.TraceLog.EnableTrace > 0) {
                    global::ConnectionPooling.TraceLog.TraceExit("Connection::BeginTransaction", this, result, methId);
                }
            }
        }

        #endregion DbConnection methods
        #region Private methods
        private void SetCurrentCatalog(string databaseName) {
            // A zero maximum catalog name length means no catalog support, and the change is
            // skipped silently; otherwise the server property is set first and the local name
            // recorded only after that succeeds.
            if ((GetMaxCatalogNameLength() != 0) ) {
                lock (session_) {
                    session_.SessionContext.SetStringProperty((global::App.Core.ConnectionPropertyId.kRSRVC_PID_CURRENT_CATALOG), databaseName, session_.GetInfoHandler());
                    session_.currentDatabase = databaseName;
                }
            }
        }
       #endregion Private methods

        #region ICloneable implementation
        /// <summary>
        /// Clone method
        /// </summary>
        /// <returns>Clone of this connection object.</returns>
        Object ICloneable.Clone()
        {
            int methId = 0;
            if (global::ConnectionPooling.TraceLog.EnableTrace > 0) {
                methId = global::ConnectionPooling.TraceLog.TraceEnter("Connection::Clone", this);
            }
            OpenAccessConnection myClone = null;
            try {
                // The clone shares the settings but is closed and has no session.
                myClone = new OpenAccessConnection(this);
            } finally {
                if (global::ConnectionPooling.TraceLog.EnableTrace > 0) {
                    global::ConnectionPooling.TraceLog.TraceExit("Connection::Clone", this, myClone, methId);
                }
            }
            return myClone;
        }
        #endregion // ICloneable Members

        /// <summary>
        /// ID of the server session for this connection.
        /// </summary>
        public int SessionId {
            get {
                // Zero when closed; otherwise the pooled session's Id.
                if ((session_ != null) ) {
                    return session_.Id;
                } else {
                    return 0;
                }
            }
        }
    }
}
