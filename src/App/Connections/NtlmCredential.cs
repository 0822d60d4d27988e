/*
 * Owns an SSPI credential handle and its expiry, which AcquireCredentialsHandle fills in place
 * through the objects returned by CredentialHandle and Expiry. The handle is freed through Dispose
 * or the finalizer. Zeroing both halves afterwards makes credValid false, so a repeat call does
 * nothing.
 */
using Connections;

namespace App.Connections
{

  internal class NtlmCredential : CredentialBase
  {
    private SecHandle hcred_;
    private SecTimeStamp tsExpiry_;

    public NtlmCredential()
    {
      hcred_ = new SecHandle();
      tsExpiry_ = new SecTimeStamp();
    }

    public override void Dispose()
    {
      ReleaseHandle();
      System.GC.SuppressFinalize(this);
    }

    ~NtlmCredential()
    {
      ReleaseHandle();
    }

    public bool credValid()
    {
      return !(CredentialHandle().dwLower == 0) && !(CredentialHandle().dwUpper == 0);
    }

    public SecHandle CredentialHandle()
    {
      return hcred_;
    }

    public SecTimeStamp Expiry()
    {
      return tsExpiry_;
    }

    private void ReleaseHandle()
    {
      if (credValid())
      {
        SspiNative.FreeCredentialsHandle(hcred_);
        hcred_.dwLower = (hcred_.dwUpper = 0);
      }
    }
  }
}
