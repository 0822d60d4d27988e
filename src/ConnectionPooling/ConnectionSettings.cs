/*
 * Turns a connection string into typed connection settings. The static constructor registers each
 * accepted keyword and its aliases with ConnectionStringBuilderBase once for the type. Each
 * instance passes the string to the base class and then calls LoadSettings. LoadSettings reads
 * every keyword with a fallback from ConnectionDefaults, converts text through the Parse helpers
 * and checks limits through ValidateSetting and ValidateBlockFetch, throwing on the first value
 * that fails. The certificate store is opened lazily and cached for later calls.
 */
using System;
using System.Data.Common;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
namespace ConnectionPooling
{
    using BriveNia.SuiteAnalyticsConnect;
    using App.Security;
    using EncryptionMethod = App.Resources.EncryptionMode;

    internal class ConnectionSettings : ConnectionStringBuilderBase
    {
        internal const string footprint = "$Revision$";
        /// <summary>
        /// This flag is OR'd in when the "TLS13" token appears in the crypto protocol version list.
        /// </summary>
        private const SslProtocols SslProtocolsTls13 = (SslProtocols)12288;
        /// <summary>
        /// Stays null until GetCertificateStore succeeds in creating the store.
        /// </summary>
        X509Store m_certificateStore;

        #region Connection keywords
        internal string AlternateServers;
        internal string ApplicationID;
        internal int BlockFetchForUpdate;
        internal string DatabaseName;
        /// <summary>
        /// All credentials are held as ProtectedString rather than string. ValidateSetting measures
        /// their length through ProtectedString.Length().
        /// </summary>
        internal ProtectedString DBUser;
        internal ProtectedString DBPassword;
        internal string ServerDataSource;
        internal bool EncryptedData;
        internal global::App.Resources.EncryptionMode EncryptionMethod;
        internal string Host;
        internal ProtectedString HostUser;
        internal ProtectedString HostPassword;
        internal bool LoadBalancing;
        internal ProtectedString NewPassword;
        internal int Port;
        internal StoreLocation CertificateStoreLocation;

        internal string CustomProperties;
        internal SslProtocols CryptoProtocolVersion;

        #endregion
        /// <summary>
        /// Runs once, before the first instance is created, so every keyword and alias is
        /// registered before any connection string is parsed. Aliases map alternative spellings to
        /// one canonical key. For example, "hostname" and "host name" both resolve to "host", and
        /// "datasource" and "data source" both resolve to "server data source".
        /// </summary>
        static ConnectionSettings()
        {
            ConnectionStringBuilderBase.AddValidKey("alternate servers");
            ConnectionStringBuilderBase.AddValidKey("application id");
            ConnectionStringBuilderBase.AddValidKey("block fetch for update");
            ConnectionStringBuilderBase.AddValidKey("certificate store location");
            ConnectionStringBuilderBase.AddValidKey("crypto protocol version");
            ConnectionStringBuilderBase.AddValidKey("custom properties");
            ConnectionStringBuilderBase.AddValidKey("database");
            ConnectionStringBuilderBase.AddValidKey("db user");
            ConnectionStringBuilderBase.AddValidKey("db password");
            ConnectionStringBuilderBase.AddValidKey("encrypted data");
            ConnectionStringBuilderBase.AddValidKey("encryption method");
            ConnectionStringBuilderBase.AddValidKey("host");
            ConnectionStringBuilderBase.AddValidKey("host user");
            ConnectionStringBuilderBase.AddValidKey("host password");
            ConnectionStringBuilderBase.AddValidKey("load balancing");
            ConnectionStringBuilderBase.AddValidKey("new password");
            ConnectionStringBuilderBase.AddValidKey("port");            
            ConnectionStringBuilderBase.AddValidKey("server data source");


            AddKeyAlias("alternateservers", "alternate servers");
            AddKeyAlias("applicationid", "application id");
            AddKeyAlias("appid", "application id");
            AddKeyAlias("blockfetchforupdate", "block fetch for update");
            AddKeyAlias("certificatestorelocation", "certificate store location");
            AddKeyAlias("cryptoprotocolversion", "crypto protocol version");
            AddKeyAlias("customproperties", "custom properties");
            AddKeyAlias("database name", "database");
            AddKeyAlias("dbuser", "db user");
            AddKeyAlias("dbpassword", "db password");
            AddKeyAlias("encrypteddata", "encrypted data");
            AddKeyAlias("encryptionmethod", "encryption method");
            AddKeyAlias("host name", "host");
            AddKeyAlias("hostname", "host");
            AddKeyAlias("hostuser", "host user");
            AddKeyAlias("hostpassword", "host password");
            AddKeyAlias("loadbalancing", "load balancing");
            AddKeyAlias("newpassword", "new password");
            AddKeyAlias("datasource","server data source");
            AddKeyAlias("data source","server data source");
            AddKeyAlias("serverdatasource","server data source");
        }

