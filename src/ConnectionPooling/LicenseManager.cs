using System;

namespace ConnectionPooling;

/// <summary>
/// Client-side licence state, read by ConnectionPoolManager.AcquireConnection and OpenAccessSession.
/// This build carries no product key and no licence: the server licence check answers "not
/// licensed" (the server enforces its own licence), no client CPU limit is licensed, and there is
/// no licence or brand information.
/// </summary>
internal static class LicenseManager
{
   private static volatile bool s_licenseChecked;

   internal static bool IsLicenseChecked()
   {
      return s_licenseChecked;
   }

   /// <summary>
   /// No product key is held by this build.
   /// </summary>
   internal static string GetProductKey()
   {
      return null;
   }

   /// <summary>
   /// Records that the check ran. Nothing can be verified without a product key and a licence, so
   /// the answer is "not licensed" whatever path is given.
   /// </summary>
   internal static bool CheckServerLicense(string licensePath, string productKey, DatabaseVendor vendor)
   {
      s_licenseChecked = true;
      return false;
   }

   internal static int GetCpuCount()
   {
      return Environment.ProcessorCount;
   }

   /// <summary>
   /// 0: no licence grants a CPU count.
   /// </summary>
   internal static int GetLicensedCpuCount()
   {
      return 0;
   }

   internal static bool HasCpuLimit()
   {
      return GetLicensedCpuCount() > 0;
   }

   /// <summary>
   /// More CPUs than licensed is an error; no limit, or within it, passes.
   /// </summary>
   internal static DiagnosticSeverity CheckCpuCount(DatabaseVendor vendor)
   {
      if (HasCpuLimit() && GetCpuCount() > GetLicensedCpuCount())
      {
         return DiagnosticSeverity.Error;
      }
      return DiagnosticSeverity.None;
   }

   /// <summary>
   /// Licence and brand information of this installation; both null when no licence is present.
   /// </summary>
   internal static void GetLicenseInfo(out string licenseInfo, out string brandInfo)
   {
      licenseInfo = null;
      brandInfo = null;
   }
}
