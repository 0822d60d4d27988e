/*
 * Username/password context for the plain UID and PWD entries. The getters read them from the
 * attributes set on the context, and FilterAttributes passes only those two into the negotiation
 * request. Absent or IsNull values are omitted, and a null source yields null.
 */
using System.Collections;
using App.Connections;
using ConnectionPooling;
using BriveNia.SuiteAnalyticsConnect.auth;

namespace ListCounting
{
  internal class UidPwdContext : FilteredSecContext
  {
    internal override ProtectedString GetUid()
    {
      // A present entry that is not a ProtectedString makes the cast throw InvalidCastException.
      if (attributes != null)
      {
        return (ProtectedString)attributes[HostUIDProvider.CredentialField.UID];
      }
      return null;
    }

    internal override ProtectedString GetPwd()
    {
      if (attributes != null)
      {
        return (ProtectedString)attributes[HostUIDProvider.CredentialField.PWD];
      }
      return null;
    }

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
      }
      return hashtable;
    }
  }
}
