/*
 * Supplies Kerberos under the mechanism name Kerberos. Credentials are an AnonymousCredential, and
 * each getSecContext call returns a new KerberosContext bound to whatever principal name was last
 * set through PrincipalName. Mechanism checks ignore case.
 */
using System;
using App.Connections;
using Connections;

namespace BriveNia.SuiteAnalyticsConnect.auth
{
  internal class KerberosProvider : ISecurityProvider
  {
    private static string KERBEROS = "Kerberos";

    private string principalName;

    /// <summary>
    /// Call this before getSecContext, or the context receives a null principal name.
    /// </summary>
    internal void PrincipalName(string principalName)
    {
      this.principalName = principalName;
    }

    public CredentialBase acquireCredential(System.Text.StringBuilder principal, string mechanism, CredentialBase.CredentialUsage usage)
    {
      return new AnonymousCredential();
    }

    public ISecurityContext getSecContext(string mechanism, CredentialBase.CredentialUsage usage)
    {
      return new KerberosContext(principalName);
    }

    public string[] getMechs()
    {
      return new string[]
      {
        KERBEROS
      };
    }

    public bool isMechSupported(string mechanism)
    {
      return KERBEROS.Equals(mechanism, StringComparison.InvariantCultureIgnoreCase);
    }

    public bool isMechSupported(string[] mechanisms)
    {
      // A null array matches nothing; otherwise a single case-insensitive match is enough.
      if (mechanisms == null)
      {
        return false;
      }
      for (int i = 0; i < mechanisms.Length; i++)
      {
        if (KERBEROS.Equals(mechanisms[i], StringComparison.InvariantCultureIgnoreCase))
        {
          return true;
        }
      }
      return false;
    }

    protected void Reset()
    {
    }
  }
}
