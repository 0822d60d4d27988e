/*
 * Variant of the host credential context whose outgoing request also carries a replacement
 * password. FilterAttributes builds a fresh table holding only the HUID, HPWD and NEWPWD entries
 * that are present and not IsNull. Every other key in the source is dropped.
 */
using System.Collections;
using ConnectionPooling;
using ListCounting;
using BriveNia.SuiteAnalyticsConnect.auth;

namespace AbortSpdu
{
  internal class HostUidPwdNewContext : HostUidPwdContext
  {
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
        value = (ProtectedString)source[HostUIDProvider.CredentialField.NEWPWD];
        if (value != null && !value.IsNull())
        {
          hashtable[HostUIDProvider.CredentialField.NEWPWD] = value;
        }
      }
      // Null only when source was null; otherwise a table that may be empty.
      return hashtable;
    }
  }
}
