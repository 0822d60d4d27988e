/*
 * Abstract base that hands out database sessions, pooled or not, and takes them back.
 * AcquireConnection checks licensing and CPU limits and picks a client identity. It then takes a
 * session from the pool matching the options and identity, creating and filling that pool on first
 * use, or opens a fresh session; after that it sets the owner and enlists the ambient transaction.
 * ReleaseConnection resets a session and returns it to its pool; an unpooled session is parked
 * with its transaction or disconnected. Parsed connection strings are cached, a timer shrinks
 * every pool every ten seconds, and subclasses supply connection creation, option parsing,
 * metadata and license context.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Transactions;

namespace ConnectionPooling;

internal abstract class ConnectionPoolManager
{
   internal const string footprint = "$Revision$";

   private List<SessionPool> m_sessionPools;

   private Timer m_timer;

   /// <summary>
   /// Parsed options for each connection string text, filled by GetCachedOptions.
   /// </summary>
   private Dictionary<ProtectedString, ConnectionStringBuilderBase> m_optionsCache;

   private MiviTra.Common.CommonCounters m_counters;

   private bool m_serverLicense;

   private MetaDataFactory m_metaDataFactory;

   private TransactionSessionMap m_unpooledTransactedSessions;

   /// <summary>
   /// Shared by every manager; OpenConnection pre-increments it for each new session, so ids start
   /// at 1 again after ClearAllPools resets it to 0.
   /// </summary>
   private static volatile int s_sessionId = 0;

   protected ConnectionPoolManager(MiviTra.Common.CommonCounters counters)
   {
      this.m_counters = counters;
      this.Initialize();
   }

   protected ConnectionPoolManager()
   {
      this.Initialize();
   }

   private void Initialize()
   {
      this.m_optionsCache = new Dictionary<ProtectedString, ConnectionStringBuilderBase>();
      this.m_sessionPools = new List<SessionPool>();
      this.m_unpooledTransactedSessions = new TransactionSessionMap(null);
      // The first shrink runs ten seconds after construction and then every ten seconds on a
      // thread-pool thread, which is why ShrinkPools takes the pool-list lock.
      this.m_timer = new Timer(ShrinkPools, null, TimeSpan.FromSeconds(10.0), TimeSpan.FromSeconds(10.0));
   }

   protected abstract SessionBase CreateConnection(ConnectionStringBuilderBase options, ClientIdentity identity, int sessionId);

   protected abstract DatabaseVendor GetLicenseContext();

   /// <summary>
   /// Assigns the next session id and connects before returning; a failing Connect propagates, and
   /// no session is returned.
   /// </summary>
   internal SessionBase OpenConnection(ConnectionStringBuilderBase options, ClientIdentity identity)
   {
      SessionBase result = this.CreateConnection(options, identity, ++ConnectionPoolManager.s_sessionId);
      result.Connect();
      return result;
   }

   internal virtual SessionPool CreateSessionPool(ConnectionStringBuilderBase options, ClientIdentity identity)
   {
      return new SessionPool(options, identity, this);
   }

   /// <summary>
   /// Empties every pool but keeps the pools themselves in the list, so the status line still
   /// counts them.
   /// </summary>
   internal void ClearAllPools()
   {
      ConnectionPoolManager.s_sessionId = 0;
      lock (this.m_sessionPools)
      {
         foreach (SessionPool sessionPool in this.m_sessionPools)
         {
            sessionPool.DestroyAllSessions();
         }
      }
      if (TraceLog.EnableTrace > 0)
      {
         TraceLog.WriteLine("POOL: ClearAllPools invoked\r\n");
         TraceLog.WriteLine("POOL: Current status: " + this.m_sessionPools.Count.ToString() + " pools, " + this.TotalConnectionCount().ToString() + " connections\r\n");
      }
   }

   /// <summary>
   /// Matches on options alone, so the pools for every client identity with those options are
   /// emptied.
   /// </summary>
   internal void ClearPool(ConnectionStringBuilderBase options)
   {
      lock (this.m_sessionPools)
      {
         foreach (SessionPool sessionPool in this.m_sessionPools)
         {
            if (sessionPool.MatchesOptions(options))
            {
               sessionPool.DestroyAllSessions();
            }
         }
      }
      if (TraceLog.EnableTrace > 0)
      {
         TraceLog.WriteLine("POOL: ClearPool invoked for {0}\r\n", options.GetConnectionString(true));
         TraceLog.WriteLine("POOL: Current status: " + this.m_sessionPools.Count.ToString() + " pools, " + this.TotalConnectionCount().ToString() + " connections\r\n");
      }
   }

   internal MiviTra.Common.CommonCounters GetCounters()
   {
      return this.m_counters;
   }

   internal bool IsServerLicensed()
   {
      return this.m_serverLicense;
   }

   internal TransactionSessionMap GetUnpooledTransactedSessions()
   {
      return this.m_unpooledTransactedSessions;
   }

   /// <summary>
   /// Created from the first session passed in and reused for all later sessions of this manager.
   /// </summary>
   internal virtual MetaDataFactory GetMetaDataFactory(SessionBase session)
   {
      return this.m_metaDataFactory ?? (this.m_metaDataFactory = this.CreateMetaDataFactory(session));
   }

   internal abstract MetaDataFactory CreateMetaDataFactory(SessionBase session);

   internal abstract ConnectionStringBuilderBase ParseOptions(StringBuilder connectionString);

   /// <summary>
   /// Checks the cache, then parses outside the lock so slow parsing does not block other lookups,
   /// then checks again. If another thread stored the same key in the meantime, its builder is
   /// returned and this one is dropped, so every caller shares one builder per string.
   /// </summary>
   internal ConnectionStringBuilderBase GetCachedOptions(StringBuilder connectionString)
   {
      ProtectedString key = new ProtectedString(connectionString);
      lock (this.m_optionsCache)
      {
         if (this.m_optionsCache.TryGetValue(key, out var value))
         {
            return value;
         }
      }
      ConnectionStringBuilderBase options = this.ParseOptions(connectionString);
      lock (this.m_optionsCache)
      {
         if (this.m_optionsCache.TryGetValue(key, out var value2))
         {
            return value2;
         }
         this.m_optionsCache.Add(key, options);
      }
      return options;
   }

   internal SessionBase AcquireConnection(object owner, ConnectionStringBuilderBase options, bool skipLicenseCheck)
   {
      // The server license is checked only when the check is not skipped and has not run yet; the
      // outcome is kept for IsServerLicensed.
      if (!skipLicenseCheck && !LicenseManager.IsLicenseChecked())
      {
         this.m_serverLicense = LicenseManager.CheckServerLicense(options.GetLicensePath(), LicenseManager.GetProductKey(), this.GetLicenseContext());
      }
      string text = null;
      if (LicenseManager.HasCpuLimit())
      {
         DiagnosticSeverity licenseType = LicenseManager.CheckCpuCount(this.GetLicenseContext());
         // An Error result throws with the actual and licensed CPU counts, Warn prints a message
         // to both console streams, and any other result passes through.
         if (licenseType != DiagnosticSeverity.Warn)
         {
            if (licenseType == DiagnosticSeverity.Error)
            {
               throw ExceptionFactory.CreateInvalidOperationRange(LicenseManager.GetCpuCount(), LicenseManager.GetLicensedCpuCount());
            }
         }
         else
         {
            text = string.Format(CultureInfo.InvariantCulture, BriveNia.Common.CommonStrings.CpuCountWarn(), LicenseManager.GetCpuCount(), LicenseManager.GetLicensedCpuCount());
            try
            {
               Console.Out.WriteLine(text);
               Console.Error.WriteLine(text);
            }
            catch (Exception e)
            {
               // Console write failures that ExceptionFactory deems non-fatal are ignored, so a
               // warning cannot stop the connection.
               if (!ExceptionFactory.IsNonFatal(e))
               {
                  throw;
               }
            }
         }
      }
      options.DemandPermissions();
      Transaction transaction = null;
      // The ambient transaction is captured only when enlisting is on; otherwise null is passed to
      // the pool and to EnlistTransactionCore.
      if (options.GetEnlist())
      {
         transaction = Transaction.Current;
      }
      ClientIdentity identity;
      // Pools are keyed by identity too, so with redirect off, or on a platform other than
      // Windows, every caller shares the NoIdentity pools.
      if (options.IsRedirectEnabled())
      {
         if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
         {
            identity = ClientIdentity.GetCurrent();
         }
         else
         {
            identity = ClientIdentity.NoIdentity;
         }
      }
      else
      {
         identity = ClientIdentity.NoIdentity;
      }
      SessionBase session;
      if (options.GetPooling())
      {
         session = this.GetOrCreateSessionPool(options, identity).AcquireSession(transaction);
         if (TraceLog.EnableTrace > 0)
         {
            TraceLog.WriteLine("POOL : Total Connection Count : " + this.TotalConnectionCount().ToString() + ".");
         }
      }
      else
      {
         session = this.OpenConnection(options, identity);
      }
      // The session lock keeps owner changes and enlistment from interleaving with
      // ReleaseConnection, which locks the same session.
      lock (session)
      {
         session.SetOwner(owner);
         try
         {
            // If enlisting fails the session is marked doomed and handed back to its pool, or
            // disconnected when unpooled, before the original exception is rethrown; a non-fatal
            // error during that cleanup is logged and does not hide it.
            session.EnlistTransactionCore(transaction);
         }
         catch (Exception)
         {
            try
            {
               session.SetDoomed(true);
               session.SetOwner(session.GetSessionPool());
               if (session.GetSessionPool() != null)
               {
                  session.GetSessionPool().ReleaseSession(session);
               }
               else
               {
                  session.Disconnect();
               }
            }
            catch (Exception e2)
            {
               if (!ExceptionFactory.IsNonFatal(e2))
               {
                  throw;
               }
               TraceLog.TraceDiscard(e2);
            }
            throw;
         }
      }
      if (text != null)
      {
         session.ChangeDatabase(text);
      }
      return session;
   }

   /// <summary>
   /// Searches the list linearly under its lock. A new pool is filled before the lock is released,
   /// so other acquisitions, clears and the shrink timer wait for the fill.
   /// </summary>
   private SessionPool GetOrCreateSessionPool(ConnectionStringBuilderBase options, ClientIdentity identity)
   {
      lock (this.m_sessionPools)
      {
         foreach (SessionPool sessionPool in this.m_sessionPools)
         {
            if (sessionPool.MatchesOptionsAndIdentity(options, identity))
            {
               return sessionPool;
            }
         }
         SessionPool newPool = this.CreateSessionPool(options, identity);
         this.m_sessionPools.Add(newPool);
         if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
         {
            this.m_counters.CurrentNumberOfConnectionPools.Increment();
         }
         newPool.FillPool();
         return newPool;
      }
   }

   /// <summary>
   /// The first lock covers closing readers, resetting, and handing ownership back to the pool,
   /// which is null for unpooled sessions; ReleaseSession then runs without the session lock.
   /// </summary>
   internal void ReleaseConnection(SessionBase session)
   {
      SessionPool pool;
      SessionBase lockObject = session;
      bool lockTaken = false;
      try
      {
         Monitor.Enter(lockObject, ref lockTaken);
         session.CloseOpenReaders();
         session.Reset();
         session.SetOwner(session.GetSessionPool());
      }
      finally
      {
         if (lockTaken)
         {
            Monitor.Exit(lockObject);
         }
      }

      pool = session.GetSessionPool();
      if (pool != null)
      {
         if (pool.ReleaseSession(session) && TraceLog.EnableTrace > 0)
         {
            TraceLog.WriteLine("POOL: Added one connection\r\n");
            TraceLog.WriteLine("POOL: Current status: " + this.m_sessionPools.Count.ToString() + " pools, " + this.TotalConnectionCount().ToString() + " connections\r\n");
         }
         return;
      }
      lockObject = session;
      bool lockTaken2 = false;
      try
      {
         Monitor.Enter(lockObject, ref lockTaken2);
         // An unpooled session still inside a transaction is kept in the map until that
         // transaction ends, instead of being disconnected now.
         if (session.GetTransaction() != null)
         {
            this.m_unpooledTransactedSessions.StoreSessionForTransaction(session.GetTransaction(), session);
         }
         else
         {
            session.Disconnect();
         }
      }
      finally
      {
         if (lockTaken2)
         {
            Monitor.Exit(lockObject);
         }
      }
   }

   private void ShrinkPools(object state)
   {
      lock (this.m_sessionPools)
      {
         foreach (SessionPool sessionPool in this.m_sessionPools)
         {
            sessionPool.ShrinkPool();
         }
      }
   }

   /// <summary>
   /// Sums the pooled sessions across all pools and takes no lock itself.
   /// </summary>
   private int TotalConnectionCount()
   {
      int count = 0;
      foreach (SessionPool sessionPool in this.m_sessionPools)
      {
         count += sessionPool.PooledSessionCount();
      }
      return count;
   }
}
