/*
 * Security provider for four OSLogon mechanism names. getSecContext compares a mechanism name
 * case-insensitively and maps it to a fresh context object, and isMechSupported accepts the same
 * four names. acquireCredential ignores its arguments and returns an anonymous credential.
 */
using System.Text;
using Connections;
using App.Resources;

namespace BriveNia.SuiteAnalyticsConnect.auth
{
	internal class HostUIDProvider : ISecurityProvider
	{
		/// <summary>
		/// These constants hold the same text as the literals used below, so renaming a mechanism
		/// means changing each literal as well.
		/// </summary>
		private abstract class MechanismNames
		{
			internal const string UID_PWD = "OSLogon(Uid,Pwd)";

			internal const string HUID_HPWD = "OSLogon(Huid,Hpwd)";

			internal const string UID_PWD_NEWPWD = "OSLogon(Uid,Pwd,Npwd)";

			internal const string HUID_HPWD_NEWPWD = "OSLogon(Huid,Hpwd,Npwd)";

			protected MechanismNames()
			{
			}
		}

		internal enum CredentialField
		{
			UID,
			PWD,
			HUID,
			HPWD,
			NEWPWD
		}

		private const int VERSION = 1;

		internal const int MINVERSION = 1;

		internal const int MAXVERSION = 1;

		/// <summary>
		/// getMechs hands out this array itself, so a caller that writes into it changes the list
		/// for every caller.
		/// </summary>
		private static string[] supportedMechanisms = new string[]
		{
			"OSLogon(Uid,Pwd)",
			"OSLogon(Huid,Hpwd)",
			"OSLogon(Uid,Pwd,Npwd)",
			"OSLogon(Huid,Hpwd,Npwd)"
		};

		CredentialBase ISecurityProvider.acquireCredential(StringBuilder info, string mechanism, CredentialBase.CredentialUsage usage)
		{
			return new App.Connections.AnonymousCredential();
		}

		ISecurityContext ISecurityProvider.getSecContext(string mechanism, CredentialBase.CredentialUsage usage)
		{
			// A null mechanism compares as unequal to every name, so it ends in AUTH_BAD_MECH.
			if (string.Compare("OSLogon(Uid,Pwd)", mechanism, true) == 0)
			{
				return new ListCounting.UidPwdContext();
			}
			if (string.Compare("OSLogon(Huid,Hpwd)", mechanism, true) == 0)
			{
				return new ListCounting.HostUidPwdContext();
			}
			if (string.Compare("OSLogon(Uid,Pwd,Npwd)", mechanism, true) == 0)
			{
				return new AbortSpdu.UidPwdNewContext();
			}
			if (string.Compare("OSLogon(Huid,Hpwd,Npwd)", mechanism, true) == 0)
			{
				return new AbortSpdu.HostUidPwdNewContext();
			}
			throw new AuthException(ErrorCode.AUTH_BAD_MECH);
		}

		string[] ISecurityProvider.getMechs()
		{
			return supportedMechanisms;
		}

		bool ISecurityProvider.isMechSupported(string mechanism)
		{
			// Must accept exactly the names getSecContext handles, or a mechanism reported as
			// supported would fail there with AUTH_BAD_MECH.
			if (string.Compare("OSLogon(Uid,Pwd)", mechanism, true) == 0 || string.Compare("OSLogon(Huid,Hpwd)", mechanism, true) == 0 || string.Compare("OSLogon(Uid,Pwd,Npwd)", mechanism, true) == 0 || string.Compare("OSLogon(Huid,Hpwd,Npwd)", mechanism, true) == 0)
			{
				return true;
			}
			return false;
		}
	}
}
