/*
 * Supplies NTLM authentication under the mechanism name integrated_nt. acquireCredential maps the
 * requested usage onto an SSPI credential direction and obtains an NtlmCredential handle, and
 * getSecContext hands out a new NtlmContext regardless of its arguments.
 */
using System.Text;
using App.Connections;
using App.Resources;
using Connections;

namespace BriveNia.SuiteAnalyticsConnect.auth
{
  /// <summary>
  /// The SSPI provider. </summary>
  internal class IntegratedNTProvider : ISecurityProvider
  {
    public const string MGSS_NAME = "integrated_nt";

    public const string PACKAGE_NAME = "NTLM";

    public CredentialBase acquireCredential(StringBuilder principal, string mechanism, CredentialBase.CredentialUsage usage)
    {
      int credentialUse;
      switch (usage)
      {
      case CredentialBase.CredentialUsage.MGSS_CREDUSAGE_BOTH:
        // 3, 2 and 1 match SECPKG_CRED_BOTH, SECPKG_CRED_OUTBOUND and SECPKG_CRED_INBOUND; any
        // other usage is an internal error.
        credentialUse = 3;
        break;
      case CredentialBase.CredentialUsage.MGSS_CREDUSAGE_INITIATE:
        credentialUse = 2;
        break;
      case CredentialBase.CredentialUsage.MGSS_CREDUSAGE_ACCEPT:
        credentialUse = 1;
        break;
      default:
        throw OpenAccessException.FromCode(ErrorCode.INTERNALERR_7);
      }
      NtlmCredential credential = new NtlmCredential();
      // The principal argument is ignored; with a null principal and no identity data, SSPI uses
      // the caller's logon.
      int status = SspiNative.AcquireCredentialsHandle(null, PACKAGE_NAME, credentialUse, 0, null, 0, 0, credential.CredentialHandle(), credential.Expiry());
      if (status < 0)
      {
        throw OpenAccessException.FromCodeWithArgs(ErrorCode.SSPI_ACQUIRE_CRED_ERR, new string[]
        {
          StatusText.Format(status)
        });
      }
      return credential;
    }

    public ISecurityContext getSecContext(string mechanism, CredentialBase.CredentialUsage usage)
    {
      return new NtlmContext();
    }

    public string[] getMechs()
    {
      return new string[]
      {
        MGSS_NAME
      };
    }

    public bool isMechSupported(string mechanism)
    {
      // The comparison ignores case, so INTEGRATED_NT also matches.
      return string.Compare(MGSS_NAME, mechanism, true) == 0;
    }
  }
}