        internal ConnectionSettings(StringBuilder connectionString) : base(connectionString)
        {
            // LoadSettings is called after the base constructor has received the string. The
            // overridden version below therefore runs for every new instance.
            this.LoadSettings();
        }

        #region Internal overridden definition

        protected internal override System.Security.PermissionSet GetPermissionSet()
        {
            // Starts from an empty permission set (PermissionState.None) and grants only the
            // single OpenAccessPermission built from these settings.
            System.Security.PermissionSet perm = new System.Security.PermissionSet(System.Security.Permissions.PermissionState.None);
            perm.AddPermission(new OpenAccessPermission(this));
            return perm;
        }

        protected override bool IsKeyRestricted(string key)
        {
            // Returns true only for the listed keys and false for every other key. "encrypted
            // data" is both a registered keyword and restricted here.
            switch (key)
            {
                case "default schema restriction":
                case "initial command timeout":
                case "enlist":
                case "license path":
                case "reauthentication enabled":
                case "schema options":
                case "encrypted data":
                case "throttle collections data":
                case "use current schema":
                    return true;
                default:
                    return false;
            }
        }
        #endregion

        #region Internal overridden definition
        protected override void LoadSettings()
        {
            // The base class loads its own settings first. The user id and password checked at the
            // end come from the base GetUserId and GetPassword.
            base.LoadSettings();

            Host = GetStringValue("host", ConnectionDefaults.HostName);
            // Each value is validated right after it is read, so an empty host throws before any
            // later keyword is parsed. The default host name is empty, which means a connection
            // string with no host always fails here.
            ValidateSetting("host",Host);

            Port = GetIntValue("port", ConnectionDefaults.Port);
            // The default of 19986 lies inside 0..65535 and passes.
            ValidateSetting("port", Port);

            AlternateServers = GetStringValue("alternate servers", ConnectionDefaults.AlternateServers);
            ApplicationID = GetStringValue("application id", ConnectionDefaults.ApplicationID);
            ServerDataSource = GetStringValue("server data source", ConnectionDefaults.ServerDataSource);
            ValidateSetting("server data source", ServerDataSource);
            LoadBalancing = GetBoolValue("load balancing", ConnectionDefaults.LoadBalancing);

            DatabaseName = GetStringValue("database", ConnectionDefaults.Database);

            // GetSecureValueOr takes a ProtectedString fallback, so each default string is wrapped
            // before the call.
            DBUser = GetSecureValueOr("db user", new ProtectedString(ConnectionDefaults.DBuser));
            DBPassword = GetSecureValueOr("db password", new ProtectedString(ConnectionDefaults.DBPassword));
            HostUser = GetSecureValueOr("host user", new ProtectedString(ConnectionDefaults.HostUser));
            HostPassword = GetSecureValueOr("host password", new ProtectedString(ConnectionDefaults.HostPassword));
            NewPassword = GetSecureValueOr("new password", new ProtectedString(ConnectionDefaults.NewPassword));

            EncryptedData = GetBoolValue("encrypted data", ConnectionDefaults.EncryptedData);
            // The text is converted to the enum here. The default "NoEncryption" maps to
            // EncryptionMode.NoEncryption, and any unrecognised text throws.
            EncryptionMethod = ParseEncryptionMethod(GetStringValue("encryption method", ConnectionDefaults.EncryptionMethod));
            
            BlockFetchForUpdate = GetIntValue("block fetch for update", ConnectionDefaults.BlockFetchForUpdate);
            // The only accepted values are 0 and 1, and the default is 1.
            ValidateBlockFetch(BlockFetchForUpdate);
        
            CertificateStoreLocation = ParseCertificateStoreLocation(GetStringValue("certificate store location", ConnectionDefaults.CertificateStoreLocation));
            // With the default "TLS12,TLS13" the result is SslProtocols.Tls12 combined with
            // SslProtocolsTls13.
            CryptoProtocolVersion = ParseCryptoProtocolVersions(GetStringValue("crypto protocol version", ConnectionDefaults.CryptoProtocolVersion));
            CustomProperties = GetStringValue("custom properties", ConnectionDefaults.CustomProperties);

            // Credential lengths are checked only after every other keyword has been read and
            // parsed.
            ValidateSetting("db user", DBUser);
            ValidateSetting("db password", DBPassword);
            ValidateSetting("host user", HostUser);
            ValidateSetting("host password", HostPassword);

            ValidateSetting("user id", GetUserId());
            ValidateSetting("password", GetPassword());
        }

