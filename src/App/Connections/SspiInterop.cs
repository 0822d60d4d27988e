/*
 * Binds the SecurityPackage base class's delegate slots to native SSPI functions in the "security"
 * library, using the ANSI ("A") entry points where the name has one. Callers work through those
 * delegates: they acquire a credentials handle, build a context on the client or server side,
 * optionally complete the token, then delete the context and free the credentials.
 */
using System;
using System.Runtime.InteropServices;
using Connections;

namespace App.Connections
{
    internal class SspiInterop : SecurityPackage
    {
        /// <summary>
        /// Each delegate is assigned once here, so the base class needs no knowledge of the native
        /// entry points; every native status code is returned to the caller unchanged.
        /// </summary>
        internal SspiInterop()
          : base()
        {
            this.QuerySecurityPackageInfo = new SecurityPackage.QuerySecurityPackageInfoDelegate(QuerySecurityPackageInfoA);
            this.FreeContextBuffer = new SecurityPackage.FreeContextBufferDelegate(NativeFreeContextBuffer);
            this.InitializeSecurityContext = new SecurityPackage.InitializeSecurityContextDelegate(InitializeSecurityContextA);
            this.AcquireCredentialsHandle = new SecurityPackage.AcquireCredentialsHandleDelegate(AcquireCredentialsHandleA);
            this.AcceptSecurityContext = new SecurityPackage.AcceptSecurityContextDelegate(NativeAcceptSecurityContext);
            this.CompleteAuthToken = new SecurityPackage.CompleteAuthTokenDelegate(NativeCompleteAuthToken);
            this.DeleteSecurityContext = new SecurityPackage.DeleteSecurityContextDelegate(NativeDeleteSecurityContext);
            this.FreeCredentialsHandle = new SecurityPackage.FreeCredentialsHandleDelegate(NativeFreeCredentialsHandle);
        }
        
        /// <summary>
        /// On success the native side fills packageInfo with a buffer it allocated, which must
        /// later be released through FreeContextBuffer.
        /// </summary>
        [DllImport("security", EntryPoint = "QuerySecurityPackageInfoA")]
        internal static extern int QuerySecurityPackageInfoA(string packageName, ref IntPtr packageInfo);
        
        [DllImport("security", EntryPoint = "FreeContextBuffer")]
        internal static extern int NativeFreeContextBuffer(IntPtr buffer);
        
        /// <summary>
        /// Client side of the handshake, called once per round trip. The [In, Out] attributes make
        /// the marshaller copy native changes to the context, new context and output buffers back
        /// into the managed objects.
        /// </summary>
        [DllImport("security", EntryPoint = "InitializeSecurityContextA")]
        internal static extern int InitializeSecurityContextA(
            SecHandle credential, 
          [In, Out] SecHandle context, 
            string targetName, 
            int contextRequirements, 
            int reserved1, 
            int targetDataRepresentation, 
          [In, Out] SecBufferDesc input, 
            int reserved2, 
          [In, Out] SecHandle newContext, 
          [In, Out] SecBufferDesc output, 
          out int contextAttributes, 
          [Out] SecTimeStamp expiry);
        
        /// <summary>
        /// The returned credential handle is the first argument to both context calls.
        /// </summary>
        [DllImport("security", EntryPoint = "AcquireCredentialsHandleA")]
        internal static extern int AcquireCredentialsHandleA(
            string principal, 
            string package, 
            int credentialUse, 
            int logonId, 
            SecAuthIdentity authData, 
            int getKeyFunction, 
            int getKeyArgument, 
          [Out] SecHandle credential, 
          [Out] SecTimeStamp expiry);
        
        /// <summary>
        /// Server side, fed the client's token through the input buffer descriptor.
        /// </summary>
        [DllImport("security", EntryPoint = "AcceptSecurityContext")]
        internal static extern int NativeAcceptSecurityContext(
            SecHandle credential, 
            SecHandle context, 
            SecBufferDesc input, 
            int contextRequirements, 
            int targetDataRepresentation, 
          [In, Out] SecHandle newContext, 
          [In, Out] SecBufferDesc output, 
          ref int contextAttributes, 
          [Out] SecTimeStamp expiry);
        
        [DllImport("security", EntryPoint = "CompleteAuthToken")]
        internal static extern int NativeCompleteAuthToken(SecHandle context, SecBufferDesc token);
        
        /// <summary>
        /// Deleting a context leaves the credential handle valid until FreeCredentialsHandle is
        /// called.
        /// </summary>
        [DllImport("security", EntryPoint = "DeleteSecurityContext")]
        internal static extern int NativeDeleteSecurityContext(SecHandle context);
        
        [DllImport("security", EntryPoint = "FreeCredentialsHandle")]
        internal static extern int NativeFreeCredentialsHandle(SecHandle credential);
    }
}
