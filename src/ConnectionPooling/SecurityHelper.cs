/*
 * Reaches three service types named SspiServices, LsaServices and GssServices in a helper assembly
 * that is loaded by name at run time and driven only through reflection. Each Create method loads
 * the assembly and resolves its type once into a static field, then builds a new service object
 * and calls its Initialize. The token, key, name and Close methods reuse that cached type, so they
 * work only after a Create call of the same kind, and only with the object that call returned. GSS
 * sessions share one client object per principal, kept in a synchronized table.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace ConnectionPooling;

internal static class SecurityHelper
{
   /// <summary>
   /// Read only when the helper assembly is first loaded; later changes have no effect because the
   /// assembly is cached.
   /// </summary>
   internal static string AssemblyName;
   internal static string AssemblyPublicKeyToken;
   private static Assembly s_helperAssembly = null;
   private static Type s_sspiType = null;
   private static Type s_lsaServicesType = null;
   private static Type s_gssServicesType = null;
   private static Type s_gssClientType = null;
   /// <summary>
   /// Maps a principal to its client object; nothing in this class removes entries.
   /// </summary>
   private static Hashtable s_gssClients = Hashtable.Synchronized(new Hashtable());

   internal static Assembly LoadHelperAssembly()
   {
      if (s_helperAssembly == null)
      {
         // The helper must carry the same version as the assembly defining ClientIdentity, since
         // that version goes into the strong name.
         string version = ClientIdentity.NoIdentity.GetType().Assembly.GetName().Version.ToString();
         string assemblyString = string.Format(CultureInfo.InvariantCulture, "{0}, Version={1}, Culture=neutral, PublicKeyToken={2}", AssemblyName, version, AssemblyPublicKeyToken);
         try
         {
            s_helperAssembly = Assembly.Load(assemblyString);
         }
         catch (Exception e)
         {
            // A load failure is replaced by an exception built from the name, the version and the
            // original error.
            throw ExceptionFactory.CreateInvalidOperationPair(AssemblyName, version, e);
         }
         if (s_helperAssembly == null)
         {
            throw ExceptionFactory.CreateInvalidOperationPairMessage(AssemblyName, version);
         }
         if (TraceLog.EnableTrace > 0)
         {
            TraceLog.WriteLine("Loaded: " + s_helperAssembly.FullName);
            TraceLog.WriteLine("");
         }
      }
      return s_helperAssembly;
   }

   /// <summary>
   /// Reflection wraps anything the invoked member throws in TargetInvocationException, and this
   /// method rethrows the inner exception so callers see its real type. Only the GSS calls use it,
   /// so SSPI and LSA failures still arrive wrapped.
   /// </summary>
   internal static object InvokeUnwrapped(Type type, string memberName, BindingFlags flags, Binder binder, object target, object[] args)
   {
      object invokeMemberRetval = null;
      try
      {
         invokeMemberRetval = type.InvokeMember(memberName, flags, binder, target, args, CultureInfo.InvariantCulture);
      }
      catch (System.Reflection.TargetInvocationException ex)
      {
         if (ex.InnerException != null)
         {
            throw ex.InnerException;
         }
         throw;
      }
      return invokeMemberRetval;
   }

   /// <summary>
   /// The type lookup runs once, but every call creates a new service object and initialises it
   /// with the package and the target.
   /// </summary>
   internal static object CreateSspiSession(string packageName, string targetName)
   {
      if (s_sspiType == null)
      {
         LoadHelperAssembly();
         s_sspiType = s_helperAssembly.GetType("MiviTra.Security.SspiServices");
      }
      object createInstanceRetval = s_helperAssembly.CreateInstance("MiviTra.Security.SspiServices");
      s_sspiType.InvokeMember("Initialize", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, createInstanceRetval, new object[2] { packageName, targetName }, CultureInfo.InvariantCulture);
      return createInstanceRetval;
   }

   /// <summary>
   /// Uses the type cached by CreateSspiSession; session is the object that call returned.
   /// </summary>
   internal static byte[] GetSspiSecurityToken(object session, byte[] inputToken, int flags)
   {
      return (byte[])s_sspiType.InvokeMember("GetSecurityToken", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, session, new object[2] { inputToken, flags }, CultureInfo.InvariantCulture);
   }

   internal static void CloseSspiSession(object session)
   {
      s_sspiType.InvokeMember("Close", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, session, null, CultureInfo.InvariantCulture);
   }

   /// <summary>
   /// Follows the same pattern as the SSPI path, initialised with the service principal name alone.
   /// </summary>
   internal static object CreateLsaSession(string servicePrincipalName)
   {
      if (s_lsaServicesType == null)
      {
         LoadHelperAssembly();
         s_lsaServicesType = s_helperAssembly.GetType("MiviTra.Security.LsaServices");
      }
      object createInstanceRetval = s_helperAssembly.CreateInstance("MiviTra.Security.LsaServices");
      s_lsaServicesType.InvokeMember("Initialize", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, createInstanceRetval, new object[1] { servicePrincipalName }, CultureInfo.InvariantCulture);
      return createInstanceRetval;
   }

   /// <summary>
   /// This call and the next three rely on the type cached by CreateLsaSession.
   /// </summary>
   internal static byte[] GetKerberosTicket(object session, int flags)
   {
      return (byte[])s_lsaServicesType.InvokeMember("GetKerberosTicket", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, session, new object[1] { flags }, CultureInfo.InvariantCulture);
   }

   internal static byte[] GetSessionKey(object session)
   {
      return (byte[])s_lsaServicesType.InvokeMember("GetSessionKey", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, session, null, CultureInfo.InvariantCulture);
   }

   internal static string GetDomainName(object session)
   {
      return (string)s_lsaServicesType.InvokeMember("GetDomainName", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, session, null, CultureInfo.InvariantCulture);
   }

   internal static string GetClientName(object session)
   {
      return (string)s_lsaServicesType.InvokeMember("GetClientName", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, session, null, CultureInfo.InvariantCulture);
   }

   internal static void CloseLsaSession(object session)
   {
      s_lsaServicesType.InvokeMember("Close", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, session, null, CultureInfo.InvariantCulture);
   }

   internal static object CreateGssSession(string principal, string target)
   {
      if (s_gssServicesType == null)
      {
         // Both GSS types are resolved together, guarded by the services type alone.
         LoadHelperAssembly();
         s_gssServicesType = s_helperAssembly.GetType("MiviTra.Security.GssServices");
         s_gssClientType = s_helperAssembly.GetType("MiviTra.Security.GssClient");
      }
      // Check and add run together under the table's lock, so only one client is created for
      // each principal.
      object client;
      lock (s_gssClients.SyncRoot)
      {
         client = s_gssClients[principal];
         if (client == null)
         {
            client = s_helperAssembly.CreateInstance("MiviTra.Security.GssClient", ignoreCase: false, BindingFlags.Instance | BindingFlags.Public, null, new object[1] { principal }, null, null);
            // Initialize runs before the table entry is added, so if it throws, no entry is left,
            // and the next call for that principal builds a fresh client.
            InvokeUnwrapped(s_gssClientType, "Initialize", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, client, null);
            s_gssClients.Add(principal, client);
         }
      }
      // Each call gets its own services object wrapping the shared client.
      object services = s_helperAssembly.CreateInstance("MiviTra.Security.GssServices", ignoreCase: false, BindingFlags.Instance | BindingFlags.Public, null, new object[1] { client }, null, null);
      // Encoding.Default depends on the runtime, so the target's bytes may differ between runtimes
      // for non-ASCII names.
      byte[] bytes = Encoding.Default.GetBytes(target);
      InvokeUnwrapped(s_gssServicesType, "Initialize", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, services, new object[1] { bytes });
      return services;
   }

   /// <summary>
   /// Needs the type cached by CreateGssSession; errors come back unwrapped.
   /// </summary>
   internal static byte[] GetGssSecurityToken(object session, byte[] inputToken)
   {
      return (byte[])InvokeUnwrapped(s_gssServicesType, "GetSecurityToken", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, session, new object[1] { inputToken });
   }

   internal static void CloseGssSession(object session)
   {
      InvokeUnwrapped(s_gssServicesType, "Close", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, session, null);
   }
}
