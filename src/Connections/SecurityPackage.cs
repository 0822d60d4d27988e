/*
 * Selects and exposes a set of Windows SSPI entry points (security package queries, credential
 * handles, security contexts, auth tokens, buffer freeing) as delegate fields on one abstract
 * type, so callers invoke them without knowing which implementation is behind them. CreateProvider
 * checks the OS version once per call and returns either NativeSspiProvider, which binds every
 * field directly to secur32 exports, or SspiInterop. Callers must obtain an instance from
 * CreateProvider and then call through its fields.
 */
using Connections;

namespace Connections
{
    /// <summary>
    /// Abstract holder for the SSPI delegate fields; a derived class has to assign each field
    /// before any caller uses it.
    /// </summary>
    internal abstract class SecurityPackage
    {
        /// <summary>
        /// Protected so only derived providers construct it; it assigns nothing, so every delegate
        /// field starts out null.
        /// </summary>
        protected SecurityPackage()
        {
        }

        /// <summary>
        /// Every delegate field is public to the assembly and mutable, so callers go through these
        /// fields rather than calling secur32 directly; invoking one a provider left unassigned
        /// throws a NullReferenceException.
        /// </summary>
        internal SecurityPackage.QuerySecurityPackageInfoDelegate QuerySecurityPackageInfo;

        internal SecurityPackage.FreeContextBufferDelegate FreeContextBuffer;

        internal SecurityPackage.InitializeSecurityContextDelegate InitializeSecurityContext;

        internal SecurityPackage.AcquireCredentialsHandleDelegate AcquireCredentialsHandle;

        internal SecurityPackage.AcceptSecurityContextDelegate AcceptSecurityContext;

        internal SecurityPackage.CompleteAuthTokenDelegate CompleteAuthToken;

        internal SecurityPackage.DeleteSecurityContextDelegate DeleteSecurityContext;

        internal SecurityPackage.FreeCredentialsHandleDelegate FreeCredentialsHandle;

        /// <summary>
        /// Platform id that GetVersionExA reports for the NT family; IsLegacyWindowsNt compares
        /// against the literal 2 rather than this constant.
        /// </summary>
        internal const int VER_PLATFORM_WIN32_NT = 2;

        /// <summary>
        /// The ANSI entry point fills the passed OsVersionInfo in place and returns false on
        /// failure, which IsLegacyWindowsNt turns into an exception.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "GetVersionExA")]
        internal static extern bool GetVersionExA([System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Out] OsVersionInfo versionInfo);

        /// <summary>
        /// True only for NT-family systems with major version 4 or lower. For example NT 4.0
        /// reports platform 2 and major 4, giving true, while major 5 or any non-NT platform id
        /// gives false.
        /// </summary>
        internal static bool IsLegacyWindowsNt()
        {
            OsVersionInfo versionInfo = new OsVersionInfo();
            if (GetVersionExA(versionInfo))
            {
                // Both conditions must hold: a platform id other than 2 yields false whatever the
                // major version is.
                return versionInfo.dwPlatformId == 2 && !(versionInfo.dwMajorVersion > 4);
            }
            else
            {
                // A failed version query is not treated as either answer; it throws a message-less
                // System.Exception that propagates out of CreateProvider, so no provider is
                // returned.
                throw new System.Exception();
            }
        }

        /// <summary>
        /// Builds a new provider on each call and re-queries the OS version every time.
        /// </summary>
        internal static SecurityPackage CreateProvider()
        {
            // Every system that is not legacy NT, including non-NT platform ids, gets the direct
            // secur32 binding; only NT with major version 4 or lower gets SspiInterop.
            if (!SecurityPackage.IsLegacyWindowsNt())
            {
                return new global::App.Connections.NativeSspiProvider();
            }
            else
            {
                return new global::App.Connections.SspiInterop();
            }
        }

        /// <summary>
        /// The native call writes a pointer to the package information into pPackageInfo, and that
        /// block is meant to be released through FreeContextBuffer.
        /// </summary>
        internal delegate int QuerySecurityPackageInfoDelegate(string PackageName, ref nint pPackageInfo);

        /// <summary>
        /// The context attributes come back through the out int, and both Reserved parameters are
        /// plain ints that the caller supplies.
        /// </summary>
        internal delegate int InitializeSecurityContextDelegate(SecHandle phCredential, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Out] SecHandle phContext, string pszTargetName, int fContextReq, int Reserved1, int targetDataRep, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Out] SecBufferDesc pInput, int Reserved2, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Out] SecHandle phNewContext, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Out] SecBufferDesc pOutput, out int pfContextAttr, [System.Runtime.InteropServices.Out] SecTimeStamp ptsExpiry);

        internal delegate int AcceptSecurityContextDelegate(SecHandle phCredential, SecHandle phContext, SecBufferDesc pInput, int fContextReq, int targetDataRep, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Out] SecHandle phNewContext, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Out] SecBufferDesc pOutput, ref int pfContextAttr, [System.Runtime.InteropServices.Out] SecTimeStamp ptsExpiry);

        internal delegate int DeleteSecurityContextDelegate(SecHandle phContext);

        internal delegate int FreeContextBufferDelegate(nint pvContextBuffer);

        /// <summary>
        /// The logon id and key-function parameters are typed as int here, so callers can pass only
        /// integer values for them, not pointers.
        /// </summary>
        internal delegate int AcquireCredentialsHandleDelegate(string pszPrincipal, string pszPackage, int fCredentialUse, int pvLogonId, SecAuthIdentity pAuthData, int pGetKeyFn, int pvGetKeyArgument, [System.Runtime.InteropServices.Out] SecHandle phCredential, [System.Runtime.InteropServices.Out] SecTimeStamp ptsExpiry);

        internal delegate int CompleteAuthTokenDelegate(SecHandle phContext, SecBufferDesc pToken);

        internal delegate int FreeCredentialsHandleDelegate(SecHandle phContext);
    }
}
namespace App.Connections
{
    /// <summary>
    /// Binds each SecurityPackage delegate field to a secur32 export declared below.
    /// </summary>
    internal class NativeSspiProvider : global::Connections.SecurityPackage
    {
        /// <summary>
        /// The entry points that take strings use the ANSI "A" exports, so those strings are
        /// marshalled as ANSI.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("secur32", EntryPoint = "QuerySecurityPackageInfoA")]
        internal static extern int NativeQuerySecurityPackageInfoA(string packageName, ref nint packageInfo);

