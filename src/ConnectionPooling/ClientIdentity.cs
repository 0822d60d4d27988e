using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Security.Principal;

namespace ConnectionPooling;

/// <summary>
/// The identity a session pool is keyed on. Pools compare identities by reference, so one
/// instance is kept per Windows user; NoIdentity is shared by every caller otherwise.
/// </summary>
internal sealed class ClientIdentity
{
   internal static readonly ClientIdentity NoIdentity = new ClientIdentity(null);

   private static readonly Dictionary<string, ClientIdentity> s_identities = new Dictionary<string, ClientIdentity>();

   private readonly string m_userSid;

   private ClientIdentity(string userSid)
   {
      this.m_userSid = userSid;
   }

   [SupportedOSPlatform("windows")]
   internal static ClientIdentity GetCurrent()
   {
      string sid;
      using (WindowsIdentity current = WindowsIdentity.GetCurrent())
      {
         sid = current.User.Value;
      }
      lock (s_identities)
      {
         if (!s_identities.TryGetValue(sid, out ClientIdentity identity))
         {
            identity = new ClientIdentity(sid);
            s_identities.Add(sid, identity);
         }
         return identity;
      }
   }
}
