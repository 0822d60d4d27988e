namespace App.Security
{
    /// <summary>
    /// This driver's pool and connection counters (created on Windows only, by SuiteDriver).
    /// </summary>
    internal sealed class DriverCounters : MiviTra.Common.CommonCounters
    {
        internal static readonly DriverCounters SingletonInstance = new DriverCounters();
    }
}
