namespace ConnectionPooling {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Transactions;
    using MiviTra.Common;

    /// <summary>
    /// Pools server sessions for one set of connection options and one identity; sessions bound to
    /// a transaction are parked in a separate map keyed by transaction.
    /// </summary>
    internal class SessionPool {
        internal const string footprint = "$Revision$";

        /// <summary>
        /// Counts every live session created by this pool, pooled or in use; it is checked against
        /// the maximum pool size and must be decremented whenever a session is destroyed.
        /// </summary>
        private int m_sessionsCreated;
        private bool m_waiting = false;

        private readonly ConnectionStringBuilderBase m_connectionOptions;
        private readonly ClientIdentity m_identity;
        private readonly ConnectionPoolManager m_sessionFactory;
        private readonly CommonCounters m_counters;
        private readonly List <SessionBase> m_sessionList;
        private readonly TransactionSessionMap m_transactedSessionPool;
        private readonly List <SessionBase> m_inUseList;

        internal SessionPool(ConnectionStringBuilderBase connectionOptions, ClientIdentity identity, ConnectionPoolManager sessionFactory) {
            this.m_connectionOptions = connectionOptions;
            this.m_identity = identity;
            this.m_sessionFactory = sessionFactory;
            // Performance counters exist only on Windows; elsewhere m_counters stays null, so
            // every counter update below must keep the same platform check.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                this.m_counters = sessionFactory.GetCounters();
            } else {
                this.m_counters = null;
            }

            this.m_sessionList = new List <SessionBase>(this.GetMaxPoolSize());
            this.m_transactedSessionPool = new TransactionSessionMap(this);
            this.m_inUseList = new List <SessionBase>(this.GetMaxPoolSize());
        }

        #region Public methods

        /// <summary>
        /// Collects sessions abandoned by dead owners, then destroys doomed or expired idle
        /// sessions while more than the minimum pool size exists; always returns 0.
        /// </summary>
        internal int ShrinkPool() {
            this.ReclaimIdleSessions();

            // A load-balance timeout of 0 means sessions never expire by age.
            if (this.GetLoadBalanceTimeout() == 0) {
                // No session expiring, we just have to return ...
                return 0;
            }

            if (this.m_waiting) {
                // Do not shrink the pool while a caller is waiting for a session.
                return 0;
            }

            lock (this) {
                // Removes one session per pass, because the list cannot change while the foreach
                // runs; it stops early when no idle session qualifies.
                while (this.m_sessionsCreated > this.GetMinPoolSize()) {
                    SessionBase expiredSession = null;

                    // Check all sessions in the pool ...
                    foreach (SessionBase session in this.m_sessionList) {
                        if (session.IsDoomed()) {
                            // The session is doomed.
                            expiredSession = session;
                            break;
                        } else if (session.GetAgeSeconds() >= this.GetLoadBalanceTimeout()) {
                            // The session expired.
                            expiredSession = session;
                            break;
                        }
                    }

                    if (expiredSession == null) {
                        // Nothing to do ...
                        return 0;
                    }

                    this.m_sessionList.Remove(expiredSession);
                    this.m_sessionsCreated--;
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                        this.m_counters.CurrentNumberOfPooledConnections.Decrement();
                    }

                    // The destroyed session is disconnected only after it has left the list and the
                    // count.
                    expiredSession.Disconnect();
                }
            }

