/*
 * A security provider that offers one mechanism, named Anonymous. Every credential and context it
 * returns is the anonymous kind, whatever principal, mechanism or usage is passed.
 */
using App.Connections;
using Connections;
using System.Text;

namespace BriveNia.SuiteAnalyticsConnect.auth
{
	internal class AnonymousProvider : ISecurityProvider
	{
		private const string MGSSNAME = "Anonymous";

		public CredentialBase acquireCredential(StringBuilder principal, string mechanism, CredentialBase.CredentialUsage usage)
		{
			return new AnonymousCredential();
		}

		public ISecurityContext getSecContext(string mechanism, CredentialBase.CredentialUsage usage)
		{
			return new AnonymousSecContext();
		}

		public string[] getMechs()
		{
			return new string[] {MGSSNAME};
		}

		public bool isMechSupported(string mechanism)
		{
			// The comparison ignores case, so "anonymous" or "ANONYMOUS" also matches.
			return string.Compare(MGSSNAME, mechanism, true) == 0;
		}
	}
}
