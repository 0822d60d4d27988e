using System;

namespace App.Security
{
    /// <summary>
    /// One-time driver start-up, run by SuiteDriver's static constructor once SingletonInstance is set.
    /// </summary>
    internal static class DriverStartup
    {
        internal static void Initialize()
        {
            // Idle pooled sessions are logged off when the process ends; errors only go to the trace.
            AppDomain.CurrentDomain.ProcessExit += delegate
            {
                try
                {
                    SuiteDriver.SingletonInstance.ClearAllPools();
                }
                catch (Exception e)
                {
                    global::ConnectionPooling.TraceLog.TraceDiscard(e);
                }
            };
        }
    }
}
