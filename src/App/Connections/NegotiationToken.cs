/*
 * Carries the username/password negotiation that FilteredSecContext exchanges: version bounds, the
 * acceptor state, a prompt flag, and credential strings held in a properties table keyed by
 * credential field. On the wire it is an attribute map keyed by the ATTRIB_ numbers, followed by
 * an empty extensions map. Integers are written only when the field holds an int, and credentials
 * are written as encrypted strings only when present and not IsNull. Reading rebuilds every field
 * from scratch, so a token read from the stream has a fresh properties table holding only the
 * credentials found.
 */
using System.Collections;
using App.Core;
using App.Resources;
using ConnectionPooling;
using Connections;
using BriveNia.SuiteAnalyticsConnect.auth;

namespace App.Connections
{

  internal class NegotiationToken : ISecurityToken
  {
    /// <summary>
    /// streamToken and unstreamToken use the same tags, so a value written under one tag is read
    /// back under that tag.
    /// </summary>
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
    /// Defaults to false, so a newly built token sends the prompt flag as false unless
    /// SetPromptEnabled changes it.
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
      // Unset or non-int version fields are left out of the map rather than written.
      if (version_ is int)
      {
        attributes.AddInteger(ATTRIB_VERSION, (int)version_);
      }
      if (minVersion_ is int)
      {
        attributes.AddInteger(ATTRIB_MINVERSION, (int)minVersion_);
      }
      if (maxVersion_ is int)
      {
        attributes.AddInteger(ATTRIB_MAXVERSION, (int)maxVersion_);
      }
      // Indexing properties_ requires SetProperties to have been given a non-null table; a missing
      // key yields null and is skipped.
      ProtectedString value = (ProtectedString)properties_[HostUIDProvider.CredentialField.UID];
      if (value != null && !value.IsNull())
      {
        attributes.AddEncryptedString(ATTRIB_UID, value);
      }
      value = (ProtectedString)properties_[HostUIDProvider.CredentialField.PWD];
      if (value != null && !value.IsNull())
      {
        attributes.AddEncryptedString(ATTRIB_PWD, value);
      }
      value = (ProtectedString)properties_[HostUIDProvider.CredentialField.HUID];
      if (value != null && !value.IsNull())
      {
        attributes.AddEncryptedString(ATTRIB_HUID, value);
      }
      value = (ProtectedString)properties_[HostUIDProvider.CredentialField.HPWD];
      if (value != null && !value.IsNull())
      {
        attributes.AddEncryptedString(ATTRIB_HPWD, value);
      }
      // The acceptor state is written whenever it is set, and the cast requires it to be an int.
      if (acceptorState_ != null)
      {
        attributes.AddInteger(ATTRIB_ACCEPTORSTATE, (int)acceptorState_);
      }
      value = (ProtectedString)properties_[HostUIDProvider.CredentialField.NEWPWD];
      if (value != null && !value.IsNull())
      {
        attributes.AddEncryptedString(ATTRIB_NEWPWD, value);
      }
      if (promptEnabled_ != null)
      {
        attributes.AddBoolean(ATTRIB_PROMPTENABLED, (bool)promptEnabled_);
      }
      // The extensions map is always written empty, and unstreamToken reads it back in the same
      // order.
      attributes.Serialize(stream);
      extensions.Serialize(stream);
    }

    void ISecurityToken.unstreamToken(WireReader stream)
    {
      // A new table replaces any earlier properties, so fields absent from the stream do not
      // linger.
      properties_ = new Hashtable();
      AttributeMap attributes = new AttributeMap();
      AttributeMap extensions = new AttributeMap();
      attributes.Deserialize(stream);
      extensions.Deserialize(stream);
      version_ = attributes.GetObject(ATTRIB_VERSION);
      minVersion_ = attributes.GetObject(ATTRIB_MINVERSION);
      maxVersion_ = attributes.GetObject(ATTRIB_MAXVERSION);
      ProtectedString value;
      // Add throws on a duplicate key, but each credential field is added at most once here.
      if ((value = attributes.GetEncryptedString(ATTRIB_UID)) != null)
      {
        properties_.Add(HostUIDProvider.CredentialField.UID, value);
      }
      if ((value = attributes.GetEncryptedString(ATTRIB_PWD)) != null)
      {
        properties_.Add(HostUIDProvider.CredentialField.PWD, value);
      }
      if ((value = attributes.GetEncryptedString(ATTRIB_HUID)) != null)
      {
        properties_.Add(HostUIDProvider.CredentialField.HUID, value);
      }
      if ((value = attributes.GetEncryptedString(ATTRIB_HPWD)) != null)
      {
        properties_.Add(HostUIDProvider.CredentialField.HPWD, value);
      }
      acceptorState_ = attributes.GetObject(ATTRIB_ACCEPTORSTATE);
      if ((value = attributes.GetEncryptedString(ATTRIB_NEWPWD)) != null)
      {
        properties_.Add(HostUIDProvider.CredentialField.NEWPWD, value);
      }
      promptEnabled_ = attributes.FindObject(ATTRIB_PROMPTENABLED);
    }
  }
}
