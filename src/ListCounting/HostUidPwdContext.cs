/*
 * Username/password context for host credentials. It takes the uid and password from the HUID and
 * HPWD entries of the attributes set on the context. Only those two entries go into the
 * negotiation request, and any that are missing or IsNull are skipped.
 */
using System.Collections;
using App.Connections;
using ConnectionPooling;
using BriveNia.SuiteAnalyticsConnect.auth;

namespace ListCounting
{
  internal class HostUidPwdContext : FilteredSecContext
  {
    private const string HUID = "HUID";
    private const string HPWD = "HPWD";

    internal override ProtectedString GetUid()
    {
      // With no attributes set, both getters return null, so initSecContext fails with
      // AUTH_NO_CRED.
      if (attributes == null)
      {
        return null;
      }
      return (ProtectedString)attributes[HostUIDProvider.CredentialField.HUID];
    }

    internal override ProtectedString GetPwd()
    {
      if (attributes == null)
      {
        return null;
      }
      return (ProtectedString)attributes[HostUIDProvider.CredentialField.HPWD];
    }

    internal override Hashtable FilterAttributes(Hashtable source)
    {
      Hashtable hashtable = null;
      if (source != null)
      {
        hashtable = new Hashtable();
        ProtectedString value = (ProtectedString)source[HostUIDProvider.CredentialField.HUID];
        if (value != null && !value.IsNull())
        {
          hashtable[HostUIDProvider.CredentialField.HUID] = value;
        }
        value = (ProtectedString)source[HostUIDProvider.CredentialField.HPWD];
        if (value != null && !value.IsNull())
        {
          hashtable[HostUIDProvider.CredentialField.HPWD] = value;
        }
      }
      return hashtable;
    }
  }
}
