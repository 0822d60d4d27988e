using System.Collections;
using App.Core;
using App.Resources;
using ConnectionPooling;
using Connections;
using BriveNia.SuiteAnalyticsConnect.auth;

namespace App.Connections
{

  /// <summary>
  /// Negotiation token for the user-ID/password exchange. Each field goes on the wire under a
  /// numeric tag equal to the ATTRIB_ constant of the same name, so the writer and the reader must
  /// agree on these numbers.
  /// </summary>
  internal class NegotiationToken : ISecurityToken
  {
    private const int ATTRIB_VERSION = 1;
    private const int ATTRIB_MINVERSION = 2;
    private const int ATTRIB_MAXVERSION = 3;
    private const int ATTRIB_UID = 4;
    private const int ATTRIB_PWD = 5;
    private const int ATTRIB_HUID = 6;
    private const int ATTRIB_HPWD = 7;
    private const int ATTRIB_AUTHMECH = 8;
    private const int ATTRIB_ACCEPTORSTATE = 9;
    private const int ATTRIB_NEWPWD = 10;
    private const int ATTRIB_PROMPTENABLED = 11;

    private Hashtable properties_;
    private object version_;
    private object minVersion_;
    private object maxVersion_;
    private object acceptorState_;
    /// <summary>
    /// Starts as a boxed false, so a new token writes tag 11 unless this is set to null.
    /// </summary>
    private object promptEnabled_ = false;

    internal NegotiationToken()
    {
    }

    internal virtual Hashtable GetProperties()
    {
      return properties_;
    }

    internal virtual void SetProperties(Hashtable properties)
    {
      properties_ = properties;
    }

    internal virtual object GetVersion()
    {
      return version_;
    }

    internal virtual void SetVersion(object version)
    {
      version_ = version;
    }

    internal virtual object GetMinVersion()
    {
      return minVersion_;
    }

    internal virtual void SetMinVersion(object minVersion)
    {
      minVersion_ = minVersion;
    }

    internal virtual object GetMaxVersion()
    {
      return maxVersion_;
    }

    internal virtual void SetMaxVersion(object maxVersion)
    {
      maxVersion_ = maxVersion;
    }

    internal virtual object GetAcceptorState()
    {
      return acceptorState_;
    }

    internal virtual void SetAcceptorState(object acceptorState)
    {
      acceptorState_ = acceptorState;
    }

    internal virtual object PromptEnabled()
    {
      return promptEnabled_;
    }

    internal virtual void SetPromptEnabled(object promptEnabled)
    {
      promptEnabled_ = promptEnabled;
    }

    void ISecurityToken.streamToken(WireWriter stream)
    {
      AttributeMap attributes = new AttributeMap();
      AttributeMap extensions = new AttributeMap();
      // Version fields are written only when they hold a boxed int; null or any other type is left
      // out.
      if (version_ is int)
      {
        attributes.AddInteger(1, (int)version_);
      }
      if (minVersion_ is int)
      {
        attributes.AddInteger(2, (int)minVersion_);
      }
      if (maxVersion_ is int)
      {
        attributes.AddInteger(3, (int)maxVersion_);
      }
      // properties_ must be set before streaming. A credential is written only when its entry
      // exists and does not hold a null value.
      ProtectedString value = (ProtectedString)properties_[HostUIDProvider.CredentialField.UID];
      if (value != null && !value.IsNull())
      {
        attributes.AddEncryptedString(4, value);
      }
      value = (ProtectedString)properties_[HostUIDProvider.CredentialField.PWD];
      if (value != null && !value.IsNull())
      {
        attributes.AddEncryptedString(5, value);
      }
      value = (ProtectedString)properties_[HostUIDProvider.CredentialField.HUID];
      if (value != null && !value.IsNull())
      {
        attributes.AddEncryptedString(6, value);
      }
      value = (ProtectedString)properties_[HostUIDProvider.CredentialField.HPWD];
      if (value != null && !value.IsNull())
      {
        attributes.AddEncryptedString(7, value);
      }
      // A non-null acceptorState_ must be a boxed int, or the cast throws.
      if (acceptorState_ != null)
      {
        attributes.AddInteger(9, (int)acceptorState_);
      }
      value = (ProtectedString)properties_[HostUIDProvider.CredentialField.NEWPWD];
      if (value != null && !value.IsNull())
      {
        attributes.AddEncryptedString(10, value);
      }
      if (promptEnabled_ != null)
      {
        attributes.AddBoolean(11, (bool)promptEnabled_);
      }
      // The attribute map is followed by an empty extension map; unstreamToken reads both, in this
      // same order.
      attributes.Serialize(stream);
      extensions.Serialize(stream);
    }

    void ISecurityToken.unstreamToken(WireReader stream)
    {
      // Reading replaces every field. properties_ gets a new table that holds only the credentials
      // found in the stream.
      properties_ = new Hashtable();
      AttributeMap attributes = new AttributeMap();
      AttributeMap extensions = new AttributeMap();
      attributes.Deserialize(stream);
      extensions.Deserialize(stream);
      version_ = attributes.GetObject(1);
      minVersion_ = attributes.GetObject(2);
      maxVersion_ = attributes.GetObject(3);
      ProtectedString value;
      if ((value = attributes.GetEncryptedString(4)) != null)
      {
        properties_.Add(HostUIDProvider.CredentialField.UID, value);
      }
      if ((value = attributes.GetEncryptedString(5)) != null)
      {
        properties_.Add(HostUIDProvider.CredentialField.PWD, value);
      }
      if ((value = attributes.GetEncryptedString(6)) != null)
      {
        properties_.Add(HostUIDProvider.CredentialField.HUID, value);
      }
      if ((value = attributes.GetEncryptedString(7)) != null)
      {
        properties_.Add(HostUIDProvider.CredentialField.HPWD, value);
      }
      acceptorState_ = attributes.GetObject(9);
      if ((value = attributes.GetEncryptedString(10)) != null)
      {
        properties_.Add(HostUIDProvider.CredentialField.NEWPWD, value);
      }
      promptEnabled_ = attributes.FindObject(11);
    }
  }
}