        /// <summary>
        /// Checks one value by its key, comparing the key without regard to case or culture. Host
        /// must be non-empty. Port and "connection retry delay" must be ints in 0..65535. Server
        /// data source must be non-empty and at most 256 characters, so "Default" passes.
        /// Credential keys must be ProtectedString values no longer than 512. Keys not listed are
        /// not checked. Both failure flags raise the same argument exception named after the key.
        /// </summary>
        internal static void ValidateSetting(string key, object value)
        {
            bool hasWrongValue = false;
            bool mustExist = false;

            if (StringComparer.InvariantCultureIgnoreCase.Equals(key, "host"))
            {
                if (string.IsNullOrEmpty((value as string)))
                {
                    mustExist = true;
                }
            }
            else if(StringComparer.InvariantCultureIgnoreCase.Equals(key, "port") || StringComparer.InvariantCultureIgnoreCase.Equals(key, "connection retry delay"))
            {
                // The unboxing cast requires the value to be an int. For example, a port of 70000
                // sets hasWrongValue.
                if ((int)value < 0 || (int)value > 65535)
                {
                    hasWrongValue = true;
                }
            }
            else if (StringComparer.InvariantCultureIgnoreCase.Equals(key, "server data source"))
            {
                if (string.IsNullOrEmpty(((string)value)) || ((string)value).Length > 256)
                {
                    hasWrongValue = true;
                }
            }
            else if (StringComparer.InvariantCultureIgnoreCase.Equals(key, "db user") || StringComparer.InvariantCultureIgnoreCase.Equals(key, "db password")
                     || StringComparer.InvariantCultureIgnoreCase.Equals(key, "host user") || StringComparer.InvariantCultureIgnoreCase.Equals(key, "host password")
                     || StringComparer.InvariantCultureIgnoreCase.Equals(key, "user id") || StringComparer.InvariantCultureIgnoreCase.Equals(key, "password"))
            {
                // The value must be a ProtectedString. Its Length() is compared, so a
                // 513-character password fails.
                if (((ProtectedString)value).Length() > 512)
                {
                    hasWrongValue = true;
                }
            }
            
            if (hasWrongValue)
            {
                throw ExceptionFactory.CreateArgumentFromName(key);
            }
            if (mustExist)
            {
                throw ExceptionFactory.CreateArgumentFromName(key);
            }
        }
        #endregion

        #region Internal members
        /// <summary>
        /// Opens the store for the configured location read-only on the first call and returns the
        /// same instance afterwards. If opening throws SecurityException, the exception is traced
        /// and discarded; when the field is still null, this call returns null and the next call
        /// tries again.
        /// </summary>
        internal X509Store GetCertificateStore()
        {
            if (m_certificateStore == null)
            {
                try
                {
                    m_certificateStore = new X509Store(CertificateStoreLocation);
                    m_certificateStore.Open(OpenFlags.ReadOnly);
                }
                catch (System.Security.SecurityException e)
                {
                    TraceLog.TraceDiscard(e);
                }
            }
            return m_certificateStore;
        }

        internal static void ValidateBlockFetch(int BlockFetchForUpdate)
        {
            if (BlockFetchForUpdate < 0 || BlockFetchForUpdate > 1)
            {
                throw ExceptionFactory.CreateArgumentFromName("block fetch for update");
            }
        }

