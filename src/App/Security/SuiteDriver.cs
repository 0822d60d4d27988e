/*
 * Connects the driver to the connection pool manager. A single static instance is built when the
 * type is first used. ParseOptions turns a connection string into ConnectionSettings, and
 * CreateConnection opens an OpenAccessSession from those settings. The driver also supplies the
 * metadata reader and the vendor used for licensing.
 */
using System.Data.Common;

namespace App.Security
{
    using global::ConnectionPooling;

    internal sealed class SuiteDriver : ConnectionPoolManager
    {
        internal const string footprint = "$Revision$";

        internal static SuiteDriver SingletonInstance;

        /// <summary>
        /// On Windows the instance is built with the shared DriverCounters; on other platforms the
        /// parameterless base constructor is used. DriverStartup.Initialize runs only after
        /// SingletonInstance has been assigned.
        /// </summary>
        static SuiteDriver()
        {
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
            {
                SingletonInstance = new SuiteDriver(DriverCounters.SingletonInstance);
            }
            else
            {
                SingletonInstance = new SuiteDriver();
            }
            
            DriverStartup.Initialize();
        }

        internal SuiteDriver(DriverCounters counters)
            : base(counters)
        {

        }

        internal SuiteDriver()
            : base()
        {

        }

        protected override SessionBase CreateConnection(ConnectionStringBuilderBase settings, ClientIdentity poolOptions, int connectionNumber)
        {
            // Because of the "as" cast, settings that are not ConnectionSettings reach the session
            // as null. This method relies on ParseOptions below having produced the settings.
            return new OpenAccessSession(settings as global::ConnectionPooling.ConnectionSettings, connectionNumber);
        }

        internal override ConnectionStringBuilderBase ParseOptions(System.Text.StringBuilder connectionString)
        {
            return new global::ConnectionPooling.ConnectionSettings(connectionString);
        }

        internal override MetaDataFactory CreateMetaDataFactory(SessionBase session)
        {
            return new MetaDataReader("BriveNia.SequeLink.SequeLinkMetadata.xml");
        }

        protected override DatabaseVendor GetLicenseContext()
        {
            return DatabaseVendor.SuiteAnalyticsConnect;
        }
    }
}