            return 0;
        }

        /// <summary>
        /// Indicates whether this pool is exactly compatible with the provided parameters.
        /// </summary>
        /// <param name="connectionOptions">The connection options to match.</param>
        /// <param name="identity">The identity the pooled sessions were opened with.</param>
        internal bool MatchesOptionsAndIdentity(ConnectionStringBuilderBase connectionOptions, ClientIdentity identity) {
            // Matching is by reference, so equal but separate option or identity objects never
            // share a pool.
            if (ReferenceEquals(this.m_connectionOptions, connectionOptions) == true &&
                ReferenceEquals(identity, this.m_identity) == true) {
                return true;
            }

            return false;
        }

        internal bool MatchesOptions(ConnectionStringBuilderBase connectionOptions) {
            if (ReferenceEquals(this.m_connectionOptions, connectionOptions) == true) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Requests a connection to the back-end.
        /// </summary>
        /// <param name="transaction">An optional transaction to which the connection should belong.</param>
        internal SessionBase AcquireSession(Transaction transaction) {
            SessionBase availableSession = null;
            Int32 waitTime = 0;
            Int64 timeout;
            // The connection timeout is in seconds; example: 15 gives 15000 ms. A timeout of 0
            // means wait forever.
            timeout = ((Int64)this.GetConnectionTimeout()) * 1000;

            while (availableSession == null) {
                lock (this) {
                    // Cleared on every pass and set again only while the pool is full, so
                    // ShrinkPool skips shrinking only while a caller is really waiting.
                    this.m_waiting = false;
                    if (transaction != null) {
                        availableSession = this.m_transactedSessionPool.TakeSessionForTransaction(transaction);
                        if (availableSession != null) {
                            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                                this.m_counters.CurrentNumberOfPooledConnections.Decrement();
                            }
                        }
                    }

                    if (availableSession == null) {
                        // Is there any session in the pool ?
                        availableSession = this.DequeuePooledSession();
                        if (TraceLog.EnableTrace > 0) {
                            TraceLog.WriteLine("POOL: Found a pooled connection\r\n", Array.Empty<object>());
                            TraceLog.WriteLine("POOL: Current status: " + this.PooledSessionCount().ToString() + " pools.\r\n", Array.Empty<object>());
                        }
                    }

                    if (availableSession == null) {
                        if (this.m_sessionsCreated < this.GetMaxPoolSize()) {
                            // A new session has to be created ...
                            availableSession = this.m_sessionFactory.OpenConnection(this.m_connectionOptions, this.m_identity);
                            availableSession.SetSessionPool(this);
                            this.m_sessionsCreated++;
                            if (TraceLog.EnableTrace > 0) {
                                TraceLog.WriteLine("POOL: No pooled connection found. Creating a new session.\r\n", Array.Empty<object>());
                                TraceLog.WriteLine("POOL: Current status: " + this.PooledSessionCount().ToString() + " pools.\r\n", Array.Empty<object>());
                            }
                        } else {
                            // timeout check ...
                            if (timeout > 0 && waitTime >= timeout) {
                                // No more connections ...
                                throw ExceptionFactory.CreateConnectionPoolTimeout();
                            } else {
                                // We reach the maximum size of the pool,
                                // we have to wait for another connection to become available ...
                                this.m_waiting = true;
                            }
                        }
                    }

                    if (availableSession != null) {
                        // Keep trace of this pool ...
                        availableSession.SetOwner(this);
                        // Sessions handed out are tracked so that ones whose owner has died can be
                        // reclaimed.
                        this.m_inUseList.Add(availableSession);
                    }
                }

                if (availableSession == null) {
                    // Time is counted only for passes that reclaim nothing and sleep 500 ms, so a
                    // 15 s timeout allows about 30 sleeps; a pass that reclaims a session retries
                    // at once.
                    if (this.ReclaimIdleSessions() == false) {
                        Thread.Sleep(500);
                        waitTime = waitTime + 500;
                    }
                }
            }

            return availableSession;
        }

        /// <summary>
        /// Unlike ReturnSession, this also drops the session from the in-use list; both must run
        /// with the pool lock so the lists stay consistent.
        /// </summary>
        internal Boolean ReleaseSession(SessionBase session) {
            Boolean pooled;
            lock (this) {
                this.m_inUseList.Remove(session);
                pooled = this.PoolSession(session);
            }

            if (pooled == true && RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                this.m_counters.CurrentNumberOfPooledConnections.Increment();
                this.m_counters.PeakNumberOfPooledConnections.RaiseTo(this.m_counters.CurrentNumberOfPooledConnections);
            }

            return pooled;
        }

        internal void ReturnSession(SessionBase session) {
            Boolean pooled;
            lock (this) {
                pooled = this.PoolSession(session);
            }

            if (pooled == true && RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                this.m_counters.CurrentNumberOfPooledConnections.Increment();
                this.m_counters.PeakNumberOfPooledConnections.RaiseTo(this.m_counters.CurrentNumberOfPooledConnections);
            }
        }
        #endregion Public methods

        /// <summary>
        /// Gives callers the transaction map so they can register or remove transaction entries.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        internal TransactionSessionMap TransactedPool() {
            return this.m_transactedSessionPool;
        }

        /// <summary>
        /// Dooms the sessions in use and removes all pooled sessions.
        /// </summary>
        internal void DestroyAllSessions() {
            // Sessions in use are only marked doomed here; they are destroyed when they come back
            // through PoolSession.
            List<SessionBase> removedSessions = new List <SessionBase>();

            lock (this) {
                foreach (SessionBase session in this.m_inUseList) {
                    session.SetDoomed(true);
                }

                foreach (SessionBase session in this.m_sessionList) {
                    this.m_sessionsCreated--;
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                        this.m_counters.CurrentNumberOfPooledConnections.Decrement();
                    }

                    removedSessions.Add(session);
                }

                this.m_sessionList.Clear();
            }

            // Idle sessions are disconnected outside the pool lock, after the list has been cleared.
            foreach (SessionBase session in removedSessions) {
                session.Disconnect();
            }

            this.ReclaimIdleSessions();
        }

        /// <summary>
        /// Return 'true' if at least one connection has been pooled.
        /// </summary>
        private Boolean ReclaimIdleSessions() {
            Boolean hasUnpooled = false;

            SessionBase session;
            do {
                session = null;
                lock (this) {
                    session = this.TakeReleasedSession();
                }

                if (session != null) {
                    session.Reset();
                    this.ReturnSession(session);
                    hasUnpooled = true;
                }
            } while (session != null);

            return hasUnpooled;
        }

        /// <summary>
        /// Must be called with the pool locked. A session locked by another thread is skipped
        /// rather than waited for, and the loop breaks right after Remove, so the list is never
        /// changed while it is being enumerated.
        /// </summary>
        private SessionBase TakeReleasedSession() {
            SessionBase session = null;

            foreach (SessionBase aSession in this.m_inUseList) {
                Boolean lockTaken = false;

                try {
                    lockTaken = Monitor.TryEnter(aSession);

                    if (lockTaken && !aSession.IsOwnerAlive()) {
                        session = aSession;
                        this.m_inUseList.Remove(aSession);
                        break;
                    }
                } finally {
                    if (lockTaken) {
                        Monitor.Exit(aSession);
                    }
                }
            }

            return session;
        }

        /// <summary>
        /// Puts a session back into the pool and returns 'true' if it was possible to return the session into the pool.
        /// </summary>
        private Boolean PoolSession(SessionBase session) {
            if (session.GetTransaction() != null) {
                // If the transaction has no entry in the map, the session is not stored anywhere,
                // yet true is still returned.
                this.m_transactedSessionPool.StoreSessionForTransaction(session.GetTransaction(), session);
            } else {
                if (session.IsDoomed()) {
                    // Session is doomed
                    session.Disconnect();
                    this.m_sessionsCreated--;
                    return false;
                }

                this.m_sessionList.Add(session);
            }

            session.SetSessionPool(this);

            return true;
        }

       /// <summary>
       /// Opens the minimum number of sessions at once; the pool lock is taken again inside
       /// ReturnSession, which works because Monitor locks are reentrant.
       /// </summary>
       internal void FillPool() {
            lock (this) {
                Int32 poolSize = this.GetMinPoolSize();
                for (Int32 index = 0; index < poolSize; index++) {
                    SessionBase newSession = this.m_sessionFactory.OpenConnection(this.m_connectionOptions, this.m_identity);
                    this.m_sessionsCreated++;
                    this.ReturnSession(newSession);
                }
            }
        }

        /// <summary>
        /// Returns an existing connection, connection will have been dequeued from the pool.
        /// </summary>
        private SessionBase DequeuePooledSession() {
            SessionBase session;
            while (true) {
                if (this.m_sessionList.Count == 0) {
                    // No session in the pool ...
                    return null;
                }

                session = this.m_sessionList[0];
                this.m_sessionList.Remove(session);
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                    this.m_counters.CurrentNumberOfPooledConnections.Decrement();
                }

                if (session.IsDoomed()) {
                    // Session is doomed
                    session.Disconnect();
                    this.m_sessionsCreated--;
                    continue;
                }

                break;
            }

            return session;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal Int32 PooledSessionCount() {
            return this.m_sessionList.Count;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private Int32 GetLoadBalanceTimeout() {
            return this.m_connectionOptions.GetLoadBalanceTimeout();
        }

        [System.Runtime.CompilerServices.SpecialName]
        private Int32 GetMaxPoolSize() {
            return this.m_connectionOptions.GetMaxPoolSize();
        }

        [System.Runtime.CompilerServices.SpecialName]
        private Int32 GetMinPoolSize() {
            return this.m_connectionOptions.GetMinPoolSize();
        }

        [System.Runtime.CompilerServices.SpecialName]
        private Int32 GetConnectionTimeout() {
            return this.m_connectionOptions.GetConnectionTimeout();
        }
    }

    /// <summary>
    /// Maps each transaction to a list of parked sessions; each list has its own lock, and the map
    /// lock is taken only to add or remove an entry.
    /// </summary>
    internal class TransactionSessionMap : Hashtable {
        internal const string footprint = "$Revision$";

        private SessionPool m_owningPool;

        internal TransactionSessionMap(SessionPool owningPool) {
            this.m_owningPool = owningPool;
        }

        /// <summary>
        /// Get a session for the given transaction from the pool.
        /// </summary>
        /// <returns>A session that was created with this transaction; or null.</returns>
        internal SessionBase TakeSessionForTransaction(Transaction transaction) {
            SessionBase temp = null;
            List <SessionBase> transactedSessionList = (List <SessionBase>)this[transaction];
            if (transactedSessionList != null) {
                lock (transactedSessionList) {
                    Int32 index = transactedSessionList.Count - 1;
                    if (index >= 0) {
                        temp = transactedSessionList[index];
                        transactedSessionList.RemoveAt(index);
                    }
                }
            }

            return temp;
        }

        /// <summary>
        /// Put a session into the transaction pool.
        /// </summary>
        internal void StoreSessionForTransaction(Transaction transaction, SessionBase session) {
            List<SessionBase> transactedSessionList = (List<SessionBase>)this[transaction];
            if (transactedSessionList != null) {
                lock (transactedSessionList) {
                    transactedSessionList.Add(session);
                }
            }
        }

        /// <summary>
        /// Add a list of sessions created for a given transaction.
        /// </summary>
        /// <param name="transaction">The transaction to be used as a key for this list.</param>
        internal void EnsureTransactionEntry(Transaction transaction) {
            List <SessionBase> transactedSessionList = (List <SessionBase>)this[transaction];
            if (transactedSessionList == null) {
                Transaction clone = null;
                transactedSessionList = new List <SessionBase>(2);
                try {
                    // A clone is stored as the key so the entry does not depend on the caller's
                    // instance; lookups with the original transaction rely on the two comparing as
                    // equal.
                    clone = transaction.Clone();
                    lock (this) {
                        // Another thread may be looking for same transaction
                        if ((List <SessionBase>)this[transaction] == null) {
                            this.Add(clone, transactedSessionList);
                            clone = null;
                        }
                    }
                } finally {
                    // The clone is disposed if another thread added the entry first or if Add
                    // threw.
                    if (clone != null) {
                        clone.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the given session from the transaction pool and hands it back to the owning pool.
        /// </summary>
        /// <param name="transaction">The transaction to which the transacted session is usually bound.</param>
        /// <param name="session">The session that should be removed.</param>
        internal void RemoveSessionForTransaction(Transaction transaction, SessionBase session) {
            // Find pool for this transaction.
            List <SessionBase> transactedSessionList = (List <SessionBase>)this[transaction];
            int index = -1;

            if (transactedSessionList != null) {
                lock (transactedSessionList) {
                    // Delete session
                    index = transactedSessionList.IndexOf(session);
                    if (index >= 0) {
                        transactedSessionList.RemoveAt(index);
                    }

                    // Check if this is the last session in the pool.
                    if (transactedSessionList.Count <= 0) {
                        // Remove the entire pool and prevent new transacted sessions from being created.
                        lock (this) {
                            Transaction storedKey = null;
                            foreach (object key in this.Keys) {
                                if (transaction.Equals(key)) {
                                    storedKey = (Transaction)key;
                                    break;
                                }
                            }

                            this.Remove(transaction);
                            if (storedKey != null) {
                                storedKey.Dispose();
                            }
                        }
                    }
                }
            }

            // The session is handed back only if it was found in the list, so a session removed
            // twice is not returned twice.
            if (index >= 0) {
                if (this.m_owningPool != null) {
                    this.m_owningPool.ReturnSession(session);
                } else {
                    // Without an owning pool the session is disconnected instead of being pooled.
                    session.Disconnect();
                }
            }
        }
    }
}
