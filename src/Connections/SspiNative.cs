/*
 * Static facade over one shared SecurityPackage provider, created when the class is first used.
 * Each wrapper forwards its arguments unchanged and returns the raw SSPI status. GetMaxTokenSize
 * is the only member with logic of its own: it queries the package info, reads the maximum token
 * size out of the returned structure, and frees the buffer SSPI allocated. The constants name the
 * SSPI values that callers pass or compare against.
 */
using System.Runtime.InteropServices;

namespace Connections
{
  /// <summary>
  /// Native API wrappers.</summary>
  internal class SspiNative
  {
    internal const int HEAP_ZERO_MEMORY = 8;

    internal const int SEC_WINNT_AUTH_IDENTITY_ANSI = 1;

    internal const int SEC_WINNT_AUTH_IDENTITY_UNICODE = 2;

    internal const int SECBUFFER_TOKEN = 2;

    internal const int SECURITY_NATIVE_DREP = 16;

    internal const int SECPKG_CRED_INBOUND = 1;

    internal const int SECPKG_CRED_OUTBOUND = 2;

    internal const int SECPKG_CRED_BOTH = 3;

    /// <summary>
    /// Positive informational statuses: the first asks for another leg, the second asks for
    /// CompleteAuthToken before sending, and the third asks for both.
    /// </summary>
    internal const int SEC_I_CONTINUE_NEEDED = 590610;

    internal const int SEC_I_COMPLETE_NEEDED = 590611;

    internal const int SEC_I_COMPLETE_AND_CONTINUE = 590612;

    internal const int ASC_REQ_DELEGATE = 1;

    private static SecurityPackage sspi_ = SecurityPackage.CreateProvider();

    internal static int QuerySecurityPackageInfo(string packageName, ref nint packageInfo)
    {
      return sspi_.QuerySecurityPackageInfo(packageName, ref packageInfo);
    }

    internal static int FreeContextBuffer(nint buffer)
    {
      return sspi_.FreeContextBuffer(buffer);
    }

    /// <summary>
    /// context is null on the first leg and holds the existing handle afterwards. newContext
    /// receives the resulting handle, and the output buffer's size is rewritten with the token
    /// length.
    /// </summary>
    internal static int InitializeSecurityContext(SecHandle credential, [In, Out] SecHandle context, string targetName, int contextReq, int reserved1, int targetDataRep, [In, Out] SecBufferDesc input, int reserved2, [In, Out] SecHandle newContext, [In, Out] SecBufferDesc output, out int contextAttributes, [Out] SecTimeStamp expiry)
    {
      return sspi_.InitializeSecurityContext(credential, context, targetName, contextReq, reserved1, targetDataRep, input, reserved2, newContext, output, out contextAttributes, expiry);
    }

    internal static int AcquireCredentialsHandle(string principal, string packageName, int credentialUse, int logonId, SecAuthIdentity authData, int getKeyFunction, int getKeyArgument, [Out] SecHandle credential, [Out] SecTimeStamp expiry)
    {
      return sspi_.AcquireCredentialsHandle(principal, packageName, credentialUse, logonId, authData, getKeyFunction, getKeyArgument, credential, expiry);
    }

    internal static int AcceptSecurityContext(SecHandle credential, SecHandle context, SecBufferDesc input, int contextReq, int targetDataRep, [In, Out] SecHandle newContext, [In, Out] SecBufferDesc output, ref int contextAttributes, [Out] SecTimeStamp expiry)
    {
      return sspi_.AcceptSecurityContext(credential, context, input, contextReq, targetDataRep, newContext, output, ref contextAttributes, expiry);
    }

    internal static int CompleteAuthToken(SecHandle context, SecBufferDesc token)
    {
      return sspi_.CompleteAuthToken(context, token);
    }

    internal static int DeleteSecurityContext(SecHandle context)
    {
      return sspi_.DeleteSecurityContext(context);
    }

    internal static int FreeCredentialsHandle(SecHandle credential)
    {
      return sspi_.FreeCredentialsHandle(credential);
    }

    internal static int GetMaxTokenSize(string packageName, out int maxTokenSize)
    {
      nint packageInfo;
      packageInfo = default(nint);
      int status = QuerySecurityPackageInfo(packageName, ref packageInfo);
      // On any nonzero status, the size is reported as 0 and no buffer is freed.
      if (status != 0)
      {
        maxTokenSize = 0;
        return status;
      }
      SecPkgInfo info;
      info = new SecPkgInfo();
      Marshal.PtrToStructure(packageInfo, info);
      maxTokenSize = (int)info.cbMaxToken;
      // SSPI allocated this buffer, so it is released with FreeContextBuffer once the size has
      // been read.
      FreeContextBuffer(packageInfo);
      return status;
    }
  }
}
