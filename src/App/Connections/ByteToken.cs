/*
 * Holds an opaque byte array as a security token for the NTLM and Kerberos contexts; streamToken
 * writes it with WriteBytes, and unstreamToken replaces it with whatever ReadBytes returns.
 */
using App.Core;
using Connections;

namespace App.Connections
{

  internal class ByteToken : ISecurityToken
  {
    private byte[] byteArray_;

    public ByteToken()
    {
    }

    public ByteToken(byte[] byteArray)
    {
      byteArray_ = byteArray;
    }

    public virtual byte[] getBytes()
    {
      return byteArray_;
    }

    public void streamToken(WireWriter stream)
    {
      stream.WriteBytes(byteArray_);
    }

    public void unstreamToken(WireReader stream)
    {
      byteArray_ = stream.ReadBytes();
    }
  }
}
