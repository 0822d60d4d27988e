/*
 * Client-side NTLM context that runs each handshake leg through SSPI. initSecContext sizes its
 * buffers from the package's maximum token size and copies any incoming ByteToken into unmanaged
 * memory. It then calls InitializeSecurityContext on the handle kept in hctxt_ and returns the
 * produced bytes as a new ByteToken. The first call passes no existing context, and later calls
 * continue the same handle. Unmanaged blocks are freed in the finally block, and the native
 * context is deleted on Dispose or finalization.
 */
using System.Collections;
using App.Core;
using App.Resources;
using ConnectionPooling;
using Connections;
using BriveNia.SuiteAnalyticsConnect;

namespace App.Connections
{

  internal class NtlmContext : ISecurityContext, System.IDisposable
  {
    private Hashtable attributes_;
    private bool established_;
    private SecHandle hctxt_;
    private SecTimeStamp tsExpiry_;

    public NtlmContext()
    {
      hctxt_ = new SecHandle();
      tsExpiry_ = new SecTimeStamp();
    }

    public ISecurityToken initSecContext(CredentialBase credential, string target, ISecurityToken token)
    {
      nint outputMemory;
      nint inputMemory;
      outputMemory = default(nint);
      inputMemory = default(nint);
      SecBufferDesc outputDesc = null;
      SecBufferDesc inputDesc = null;
      try
      {
        int maxTokenSize;
        // Negative SSPI statuses are failures; positive ones such as the SEC_I_ codes are
        // informational.
        int status = SspiNative.GetMaxTokenSize("NTLM", out maxTokenSize);
        if (status < 0)
        {
          throw OpenAccessException.FromCodeWithArgs(ErrorCode.SSPI_QUERY_SPINFO_ERR, new string[]
          {
            StatusText.Format(status)
          });
        }
        // Both blocks get the full maximum size, so an incoming token longer than that is rejected
        // below rather than overrunning memory.
        outputMemory = System.Runtime.InteropServices.Marshal.AllocHGlobal(maxTokenSize);
        inputMemory = System.Runtime.InteropServices.Marshal.AllocHGlobal(maxTokenSize);
        int outputSize = maxTokenSize;
        outputDesc = new SecBufferDesc();
        SecBuffer outputBuffer = new SecBuffer();
        outputBuffer.cbBuffer = outputSize;
        // 2 is SECBUFFER_TOKEN. cbBuffer starts at capacity, and SSPI rewrites it with the number
        // of bytes actually produced.
        outputBuffer.BufferType = 2;
        outputBuffer.pvBuffer = outputMemory;
        outputDesc.cBuffers = 1;
        outputDesc.pBuffers = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(outputBuffer));
        // The SecBuffer is marshalled into unmanaged memory, so its updated size must be read back
        // from pBuffers after the call.
        System.Runtime.InteropServices.Marshal.StructureToPtr(outputBuffer, outputDesc.pBuffers, false);
        int contextAttributes;
        byte[] outputBytes;
        if (token != null)
        {
          byte[] inputBytes;
          inputBytes = ((ByteToken)token).getBytes();
          if (inputBytes == null || inputBytes.Length > maxTokenSize)
          {
            throw new AuthException(ErrorCode.AUTH_DEFECTIVE_TOKEN);
          }
          System.Runtime.InteropServices.Marshal.Copy(inputBytes, 0, inputMemory, inputBytes.Length);
          inputDesc = new SecBufferDesc();
          SecBuffer inputBuffer = new SecBuffer();
          inputDesc.cBuffers = 1;
          inputDesc.pBuffers = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(inputBuffer));
          inputBuffer.cbBuffer = inputBytes.Length;
          inputBuffer.BufferType = 2;
          inputBuffer.pvBuffer = inputMemory;
          System.Runtime.InteropServices.Marshal.StructureToPtr(inputBuffer, inputDesc.pBuffers, false);
        }
        // The existing handle is passed only once a first call has filled it. 16 is
        // SECURITY_NATIVE_DREP, no context requirement flags are requested, and the target name is
        // not passed.
        status = SspiNative.InitializeSecurityContext(((NtlmCredential)credential).CredentialHandle(), ctxtValid() ? hctxt_ : null, null, 0, 0, 16, inputDesc, 0, hctxt_, outputDesc, out contextAttributes, tsExpiry_);
        if (status < 0)
        {
          throw OpenAccessException.FromCodeWithArgs(ErrorCode.SSPI_INIT_CONTEXT_ERR, new string[]
          {
            StatusText.Format(status)
          });
        }
        // SEC_I_COMPLETE_NEEDED and SEC_I_COMPLETE_AND_CONTINUE require CompleteAuthToken on the
        // output before it is sent.
        if (status == 590611 || status == 590612)
        {
          status = SspiNative.CompleteAuthToken(hctxt_, outputDesc);
          if (status < 0)
          {
            throw OpenAccessException.FromCodeWithArgs(ErrorCode.SSPI_COMPLETE_TOKEN_ERR, new string[]
            {
              StatusText.Format(status)
            });
          }
        }
        System.Runtime.InteropServices.Marshal.PtrToStructure(outputDesc.pBuffers, outputBuffer);
        outputSize = outputBuffer.cbBuffer;
        // Example: a call returning SEC_I_CONTINUE_NEEDED (590610) leaves established_ false,
        // while a final call returning 0 sets it true.
        established_ = (status != 590610 && status != 590612);
        outputBytes = new byte[outputSize];
        System.Runtime.InteropServices.Marshal.Copy(outputBuffer.pvBuffer, outputBytes, 0, outputSize);
        return new ByteToken(outputBytes);
      }
      finally
      {
        if (inputDesc != null)
        {
          System.Runtime.InteropServices.Marshal.FreeHGlobal(inputDesc.pBuffers);
        }
        if (outputDesc != null)
        {
          System.Runtime.InteropServices.Marshal.FreeHGlobal(outputDesc.pBuffers);
        }
        // FreeHGlobal on a zero pointer does nothing, so these calls also run when an allocation
        // never happened.
        System.Runtime.InteropServices.Marshal.FreeHGlobal(outputMemory);
        System.Runtime.InteropServices.Marshal.FreeHGlobal(inputMemory);
      }
    }

    public void setAttribs(Hashtable attributes)
    {
      attributes_ = attributes;
    }

    public Hashtable getAttribs()
    {
      return attributes_;
    }

    public bool isEstablished()
    {
      return established_;
    }

    public void streamToken(WireWriter stream, ISecurityToken token)
    {
      token.streamToken(stream);
    }

    public ISecurityToken unstreamToken(WireReader stream)
    {
      ByteToken result;
      result = new ByteToken();
      ISecurityToken token = result;
      token.unstreamToken(stream);
      return result;
    }

    public void Dispose()
    {
      ReleaseContext();
      System.GC.SuppressFinalize(this);
    }

    ~NtlmContext()
    {
      ReleaseContext();
    }

    public bool ctxtValid()
    {
      // A handle counts as live only when both halves are nonzero. ReleaseContext zeroes both
      // afterwards, so a second release does nothing.
      return !(hctxt_.dwLower == 0) && !(hctxt_.dwUpper == 0);
    }

    private void ReleaseContext()
    {
      if (ctxtValid())
      {
        SspiNative.DeleteSecurityContext(hctxt_);
        hctxt_.dwLower = (hctxt_.dwUpper = 0);
      }
    }
  }
}