        /// <summary>
        /// Matches the text against each enum name without regard to case, so "ssl" yields SSL. Any
        /// other text, including null, throws the unsupported-encryption exception.
        /// </summary>
        internal static EncryptionMethod ParseEncryptionMethod(string value)
        {
            if (string.Equals(value, global::App.Resources.EncryptionMode.NoEncryption.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                return global::App.Resources.EncryptionMode.NoEncryption;
            }
            if (string.Equals(value, global::App.Resources.EncryptionMode.SSL.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                return global::App.Resources.EncryptionMode.SSL;
            }
            throw global::App.Security.ExceptionFactory.CreateUnsupportedEncryptionMethod();
        }

        /// <summary>
        /// Accepts only "CurrentUser" or "LocalMachine", in any case. The default is "CurrentUser",
        /// and any other text throws.
        /// </summary>
        internal static StoreLocation ParseCertificateStoreLocation(string value)
        {
            if(string.Equals(value,StoreLocation.CurrentUser.ToString(),StringComparison.InvariantCultureIgnoreCase))
            {
                return StoreLocation.CurrentUser;
            }
            else if(string.Equals(value,StoreLocation.LocalMachine.ToString(),StringComparison.InvariantCultureIgnoreCase))
            {
                return StoreLocation.LocalMachine;
            }
            else
            {
                throw global::App.Security.ExceptionFactory.CreateUnsupportedCertificateStoreLocation();
            }
        }

        /// <summary>
        /// Removes at most one trailing ')' and one leading '('. For example, "(abc)" gives "abc",
        /// "(abc" gives "abc" and "abc" is returned unchanged. An empty string throws
        /// IndexOutOfRangeException at the first index.
        /// </summary>
        internal static string StripParentheses(String value)
        {
            int startpos = 0;
            int endpos = value.Length;

            if (value[value.Length - 1] == ')')
            {
                endpos--;
            }
            if (value[0] == '(')
            {
                startpos++;
            }
            return value.Substring(startpos, endpos - startpos);
        }
        /// <summary>
        /// Splits on commas and ORs a flag into the result for each token, matched after ToUpper.
        /// An empty string yields SslProtocols.None. Tokens are not trimmed, so "TLS12, TLS13"
        /// fails on " TLS13". Any unknown token throws.
        /// </summary>
        internal static SslProtocols ParseCryptoProtocolVersions(string CryptoProtocolVersion)
        {
            SslProtocols ret = SslProtocols.None;
            if (CryptoProtocolVersion.Length != 0)
            {
                foreach (String item in CryptoProtocolVersion.Split(new char[] { ',' }))
                {
                    switch (item.ToUpper())
                    {
                        case "TLS":
                            ret |= SslProtocols.Tls;
                            break;
                        case "TLS11":
                            ret |= SslProtocols.Tls11;
                            break;
                        case "TLS12":
                            ret |= SslProtocols.Tls12;
                            break;
                        case "TLS13":
                            ret |= SslProtocolsTls13;
                            break;
                        default:
                            throw global::App.Security.ExceptionFactory.CreateUnsupportedCryptoProtocolVersion();
                    }
                }
            }           
            return ret;
        }
        #endregion

        #region ConstantsClasses
        /// <summary>
        /// Holds the fallback for each keyword. The private constructor blocks instances. The
        /// fields are static but not readonly, so a change at runtime affects every later parse.
        /// </summary>
        internal sealed class ConnectionDefaults
        {
            private ConnectionDefaults()
            {
            }

            internal static string AlternateServers = String.Empty;
            internal static string ApplicationID = String.Empty;
            internal static int BlockFetchForUpdate = 1;
            internal static string CertificateStoreLocation = "CurrentUser";
            internal static string CustomProperties = string.Empty;
            internal static string Database = string.Empty;
            internal static string DBuser = string.Empty;
            internal static string DBPassword = string.Empty;
            internal static bool EncryptedData = false;
            internal static string EncryptionMethod = "NoEncryption";
            internal static string HostName = String.Empty;
            internal static string HostUser = String.Empty;
            internal static string HostPassword = String.Empty;
            internal static bool LoadBalancing = false;
            internal static string NewPassword = String.Empty;
            internal static int Port = 19986;
            internal static string CryptoProtocolVersion = "TLS12,TLS13";
            internal static string ServerDataSource = "Default";
        }

        /// <summary>
        /// Constant names for the canonical keywords registered by the static constructor.
        /// </summary>
        internal sealed class ConnectionKeys
        {
            internal const string AlternateServers = "alternate servers";
            internal const string ApplicationID = "application id";
            internal const string BlockFetchForUpdate = "block fetch for update";
            internal const string CertificateStoreLocation = "certificate store location";
            internal const string CustomProperties = "custom properties";
            internal const string Database = "database";
            internal const string DBUser = "db user";
            internal const string DBPassowrd = "db password";
            internal const string EncryptedData = "encrypted data";
            internal const string EncryptionMethod = "encryption method";
            internal const string Host = "host";
            internal const string HostUser = "host user";
            internal const string HostPassword = "host password";
            internal const string LoadBalancing = "load balancing";
            internal const string NewPassword = "new password";
            internal const string Port = "port";
            internal const string ServerDataSource = "server data source";
            internal const string CryptoProtocolVersion = "crypto protocol version";

            private ConnectionKeys()
            {
            }
        }
        #endregion
    }
}
