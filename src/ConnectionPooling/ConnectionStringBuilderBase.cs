/*
 * Turns a connection string into typed connection settings. The constructor walks the string
 * segment by segment, maps each key through a static table of canonical names and aliases, rejects
 * unknown or restricted keys, and stores values in a table: sensitive ones as ProtectedString, the
 * rest as text. It also builds a second copy of the string that leaves out secure keys, for
 * display. LoadSettings, which the constructor does not call, reads that table into typed fields
 * with defaults, rejects conflicting options and checks ranges; the getters then return those
 * fields. Derived builders adjust behaviour through the virtual key checks and the permission set.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Authentication;
using System.Security.Permissions;
using System.Text;
using MiviTra.Common;
using Microsoft.Win32;

namespace ConnectionPooling
{
	[DefaultMember("Item")]
	internal abstract class ConnectionStringBuilderBase
	{
		internal const string footprint = "$Revision$";

		private bool m_connectionReset;

		private int m_connectionRetryCount;

		private int m_connectionRetryDelay;

		private int m_connectionTimeout;

		private string m_defaultSchemaRestriction;

		private int m_enableTrace;

		private bool m_enlist;

		private string m_hostNameInCertificate;

		private int m_initialCommandTimeout;

		private string m_licensePath;

		private int m_loadBalanceTimeout;

		private int m_maxPoolSize;

		private int m_minPoolSize;

		private BindingMode m_parameterMode;

		private ProtectedString m_password;

		private bool m_persistSecurityInfo;

		protected bool m_pooling;

		protected bool m_reauthenticationEnabled;

		private int m_schemaCollectionTimeout;

		protected CommonSchemaOptions m_schemaOptions;

		private bool m_showVSCollections;

		private bool m_tcpNoDelay;

		private string m_traceFile;

		private bool m_useCurrentSchema;

		private ProtectedString m_userID;

		private bool m_validateServerCertificate;

		/// <summary>
		/// The full text as given, secrets included; GetConnectionString(false) returns it.
		/// </summary>
		private readonly ProtectedString m_connectionString;

		/// <summary>
		/// Same text without the segments of secure keys; GetConnectionString(true) returns it.
		/// </summary>
		private readonly ProtectedString m_secureConnectionString;

		/// <summary>
		/// Canonical key to value, either a string or a ProtectedString depending on
		/// IsSensitiveKey.
		/// </summary>
		private Hashtable m_values;

		private PermissionSet m_permissionSet;

		/// <summary>
		/// Maps each accepted spelling to its canonical key; canonical keys map to themselves, so
		/// one lookup both validates a key and normalises it.
		/// </summary>
		private static Hashtable s_validKeys;

		/// <summary>
		/// When true, a repeated key keeps its first value; when false, the last value wins.
		/// </summary>
		protected static bool s_useFirstOccurrence;

		protected static string s_defaultSchemaOptions;

		/// <summary>
		/// Hashtable.Add throws on a repeated key, so every name and alias registered here must be
		/// distinct; the default comparer is case-sensitive, so only these exact spellings match.
		/// </summary>
		static ConnectionStringBuilderBase()
		{
			s_useFirstOccurrence = false;
			s_defaultSchemaOptions = "0";
			s_validKeys = new Hashtable();
			AddValidKey("connection reset");
			AddValidKey("connection retry count");
			AddValidKey("connection retry delay");
			AddValidKey("connection timeout");
			AddValidKey("default schema restriction");
			AddValidKey("enable trace");
			AddValidKey("enlist");
			AddValidKey("host name in certificate");
			AddValidKey("initial command timeout");
			AddValidKey("license path");
			AddValidKey("load balance timeout");
			AddValidKey("max number of pools");
			AddValidKey("max pool size");
			AddValidKey("min pool size");
			AddValidKey("parameter mode");
			AddValidKey("password");
			AddValidKey("persist security info");
			AddValidKey("pooling");
			AddValidKey("reauthentication enabled");
			AddValidKey("schema collection timeout");
			AddValidKey("schema options");
			AddValidKey("show vs collections");
			AddValidKey("tcp no delay");
			AddValidKey("throttle collections data");
			AddValidKey("trace file");
			AddValidKey("use current schema");
			AddValidKey("user id");
			AddValidKey("validate server certificate");
			AddKeyAlias("connection lifetime", "load balance timeout");
			AddKeyAlias("pwd", "password");
			AddKeyAlias("uid", "user id");
			AddKeyAlias("metadata options", "schema options");
			AddKeyAlias("metadataoptions", "schema options");
			AddKeyAlias("connectionreset", "connection reset");
			AddKeyAlias("connectionretrycount", "connection retry count");
			AddKeyAlias("connectionretrydelay", "connection retry delay");
			AddKeyAlias("connectiontimeout", "connection timeout");
			AddKeyAlias("defaultschemarestriction", "default schema restriction");
			AddKeyAlias("hostnameincertificate", "host name in certificate");
			AddKeyAlias("initialcommandtimeout", "initial command timeout");
			AddKeyAlias("licensepath", "license path");
			AddKeyAlias("loadbalancetimeout", "load balance timeout");
			AddKeyAlias("maxpoolsize", "max pool size");
			AddKeyAlias("minpoolsize", "min pool size");
			AddKeyAlias("parametermode", "parameter mode");
			AddKeyAlias("persistsecurityinfo", "persist security info");
			AddKeyAlias("reauthenticationenabled", "reauthentication enabled");
			AddKeyAlias("schemacollectiontimeout", "schema collection timeout");
			AddKeyAlias("schemaoptions", "schema options");
			AddKeyAlias("showvscollections", "show vs collections");
			AddKeyAlias("tcpnodelay", "tcp no delay");
			AddKeyAlias("throttlecollectionsdata", "throttle collections data");
			AddKeyAlias("usecurrentschema", "use current schema");
			AddKeyAlias("userid", "user id");
			AddKeyAlias("validateservercertificate", "validate server certificate");
		}

		protected static void AddValidKey(string key)
		{
			s_validKeys.Add(key, key);
		}

		/// <summary>
		/// Lets different spellings, such as "uid" and "userid", resolve to one canonical key and
		/// so share a single table entry.
		/// </summary>
		protected static void AddKeyAlias(string alias, string key)
		{
			s_validKeys.Add(alias, key);
		}

		[Obsolete("Use correct spelled ValidateParameterMode", false)]
		internal static BindingMode ParseParameterModeObsolete(string value)
		{
			return ParseParameterMode(value);
		}

		/// <summary>
		/// Lower-cases with the invariant culture before matching. Example: "BindByName" becomes
		/// "bindbyname" and yields NativeByName; the default "ANSI" yields ANSI; any other text
		/// throws.
		/// </summary>
		internal static BindingMode ParseParameterMode(string value)
		{
			value = value.ToLower(CultureInfo.InvariantCulture);
			if (StringComparer.InvariantCulture.Equals(value, "ansi"))
			{
				return BindingMode.ANSI;
			}
			if (StringComparer.InvariantCulture.Equals(value, "bindbyname") || StringComparer.InvariantCulture.Equals(value, "nativebyname"))
			{
				return BindingMode.NativeByName;
			}
			if (StringComparer.InvariantCulture.Equals(value, "bindbyordinal") || StringComparer.InvariantCulture.Equals(value, "nativebyordinal"))
			{
				return BindingMode.NativeByOrdinal;
			}
			throw ExceptionFactory.CreateUnsupportedParameterMode();
		}

		/// <summary>
		/// Accepts a decimal number, a "0x" hex number or enum names, case-insensitively, in that
		/// order. Example: "0x10" fails the decimal parse, then the hex parse gives 16.
		/// </summary>
		internal static CommonSchemaOptions ParseSchemaOptions(string value)
		{
			int result;
			if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
			{
				return (CommonSchemaOptions)result;
			}
			if (value.StartsWith("0x") && int.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result))
			{
				return (CommonSchemaOptions)result;
			}
			try
			{
				return (CommonSchemaOptions)Enum.Parse(typeof(CommonSchemaOptions), value, true);
			}
			catch (ArgumentException ex)
			{
				_ = ex;
				throw ExceptionFactory.CreateArgumentFromName("schema options");
			}
		}

		/// <summary>
		/// A null builder is treated as empty, and an empty string gives an empty secure copy
		/// without parsing.
		/// </summary>
		internal ConnectionStringBuilderBase(StringBuilder connectionString)
		{
			if (connectionString == null)
			{
				connectionString = new StringBuilder();
			}
			m_connectionString = new ProtectedString(connectionString);
			m_values = new Hashtable();
			if (connectionString.Length == 0)
			{
				m_secureConnectionString = new ProtectedString("");
				return;
			}
			ConnectionStringParser parser = new ConnectionStringParser(connectionString);
			StringBuilder stringBuilder = new StringBuilder(connectionString.Length);
			int num = 0;
			while (num < connectionString.Length)
			{
				bool flag = false;
				// ParseNext returns the length of the segment starting at num, which advances the
				// loop and marks what is copied into the secure copy.
				int num2 = parser.ParseNext(num);
				string text = parser.GetKey();
				// A segment with an empty key is not looked up and is copied through as is.
				if (text.Length != 0)
				{
					string text2 = (string)s_validKeys[text];
					if (text2 == null)
					{
						throw ExceptionFactory.CreateKeywordNotSupported(text);
					}
					// Base builders allow every key; derived builders can reject keys that are
					// valid in general.
					if (IsKeyRestricted(text2))
					{
						throw ExceptionFactory.CreateKeywordNotSupported(text);
					}
					flag = IsSecureKey(text2);
					// An empty value is not stored, so LoadSettings falls back to the default for
					// that key.
					if (parser.GetValue().Length != 0)
					{
						if (IsSensitiveKey(text2))
						{
							SetSecureValue(text2, new ProtectedString(parser.GetSecureValue()));
						}
						else
						{
							SetValue(text2, parser.GetValue());
						}
					}
				}
				// Example: for "uid=a;pwd=b;pooling=false" the secure copy keeps the uid and
				// pooling segments but drops the pwd segment, because only password is a secure
				// key.
				if (!flag)
				{
					stringBuilder.Append(connectionString.ToString(num, num2));
				}
				num += num2;
			}
			// Clears the parser once the whole string has been processed.
			parser.Clear();
			m_secureConnectionString = new ProtectedString(stringBuilder.ToString());
		}

		protected virtual void LoadSettings()
		{
			// Conflicts are checked on the raw values first, so a mere presence clashes: any value
			// of "use current schema", even "false", conflicts with a default schema restriction.
			object obj = this.GetValue("throttle collections data");
			if (this.GetValue("schema options") != null && obj != null)
			{
				throw ExceptionFactory.CreateSupersededOptionsCantCoexist("throttle collections data", "schema options");
			}
			string text = this.GetValue("use current schema");
			object obj2 = this.GetValue("default schema restriction");
			if (text != null && obj2 != null)
			{
				throw ExceptionFactory.CreateMutuallyExclusiveOptions("use current schema", "default schema restriction");
			}
			// Each read falls back to its default when the key is absent; a malformed value throws
			// from the typed getter before any range check runs.
			m_connectionReset = GetBoolValue("connection reset", false);
			m_connectionRetryCount = GetIntValue("connection retry count", 0);
			m_connectionRetryDelay = GetIntValue("connection retry delay", 3);
			m_connectionTimeout = GetIntValue("connection timeout", 15);
			m_defaultSchemaRestriction = GetStringValue("default schema restriction", "");
			m_enableTrace = GetIntValue("enable trace", 0);
			m_enlist = GetBoolValue("enlist", false);
			m_hostNameInCertificate = GetStringValue("host name in certificate", "");
			m_initialCommandTimeout = GetIntValue("initial command timeout", 30);
			m_licensePath = GetStringValue("license path", "");
			m_loadBalanceTimeout = GetIntValue("load balance timeout", 0);
			m_maxPoolSize = GetIntValue("max pool size", 100);
			m_minPoolSize = GetIntValue("min pool size", 0);
			m_parameterMode = ParseParameterMode(GetStringValue("parameter mode", "ANSI"));
			m_password = GetSecureValueOr("password", new ProtectedString(""));
			m_persistSecurityInfo = GetBoolValue("persist security info", false);
			m_pooling = GetBoolValue("pooling", true);
			m_reauthenticationEnabled = GetBoolValue("reauthentication enabled", false);
			m_schemaCollectionTimeout = GetIntValue("schema collection timeout", 120);
			m_schemaOptions = ParseSchemaOptions(GetStringValue("schema options", s_defaultSchemaOptions));
			m_showVSCollections = GetBoolValue("show vs collections", false);
			m_tcpNoDelay = GetBoolValue("tcp no delay", true);
			m_traceFile = GetStringValue("trace file", "");
			m_useCurrentSchema = GetBoolValue("use current schema", false);
			m_userID = GetSecureValueOr("user id", new ProtectedString(""));
			m_validateServerCertificate = GetBoolValue("validate server certificate", true);
			// Range checks run after every field is read; upper bounds are inclusive.
			if (m_connectionTimeout < 0)
			{
				throw ExceptionFactory.CreateArgumentFromName("connection timeout");
			}
			if (m_initialCommandTimeout < 0)
			{
				throw ExceptionFactory.CreateArgumentFromName("initial command timeout");
			}
			if (m_enableTrace < 0)
			{
				throw ExceptionFactory.CreateArgumentFromName("enable trace");
			}
			if (m_schemaCollectionTimeout < 0)
			{
				throw ExceptionFactory.CreateArgumentFromName("schema collection timeout");
			}
			if (m_loadBalanceTimeout < 0 || m_loadBalanceTimeout > 65535)
			{
				throw ExceptionFactory.CreateArgumentFromName("load balance timeout");
			}
			if (m_maxPoolSize < 1 || m_maxPoolSize > 65535)
			{
				throw ExceptionFactory.CreateArgumentFromName("max pool size");
			}
			if (m_minPoolSize < 0 || m_minPoolSize > 65535)
			{
				throw ExceptionFactory.CreateArgumentFromName("min pool size");
			}
			// Example: min 10 and max 5 each pass their own range check but fail here.
			if (m_maxPoolSize < m_minPoolSize)
			{
				throw ExceptionFactory.CreateInvalidMinMaxPoolSizeValues();
			}
			if (m_connectionRetryCount < 0 || m_connectionRetryCount > 65535)
			{
				throw ExceptionFactory.CreateArgumentFromName("connection retry count");
			}
			if (m_connectionRetryDelay < 0 || m_connectionRetryDelay > 65535)
			{
				throw ExceptionFactory.CreateArgumentFromName("connection retry delay");
			}
		}

		/// <summary>
		/// The temporary clear-text builder is emptied in the finally block even if ToString
		/// throws; the returned string itself is not cleared.
		/// </summary>
		internal string GetConnectionString(bool hideSecurityInfo)
		{
			StringBuilder stringBuilder = null;
			try
			{
				if (hideSecurityInfo)
				{
					stringBuilder = m_secureConnectionString.GetAsClearText();
				}
				else
				{
					stringBuilder = m_connectionString.GetAsClearText();
				}
				return stringBuilder.ToString();
			}
			finally
			{
				if (stringBuilder != null)
				{
					stringBuilder.Length = 0;
					stringBuilder.Capacity = 0;
				}
			}
		}

		/// <summary>
		/// Meant for keys stored as plain strings; a key holding a ProtectedString would fail the
		/// cast.
		/// </summary>
		[SpecialName]
		internal string GetValue(string key)
		{
			return (string)m_values[key];
		}

		[SpecialName]
		internal void SetValue(string key, string value)
		{
			if (m_values[key] == null)
			{
				m_values.Add(key, value);
				return;
			}
			if (key == "authentication method")
			{
				throw ExceptionFactory.CreateCannotSpecifyOptionAgain(FormatKeyName(key));
			}
			if (!s_useFirstOccurrence)
			{
				m_values.Remove(key);
				m_values.Add(key, value);
			}
		}

		internal ProtectedString GetSecureValue(string key)
		{
			return (ProtectedString)m_values[key];
		}

		/// <summary>
		/// Same duplicate rule as SetValue, except that no key is refused when it repeats.
		/// </summary>
		internal void SetSecureValue(string key, ProtectedString value)
		{
			if (GetSecureValue(key) == null)
			{
				m_values.Add(key, value);
				return;
			}
			if (!s_useFirstOccurrence)
			{
				m_values.Remove(key);
				m_values.Add(key, value);
			}
		}

		internal string GetStringValue(string key, string defaultValue)
		{
			string text = this.GetValue(key);
			if (text == null)
			{
				return defaultValue;
			}
			return text;
		}

		internal ProtectedString GetSecureValueOr(string key, ProtectedString defaultValue)
		{
			ProtectedString g = GetSecureValue(key);
			if (g == null)
			{
				return defaultValue;
			}
			return g;
		}

		/// <summary>
		/// Accepts true, yes, false and no in any case; example: "YES" gives true, while "1"
		/// throws.
		/// </summary>
		internal bool GetBoolValue(string key, bool defaultValue)
		{
			string text = this.GetValue(key);
			if (text == null)
			{
				return defaultValue;
			}
			StringComparer instance = StringComparer.InvariantCultureIgnoreCase;
			if (instance.Equals(text, "true") || instance.Equals(text, "yes"))
			{
				return true;
			}
			if (instance.Equals(text, "false") || instance.Equals(text, "no"))
			{
				return false;
			}
			throw ExceptionFactory.CreateArgumentFromName(key);
		}

		/// <summary>
		/// Uses invariant Integer style, so surrounding whitespace and a leading sign are accepted.
		/// "1.5" and out-of-range values are both reported as invalid option values.
		/// </summary>
		internal int GetIntValue(string key, int defaultValue)
		{
			string s = this.GetValue(key);
			if (s == null)
			{
				return defaultValue;
			}
			try
			{
				return int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);
			}
			catch (FormatException ex)
			{
				throw ExceptionFactory.CreateInvalidConnectionOptionValue(key, ex);
			}
			catch (OverflowException ex2)
			{
				throw ExceptionFactory.CreateInvalidConnectionOptionValue(key, ex2);
			}
		}

		/// <summary>
		/// Only password is left out of the secure copy; user id is stored protected but stays
		/// visible there.
		/// </summary>
		protected virtual bool IsSecureKey(string key)
		{
			if (key == "password")
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Also lists keys that are not registered in the base table; derived builders can add them
		/// through AddValidKey.
		/// </summary>
		protected virtual bool IsSensitiveKey(string key)
		{
			if (key == "password" || key == "db user" || key == "host user" || key == "db password" || key == "host password" || key == "new password" || key == "user id")
			{
				return true;
			}
			return false;
		}

		protected virtual bool IsKeyRestricted(string key)
		{
			return false;
		}

		protected internal virtual PermissionSet GetPermissionSet()
		{
			return null;
		}

		/// <summary>
		/// The permission set is computed on the first call and reused on later calls.
		/// </summary>
		internal void DemandPermissions()
		{
			if (m_permissionSet == null)
			{
				m_permissionSet = GetPermissionSet();
			}
			m_permissionSet.Demand();
		}

		/// <summary>
		/// Returns the canonical key, or null for an empty or unregistered key.
		/// </summary>
		protected string GetValidKey(string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return null;
			}
			return (string)s_validKeys[key];
		}

		[SpecialName]
		internal bool GetConnectionReset()
		{
			return m_connectionReset;
		}

		[SpecialName]
		internal int GetConnectionRetryCount()
		{
			return m_connectionRetryCount;
		}

		[SpecialName]
		internal int GetConnectionRetryDelay()
		{
			return m_connectionRetryDelay;
		}

		[SpecialName]
		internal int GetConnectionTimeout()
		{
			return m_connectionTimeout;
		}

		[SpecialName]
		internal string GetDefaultSchemaRestriction()
		{
			return m_defaultSchemaRestriction;
		}

		[SpecialName]
		internal int GetEnableTrace()
		{
			return m_enableTrace;
		}

		[SpecialName]
		internal virtual bool GetEnlist()
		{
			return m_enlist;
		}

		[SpecialName]
		internal string GetHostNameInCertificate()
		{
			return m_hostNameInCertificate;
		}

		[SpecialName]
		internal int GetInitialCommandTimeout()
		{
			return m_initialCommandTimeout;
		}

		[SpecialName]
		internal virtual bool IsRedirectEnabled()
		{
			return false;
		}

		[SpecialName]
		internal string GetLicensePath()
		{
			return m_licensePath;
		}

		[SpecialName]
		internal int GetLoadBalanceTimeout()
		{
			return m_loadBalanceTimeout;
		}

		[SpecialName]
		internal int GetMaxPoolSize()
		{
			return m_maxPoolSize;
		}

		[SpecialName]
		internal int GetMinPoolSize()
		{
			return m_minPoolSize;
		}

		[SpecialName]
		internal BindingMode GetParameterMode()
		{
			return m_parameterMode;
		}

		[SpecialName]
		internal ProtectedString GetPassword()
		{
			return m_password;
		}

		[SpecialName]
		internal bool GetPersistSecurityInfo()
		{
			return m_persistSecurityInfo;
		}

		[SpecialName]
		internal bool GetPooling()
		{
			return m_pooling;
		}

		/// <summary>
		/// Overrides the value LoadSettings read from the string.
		/// </summary>
		[SpecialName]
		internal void SetPooling(bool pooling)
		{
			m_pooling = pooling;
		}

		[SpecialName]
		internal bool GetReauthenticationEnabled()
		{
			return m_reauthenticationEnabled;
		}

		[SpecialName]
		internal int GetSchemaCollectionTimeout()
		{
			return m_schemaCollectionTimeout;
		}

		[SpecialName]
		internal CommonSchemaOptions GetSchemaOptions()
		{
			return m_schemaOptions;
		}

		/// <summary>
		/// True only when every bit of option is set. Example: option 0x3 against settings 0x1
		/// gives false; option 0 is always true.
		/// </summary>
		internal bool HasSchemaOption(CommonSchemaOptions option)
		{
			return option == (option & m_schemaOptions);
		}

		[SpecialName]
		internal bool GetShowVsCollections()
		{
			return m_showVSCollections;
		}

		[SpecialName]
		internal bool GetTcpNoDelay()
		{
			return m_tcpNoDelay;
		}

		[SpecialName]
		internal string GetTraceFile()
		{
			return m_traceFile;
		}

		[SpecialName]
		internal bool GetUseCurrentSchema()
		{
			return m_useCurrentSchema;
		}

		[SpecialName]
		internal ProtectedString GetUserId()
		{
			return m_userID;
		}

		[SpecialName]
		internal bool GetValidateServerCertificate()
		{
			return m_validateServerCertificate;
		}

		/// <summary>
		/// Capitalises the first character and each character after a space; example:
		/// "authentication method" becomes "Authentication Method".
		/// </summary>
		private string FormatKeyName(string key)
		{
			char[] array = key.ToCharArray();
			array[0] = char.ToUpper(array[0]);
			for (int i = 1; i < array.Length; i++)
			{
				if (array[i] == ' ')
				{
					i++;
					array[i] = char.ToUpper(array[i]);
				}
			}
			return new string(array);
		}

		/// <summary>
		/// Holds the canonical keys as constants; the values equal the literals registered in the
		/// static constructor.
		/// </summary>
		internal sealed class ConnectionStringKeys
		{
			internal const string ConnectionReset = "connection reset";

			internal const string ConnectionRetryCount = "connection retry count";

			internal const string ConnectionRetryDelay = "connection retry delay";

			internal const string ConnectionTimeout = "connection timeout";

			internal const string DefaultSchemaRestriction = "default schema restriction";

			internal const string EnableTrace = "enable trace";

			internal const string Enlist = "enlist";

			internal const string HostNameInCertificate = "host name in certificate";

			internal const string InitialCommandTimeout = "initial command timeout";

			internal const string LicensePath = "license path";

			internal const string LoadBalanceTimeout = "load balance timeout";

			internal const string MaxNumberOfPools = "max number of pools";

			internal const string MaxPoolSize = "max pool size";

			internal const string MinPoolSize = "min pool size";

			internal const string ParameterMode = "parameter mode";

			internal const string Password = "password";

			internal const string PersistSecurityInfo = "persist security info";

			internal const string Pooling = "pooling";

			internal const string ReauthenticationEnabled = "reauthentication enabled";

			internal const string SchemaCollectionTimeout = "schema collection timeout";

			internal const string SchemaOptions = "schema options";

			internal const string ShowVSCollections = "show vs collections";

			internal const string TCPNoDelay = "tcp no delay";

			internal const string ThrottleCollectionsData = "throttle collections data";

			internal const string TraceFile = "trace file";

			internal const string UseCurrentSchema = "use current schema";

			internal const string UserID = "user id";

			internal const string ValidateServerCertificate = "validate server certificate";

			private ConnectionStringKeys()
			{
			}
		}

		/// <summary>
		/// Holds the defaults as constants; for the keys LoadSettings reads, they equal the
		/// defaults it passes.
		/// </summary>
		internal sealed class ConnectionStringDefaults
		{
			internal const bool ConnectionReset = false;

			internal const int ConnectionRetryCount = 0;

			internal const int ConnectionRetryDelay = 3;

			internal const int ConnectionTimeout = 15;

			internal const string DefaultSchemaRestriction = "";

			internal const int EnableTrace = 0;

			internal const bool Enlist = false;

			internal const string HostNameInCertificate = "";

			internal const int InitialCommandTimeout = 30;

			internal const string LicensePath = "";

			internal const int LoadBalanceTimeout = 0;

			internal const int MaxPoolSize = 100;

			internal const int MinPoolSize = 0;

			internal const string ParameterMode = "ANSI";

			internal const string Password = "";

			internal const bool PersistSecurityInfo = false;

			internal const bool Pooling = true;

			internal const bool ReauthenticationEnabled = false;

			internal const int SchemaCollectionTimeout = 120;

			internal const bool ShowVSCollections = false;

			internal const bool TCPNoDelay = true;

			internal const bool ThrottleCollectionsData = true;

			internal const string TraceFile = "";

			internal const bool UseCurrentSchema = false;

			internal const string UserID = "";

			internal const bool ValidateServerCertificate = true;

			private ConnectionStringDefaults()
			{
			}
		}

		/// <summary>
		/// Upper bounds matching the inclusive limits that LoadSettings enforces.
		/// </summary>
		internal sealed class ConnectionStringLimits
		{
			internal const int LoadBalanceTimeout = 65535;

			internal const int ConnectionRetryDelay = 65535;

			internal const int ConnectionRetryCount = 65535;

			internal const int MaxPoolSize = 65535;

			internal const int MinPoolSize = 65535;

			public ConnectionStringLimits()
			{
			}
		}

		internal sealed class ConnectionStringPlaceholder
		{
			public ConnectionStringPlaceholder()
			{
			}
		}
	}
}
