/*
 * Variant of the plain username/password context whose outgoing request also carries a replacement
 * password. FilterAttributes builds a fresh table holding only the UID, PWD and NEWPWD entries
 * that are present and not IsNull. Any other key in the source is dropped.
 */
using System.Collections;
using ConnectionPooling;
using ListCounting;
using BriveNia.SuiteAnalyticsConnect.auth;

namespace AbortSpdu
{
  internal class UidPwdNewContext : UidPwdContext
  {
    internal override Hashtable FilterAttributes(Hashtable source)
    {
      Hashtable hashtable = null;
      if (source != null)
      {
        hashtable = new Hashtable();
        ProtectedString value = (ProtectedString)source[HostUIDProvider.CredentialField.UID];
        if (value != null && !value.IsNull())
        {
          hashtable[HostUIDProvider.CredentialField.UID] = value;
        }
        value = (ProtectedString)source[HostUIDProvider.CredentialField.PWD];
        if (value != null && !value.IsNull())
        {
          hashtable[HostUIDProvider.CredentialField.PWD] = value;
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
