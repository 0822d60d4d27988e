namespace App.Resources
{
	/// <summary>
	/// SuiteAnalytics Connect driver specific SSP constants.  These
	/// constants are used for setting and checking SSP client contexts.
	/// </summary>
	internal abstract class LogonConstants
	{
		/// <summary>
		/// The string representation of the client context used when SuiteAnalytics Connect
		/// driver logon info is encrypted with the basic encryption protocol.
		/// </summary>
		internal const string UID_PWD = "DBMSLogon(UID,PWD)";

		/// <summary>
		/// The string representation of the client context used when SuiteAnalytics Connect
		/// driver logon info, which is database specific, is encrypted with the basic
		/// encryption protocol.
		/// </summary>
		internal const string DBUID_DBPWD = "DBMSLogon(DBUID,DBPWD)";

		/// <summary>
		/// The string representation of the client context used for operating system
		/// integrated logon.
		/// </summary>
		internal const string OS_INTEGRATED = "OSIntegrated";
	}

}
