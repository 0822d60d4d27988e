/*
 * Single-step Kerberos client context. initSecContext ignores the credential, target and incoming
 * token, asks a KerberosClientContext for the principal name given at construction, and marks
 * itself established at once. The resulting ticket travels as a ByteToken, written and read as a
 * raw byte array. Acceptor use is rejected with AUTH_SERVER_UNSUPPORTED.
 */
using System.Collections;
using App.Core;
using App.Resources;
using ConnectionPooling;
using Connections;

namespace App.Connections
{

  internal class KerberosContext : ISecurityContext, System.IDisposable
  {
    private byte[] ticket;
    private bool established;
    private string principalName;
    private Hashtable attributes;
    private KerberosClientContext securityContext;

    public KerberosContext(string principalName)
    {
      this.principalName = principalName;
    }

    public ISecurityToken initSecContext(CredentialBase credential, string target, ISecurityToken token)
    {
      try
      {
        securityContext = new KerberosClientContext("Kerberos", principalName);
        // An empty input array starts the exchange; a GssException is rethrown as an AuthException
        // that keeps it as the inner exception.
        ticket = securityContext.InitializeContext(new byte[0]);
      }
      catch (GssException gssException)
      {
        throw new AuthException(ErrorCode.SSPI_INIT_CONTEXT_ERR, gssException);
      }
      established = true;
      return new ByteToken(ticket);
    }

    public ISecurityToken acceptSecContext(CredentialBase credential, ISecurityToken token)
    {
      throw new AuthException(ErrorCode.AUTH_SERVER_UNSUPPORTED);
    }

    public void setAttribs(Hashtable attributes)
    {
      this.attributes = attributes;
    }

    public Hashtable getAttribs()
    {
      return attributes;
    }

    public bool isEstablished()
    {
      return established;
    }

    public void streamToken(WireWriter stream, ISecurityToken token)
    {
      try
      {
        stream.WriteBytes(((ByteToken)token).getBytes());
      }
      catch (AuthException)
      {
      }
    }

    public ISecurityToken unstreamToken(WireReader stream)
    {
      return new ByteToken(stream.ReadBytes());
    }

    void System.IDisposable.Dispose()
    {
    }
  }
}
