/*
 * Declares Win32 security and OS-version layouts as sequential classes for platform invoke. Field
 * order and types follow the native structures, so reordering or resizing a field breaks
 * marshalling. Pointer-sized fields use nint, so they follow the process bitness.
 */
using System.Runtime.InteropServices;

namespace Connections
{
    // Win32 SSPI and version structures, declared as classes so they marshal by reference.

    /// <summary>CredHandle / CtxtHandle.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class SecHandle
    {
        /// <summary>
        /// These are the two opaque halves of the handle. They are only passed back to the security
        /// API, never interpreted.
        /// </summary>
        internal nint dwLower;
        internal nint dwUpper;
    }

    /// <summary>TimeStamp (a LARGE_INTEGER).</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class SecTimeStamp
    {
        /// <summary>
        /// This is the unsigned low 32 bits and the signed high 32 bits of one 64-bit value.
        /// </summary>
        internal uint LowPart;
        internal int HighPart;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal class SecBuffer
    {
        internal int cbBuffer;
        internal int BufferType;
        /// <summary>
        /// This is a native pointer to cbBuffer bytes.
        /// </summary>
        internal nint pvBuffer;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal class SecBufferDesc
    {
        internal int ulVersion;  // SECBUFFER_VERSION (0)
        internal int cBuffers;
        internal nint pBuffers;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal class SecPkgInfo
    {
        internal int fCapabilities;
        internal short wVersion;
        internal short wRPCID;
        internal uint cbMaxToken;
        internal nint Name;
        internal nint Comment;
    }

    /// <summary>SEC_WINNT_AUTH_IDENTITY_A.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal class SecAuthIdentity
    {
        /// <summary>
        /// The strings are marshalled as ANSI pointers, and the length fields beside them are set
        /// separately by callers, not by marshalling.
        /// </summary>
        internal string User;
        internal int UserLength;
        internal string Domain;
        internal int DomainLength;
        internal string Password;
        internal int PasswordLength;
        internal int Flags = 1;  // SEC_WINNT_AUTH_IDENTITY_ANSI
    }

    /// <summary>OSVERSIONINFOA.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal class OsVersionInfo
    {
        /// <summary>
        /// The size is filled in at construction, before the structure is passed, and ByValTStr
        /// keeps szCSDVersion as 128 inline characters.
        /// </summary>
        internal int dwOSVersionInfoSize = Marshal.SizeOf(typeof(OsVersionInfo));
        internal int dwMajorVersion;
        internal int dwMinorVersion;
        internal int dwBuildNumber;
        internal int dwPlatformId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        internal string szCSDVersion;
    }
}
