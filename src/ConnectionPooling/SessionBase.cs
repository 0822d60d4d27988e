namespace ConnectionPooling
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Permissions;
    using System.Transactions;



    /// <summary>
    /// Represents a connection to a DataSource.
    /// </summary>
    
    internal abstract class SessionBase {
        internal const string footprint = "$Revision$";

        private readonly ConnectionPoolManager m_sessionFactory;
        private SessionPool m_sessionPool;

        private DateTime m_startTime;
        private bool m_isDoomed;
        private Transaction m_enlistedTransaction;

        protected ConnectionStringBuilderBase m_options;
        private bool m_connecting;
        internal int Id;
        private List<WeakReference> m_readerList;
        private bool m_closingOpenReaders;

        private WeakReference m_owningObject;

        /// <summary>
        /// This is the event argument passed to the StateChange callback when the
        /// state of the connection changes from open to closed.
        /// </summary>
        internal static readonly StateChangeEventArgs StateChangeClosed = new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed);

        /// <summary>
        /// This is the event argument passed to the StateChange callback when the
        /// state of the connection changes from closed to open.
        /// </summary>
        internal static readonly StateChangeEventArgs StateChangeOpen = new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open);

        protected abstract void OpenCore();

        internal abstract void EnlistTransactionCore(Transaction transaction);

        internal abstract void Reset();

        protected abstract void CloseCore();

        internal abstract string ServerVersion();

        internal abstract string DatabaseName();

        internal abstract void ChangeDatabase(string databaseName);

        internal abstract string ComputeCacheKey();

        protected SessionBase(ConnectionPoolManager sessionFactory, ConnectionStringBuilderBase options, int id) {
            m_sessionFactory = sessionFactory;
            // UTC keeps the age free of local clock shifts.
            m_startTime = DateTime.UtcNow;
            m_options = options;
            // The owner reference is created once with no target and reused by SetOwner, so
            // IsOwnerAlive is false until an owner is set.
            m_owningObject = new WeakReference(null, false);
            m_readerList = new List<WeakReference>();
            Id = id;
        }

        internal SessionPool GetSessionPool() {
            return m_sessionPool;
        }

        internal void SetSessionPool(SessionPool sessionPool) {
            m_sessionPool = sessionPool;
        }

        internal ConnectionStringBuilderBase GetOptions() {
            return m_options;
        }

        internal void RegisterReader(DbDataReader reader) {
            WeakReference w = new WeakReference(reader);
            // A weak reference lets readers that were never closed be collected. Dead entries are
            // skipped when open readers are closed.
            m_readerList.Add(w);
        }

        internal void UnregisterReader(DbDataReader reader) {
            foreach (WeakReference z in m_readerList) {
                if (z.IsAlive && z.Target == reader) {
                    // Removing while enumerating is allowed here only because the method returns
                    // at once, so the enumerator is never advanced again.
                    m_readerList.Remove(z);
                    return;
                }
            }
        }

        /// <summary>
        /// Indicates if the connection is in the proccess of closing all readers for the connection.
        /// </summary>
        internal bool IsClosingReaders() {
            return m_closingOpenReaders;
        }

        /// <summary>
        /// Closes any open readers.
        /// </summary>
        internal void CloseOpenReaders() {
            // The flag lets callers tell a close made by this sweep from one made by user code.
            // The finally block resets it even when an exception escapes.
            m_closingOpenReaders = true;
            try {
                while (m_readerList.Count > 0) {
                    WeakReference w = m_readerList[0];

                    if (w.IsAlive) {

                        try {
                            DbDataReader z = (DbDataReader)w.Target;

                            if (TraceLog.EnableTrace > 0) {
                                TraceLog.SuppressTrace();
                            }

                            z.Close();

                            if (TraceLog.EnableTrace > 0) {
                                TraceLog.ResumeTrace();
                            }
                        }
                        catch (Exception aa) {
                            // A failing reader does not stop the rest from being closed.
                            TraceLog.TraceDiscard(aa);
                        }
                    }
                    // The head entry is always removed, even when it is dead or its Close threw.
                    // Each pass shrinks the list, so the loop ends.
                    m_readerList.RemoveAt(0);
                }
            }
            finally {
                m_closingOpenReaders = false;
            }
        }

        /// <summary>
        /// Indicates the "owner" of the connection. An owner is another
        /// object (such as a command) that is using this connection or has 
        /// opened a reader on the command.
        /// </summary>
        internal bool IsOwnerAlive() {
            return m_owningObject.IsAlive;
        }

        /// <summary>
        /// Indicates the "owner" of the connection. An owner is another
        /// object (such as a command) that is using this connection or has 
        /// opened a reader on the command.
        /// </summary>
        internal object GetOwner() {
            return m_owningObject.Target;
        }

        /// <summary>
        /// Sets up weak reference to the owner object so that one object can 
        /// find out if another object is "using" it.
        /// </summary>
        internal void SetOwner(object owner) {
            m_owningObject.Target = owner;
        }

        /// <summary>
        /// The time the connection was opened.
        /// </summary>
        internal DateTime GetStartTime() { return m_startTime; }

        /// <summary>
        /// The number of seconds the connection has been open.
        /// </summary>
        internal int GetAgeSeconds() {
            TimeSpan lifeTime = DateTime.UtcNow.Subtract(m_startTime);
            // The cast truncates, so an age of 90.7 seconds reports 90.
            return (int)lifeTime.TotalSeconds;
        }

        /// <summary>
        /// True if this connection is doomed (will be disconnected at the end of 
        /// next use) and cannot be used for future executions.
        /// At this point, we've delayed closing the connection until the last
        /// reader is closed.  However, we can't return a doomed connection to the
        /// pool because we may be in an exception path, in which case the
        /// readers are never closed properly.  By recording the doomed bit
        /// here, we can avoid leaking connections in that case.
        /// </summary>
        internal bool IsDoomed() {
            return m_isDoomed;
        }

        /// <summary>
        /// See IsDoomed()
        /// </summary>
        internal void SetDoomed(bool doomed) {
            m_isDoomed = doomed;
        }

        /// <summary>
        /// True while a connection attempt to the DataSource is in progress.
        /// </summary>
        protected bool IsConnecting() {
            return m_connecting;
        }

        /// <summary>
        /// Tell the Driver to physically disconnect from the DataSource.
        /// </summary>
        internal void Disconnect() {
            // Connection counters are touched only on Windows. The decrement comes before
            // CloseCore, so it happens even if closing throws.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                m_sessionFactory.GetCounters().CurrentNumberOfConnections.Decrement();
            }
            CloseCore();
        }

        /// <summary>
        /// Tell the Driver to connect to the DataSource.
        /// </summary>
        internal void Connect() {
            m_connecting = true;
            try {
                // If OpenCore throws, the connecting flag is still reset and the counter is never
                // incremented.
                OpenCore();
            }
            finally { m_connecting = false; }
            // The counter is incremented only after a successful open, which matches the decrement
            // done on close.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                m_sessionFactory.GetCounters().CurrentNumberOfConnections.Increment();
            }
        }

        /// <summary>
        /// Tell the Driver to return information about the specified 
        /// collection.
        /// </summary>
        internal DataTable GetSchema(DbConnection connection, string collectionName, string[] restrictionValues) {
            // The metadata factory is obtained per call from the session factory, for this
            // session.
            return m_sessionFactory.GetMetaDataFactory(this).GetSchema(collectionName, restrictionValues, connection, this);
        }

        
        internal bool HasTransaction() {
            return !(m_enlistedTransaction == null);
        }

       
        internal Transaction GetTransaction() {
            return m_enlistedTransaction; 
        }

        
        internal void SetTransaction(Transaction transaction) {

            // If the supplied transaction is different from the
            // one we remember, then we need to do some work.
            if ((null == m_enlistedTransaction && null != transaction) ||
                (null != m_enlistedTransaction && !m_enlistedTransaction.Equals(transaction)))
            {
                Transaction oldTransaction = null;
                Transaction newTransaction = null;
                try
                {
                    // A clone is stored rather than the caller's object, so disposing the stored
                    // copy later never disposes the caller's instance.
                    if (null != transaction) newTransaction = transaction.Clone();
                    lock (this)
                    {
                        oldTransaction = m_enlistedTransaction;
                        m_enlistedTransaction = newTransaction;
                        // Both later steps use the clone from here on, so the completion handler
                        // is attached to the stored instance.
                        transaction = newTransaction;
                        // Clearing this marks the clone as handed over. If Clone or the swap
                        // throws first, the finally block disposes the orphaned clone.
                        newTransaction = null;
                    }
                }
                finally
                {
                    if (null != oldTransaction)
                    {
                        // The previous enlistment is always disposed, whether or not the swap
                        // succeeded.
                        oldTransaction.Dispose();
                    }
                    if (null != newTransaction)
                    {
                        newTransaction.Dispose();
                    }
                }

                // A null argument just drops the old enlistment. No map entry or handler is added.
                if (null != transaction)
                {
                    GetTransactionSessionMap().EnsureTransactionEntry(transaction);
                    transaction.TransactionCompleted += this.OnTransactionCompleted;
                }
            }
        }

        private void OnTransactionCompleted(object sender, TransactionEventArgs e)
        {
            // Locks on the same object as the swap in SetTransaction, so completion cannot
            // interleave with a re-enlistment.
            lock (this)
            {
                if (TraceLog.EnableTrace > 0)
                    TraceLog.WriteLine("Recieved transaction completed event");

                Transaction transaction = e.Transaction;
                // The field's clone is disposed and cleared before release when it holds the
                // completed transaction, so HasTransaction is already false while the subclass and
                // the map are updated.
                if (null != m_enlistedTransaction && m_enlistedTransaction.Equals(transaction))
                {
                    m_enlistedTransaction.Dispose();
                    m_enlistedTransaction = null;
                }

                ReleaseTransaction(transaction);

                // Uses the completed transaction, which the field may no longer hold.
                GetTransactionSessionMap().RemoveSessionForTransaction(transaction, this);
                
            }
        }
        

        private TransactionSessionMap GetTransactionSessionMap() {
            TransactionSessionMap sessionList;
            // Pooled sessions are tracked in their pool's transacted map. Sessions without a pool
            // go in the factory-wide map, so both paths in this class reach the same map.
            if (m_sessionPool != null)
            {
                sessionList = m_sessionPool.TransactedPool();
            }
            else
            {
                sessionList = m_sessionFactory.GetUnpooledTransactedSessions();
            }
            return sessionList;
        }

        /// <summary>
        /// Releases the session from the completed transaction.
        /// Overridden by the driver-specific connection subclasses.
        /// </summary> 
        protected virtual void ReleaseTransaction(Transaction transaction) { }
    }
}