        [System.Runtime.InteropServices.DllImport("secur32", EntryPoint = "FreeContextBuffer")]
        internal static extern int NativeFreeContextBuffer(nint contextBuffer);

        [System.Runtime.InteropServices.DllImport("secur32", EntryPoint = "InitializeSecurityContextA")]
        internal static extern int NativeInitializeSecurityContextA(global::Connections.SecHandle credential, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Out] global::Connections.SecHandle context, string targetName, int contextRequirements, int reserved1, int targetDataRepresentation, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Out] global::Connections.SecBufferDesc input, int reserved2, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Out] global::Connections.SecHandle newContext, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Out] global::Connections.SecBufferDesc output, out int contextAttributes, [System.Runtime.InteropServices.Out] global::Connections.SecTimeStamp expiry);

        [System.Runtime.InteropServices.DllImport("secur32", EntryPoint = "AcquireCredentialsHandleA")]
        internal static extern int NativeAcquireCredentialsHandleA(string principal, string package, int credentialUse, int logonId, global::Connections.SecAuthIdentity authData, int getKeyFunction, int getKeyArgument, [System.Runtime.InteropServices.Out] global::Connections.SecHandle credential, [System.Runtime.InteropServices.Out] global::Connections.SecTimeStamp expiry);

        [System.Runtime.InteropServices.DllImport("secur32", EntryPoint = "AcceptSecurityContext")]
        internal static extern int NativeAcceptSecurityContext(global::Connections.SecHandle credential, global::Connections.SecHandle context, global::Connections.SecBufferDesc input, int contextRequirements, int targetDataRepresentation, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Out] global::Connections.SecHandle newContext, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Out] global::Connections.SecBufferDesc output, ref int contextAttributes, [System.Runtime.InteropServices.Out] global::Connections.SecTimeStamp expiry);

        [System.Runtime.InteropServices.DllImport("secur32", EntryPoint = "CompleteAuthToken")]
        internal static extern int NativeCompleteAuthToken(global::Connections.SecHandle context, global::Connections.SecBufferDesc token);

        [System.Runtime.InteropServices.DllImport("secur32", EntryPoint = "DeleteSecurityContext")]
        internal static extern int NativeDeleteSecurityContext(global::Connections.SecHandle context);

        [System.Runtime.InteropServices.DllImport("secur32", EntryPoint = "FreeCredentialsHandle")]
        internal static extern int NativeFreeCredentialsHandle(global::Connections.SecHandle credential);

        /// <summary>
        /// Assigns all eight delegate fields, so an instance from this constructor has no null
        /// entry point.
        /// </summary>
        internal NativeSspiProvider()
        {
            this.QuerySecurityPackageInfo = new global::Connections.SecurityPackage.QuerySecurityPackageInfoDelegate(NativeSspiProvider.NativeQuerySecurityPackageInfoA);
            this.FreeContextBuffer = new global::Connections.SecurityPackage.FreeContextBufferDelegate(NativeSspiProvider.NativeFreeContextBuffer);
            this.InitializeSecurityContext = new global::Connections.SecurityPackage.InitializeSecurityContextDelegate(NativeSspiProvider.NativeInitializeSecurityContextA);
            this.AcquireCredentialsHandle = new global::Connections.SecurityPackage.AcquireCredentialsHandleDelegate(NativeSspiProvider.NativeAcquireCredentialsHandleA);
            this.AcceptSecurityContext = new global::Connections.SecurityPackage.AcceptSecurityContextDelegate(NativeSspiProvider.NativeAcceptSecurityContext);
            this.CompleteAuthToken = new global::Connections.SecurityPackage.CompleteAuthTokenDelegate(NativeSspiProvider.NativeCompleteAuthToken);
            this.DeleteSecurityContext = new global::Connections.SecurityPackage.DeleteSecurityContextDelegate(NativeSspiProvider.NativeDeleteSecurityContext);
            // Freeing a credential handle and deleting a security context go to separate exports,
            // so a caller has to release both kinds of handle.
            this.FreeCredentialsHandle = new global::Connections.SecurityPackage.FreeCredentialsHandleDelegate(NativeSspiProvider.NativeFreeCredentialsHandle);
        }
    }
}
