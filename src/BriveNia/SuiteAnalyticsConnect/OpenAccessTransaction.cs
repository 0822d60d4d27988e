using System;
using System.Data;
using System.Data.Common;
using App.Resources;
using ConnectionPooling;

namespace BriveNia.SuiteAnalyticsConnect
{
    /// <summary>
    /// Summary description for OpenAccessTransaction.
    /// </summary>
    public sealed class OpenAccessTransaction : DbTransaction
    {

        /// <summary>
        /// Isolation is applied to the session when the transaction is created, not at commit.
        /// </summary>
        internal const string footprint = "$Revision$";

        private OpenAccessConnection connection;
        private int connectionCloseCount;
        private IsolationLevel isolationLevel = IsolationLevel.ReadCommitted;

        internal OpenAccessTransaction(OpenAccessConnection connection, IsolationLevel isolationLevel)
        {
            this.connection = connection;
            // Records the connection's close count so that CheckIfOpen can detect a close or
            // reopen after this point.
            connectionCloseCount = connection.CloseCount;
            this.isolationLevel = isolationLevel;

            int desiredLockLevel = 0;

            // Isolation levels map to lock bit values: ReadUncommitted 1, ReadCommitted 2,
            // RepeatableRead 4, Serializable 8. Chaos, Snapshot and any unknown level are
            // rejected.
            switch (isolationLevel)
            {
                case IsolationLevel.Chaos:
                    throw OpenAccessException.FromCode(ErrorCode.UNSUPP_TXN_ISOLATION);
                case IsolationLevel.ReadUncommitted:
                    desiredLockLevel = 1;
                    break;
                case IsolationLevel.Unspecified:
                case IsolationLevel.ReadCommitted:
                    desiredLockLevel = 2;
                    // Unspecified is reported back as ReadCommitted.
                    this.isolationLevel = IsolationLevel.ReadCommitted;
                    break;
                case IsolationLevel.RepeatableRead:
                    desiredLockLevel = 4;
                    break;
                case IsolationLevel.Serializable:
                    desiredLockLevel = 8;
                    break;
                default:
                    throw OpenAccessException.FromCode(ErrorCode.UNSUPP_TXN_ISOLATION);
            }

            int curLockLevel = connection.session_.GetTransactionIsolationOption();

            // The session is changed only when the level differs, which avoids a server round
            // trip.
            if (desiredLockLevel != curLockLevel)
            {
                connection.session_.SetTransactionIsolation(desiredLockLevel);
            }
        }

        /// <summary>
        /// The isolation level for the transaction.  Note that
        /// unlike the .NET framework, <code>Chaos</code> is
        /// not supported.
        /// </summary>
        ///
        public override IsolationLevel IsolationLevel
        {
            get
            {
                CheckIfOpen();
                return isolationLevel;
            }
        }

        /// <summary>
        /// Commit the transaction.
        /// </summary>
        ///
        public override void Commit()
        {
            int trcinf = 0;
            if (TraceLog.EnableTrace > 0)
                trcinf = TraceLog.TraceEnter("Transaction::Commit", this);
            try
            {
                CheckIfOpen();
                // Clears session state under the session lock, so other users of the same session
                // do not interleave with the clear.
                lock (connection.session_)
                {
                    connection.CommitLocalTransaction();
                }
                // Connection is nulled before Dispose, so commit skips RollbackLocalTransaction. Only
                // rollback and plain dispose reset the session.
                connection = null;
                Dispose(true);
            }
            finally
            {
                if (TraceLog.EnableTrace > 0)
                    TraceLog.TraceExit("Transaction::Commit", this, null, trcinf);
            }
        }

        // Methods that provide explicit transaction support

        /// <summary>
        /// Perform a rollback on the transaction.
        /// </summary>
        ///
        public override void Rollback()
        {
            int trcinf = 0;
            if (TraceLog.EnableTrace > 0)
                trcinf = TraceLog.TraceEnter("Transaction::Rollback", this);
            try
            {
                CheckIfOpen();
                // Rollback is carried out through Dispose, which resets the session.
                Dispose(true);
            }
            finally
            {
                if (TraceLog.EnableTrace > 0)
                    TraceLog.TraceExit("Transaction::Rollback", this, null, trcinf);
            }
        }


        internal void SetSavepoint(String connProps)
        {
            connection.session_.SetSavepoint(connProps);
        }

        internal void RollbackToSavepoint(String connPropsKey)
        {
            connection.session_.RollbackToSavepoint(connPropsKey);
        }

        /// <summary>
        /// The OpenAccessTransaction is created from an OpenAccessConnection.  This property retrieves
        /// that value of the OpenAccessConnection.
        /// </summary>
        ///
        /// <value>The OpenAccessConnection that created the OpenAccessTransaction.
        /// </value>
        protected override DbConnection DbConnection
        {
            get
            {
                return connection;
            }
        }

        /// <summary>
        /// Disposes of the transaction resources.
        /// </summary>
        ///
        /// <param name="disposing">bool indicating whether explicitly disposed
        /// or not.  Handles the necessary cleanup.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing twice is harmless because the connection is already null the second
                // time.
                if (connection != null)
                    connection.RollbackLocalTransaction();

                connection = null;
            }
        }

        /// <summary>
        /// Check to see if the transaction is valid.
        /// </summary>
        ///
        /// <exception cref="OpenAccessException">if the transaction is closed.
        /// </exception>
        private void CheckIfOpen()
        {
            // The transaction is closed once it is committed, rolled back or disposed, or once the
            // connection has been closed since it started.
            if ((connection == null) ||
                            (connectionCloseCount != connection.CloseCount))
            {
                throw ExceptionFactory.CreateTransactionNotActive();
            }
        }

    }
}
