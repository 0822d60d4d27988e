/*
 * Runs a one-round-trip username/password handshake as a small state machine. The first
 * initSecContext call takes no token, checks that the subclass supplies a uid and password, and
 * returns a NegotiationToken pinned to version 1 that carries the subclass-filtered attributes.
 * The second call must receive the peer's NegotiationToken reporting version 1 and acceptor state
 * STATE_ACCEPT_COMPLETE, which marks the context established. Subclasses decide which attribute
 * keys count as uid and password and which keys are sent. The attributes table comes from
 * setAttribs, which must be called before the first call.
 */
using System.Collections;
using App.Core;
using App.Resources;
using ConnectionPooling;
using Connections;

namespace App.Connections
{

  internal abstract class FilteredSecContext : ISecurityContext, System.IDisposable
  {
    /// <summary>
    /// The client's own state and the acceptor state read from the reply are both compared against
    /// this one numbering.
    /// </summary>
    private const int STATE_CREATED = 0;
    private const int STATE_ERROR = 1;
    private const int STATE_INIT1 = 2;
    private const int STATE_INIT2 = 3;
    private const int STATE_INIT_COMPLETE = 4;
    private const int STATE_ACCEPT1 = 5;
    private const int STATE_ACCEPT_COMPLETE = 6;
    protected Hashtable attributes;
    private int securityContextState;

    internal abstract ProtectedString GetUid();

    internal abstract ProtectedString GetPwd();

    internal abstract Hashtable FilterAttributes(Hashtable source);

    internal FilteredSecContext()
    {
      securityContextState = STATE_CREATED;
    }

    ISecurityToken ISecurityContext.initSecContext(CredentialBase credential, string target, ISecurityToken token)
    {
      ISecurityToken result = null;
      switch (securityContextState)
      {
      case STATE_CREATED:
        if (token != null)
        {
          throw new AuthException(ErrorCode.AUTH_DEFECTIVE_TOKEN);
        }
        // Only null is rejected here; an entry that is present but IsNull still passes, though
        // FilterAttributes then leaves it out of the request.
        if (GetUid() == null || GetPwd() == null)
        {
          throw new AuthException(ErrorCode.AUTH_NO_CRED);
        }
        NegotiationToken request = new NegotiationToken();
        result = request;
        request.SetMinVersion(1);
        request.SetMaxVersion(1);
        request.SetProperties(FilterAttributes(attributes));
        securityContextState = STATE_INIT1;
        return result;
      case STATE_INIT1:
      {
        if (token == null || !(token is NegotiationToken))
        {
          throw new AuthException(ErrorCode.AUTH_DEFECTIVE_TOKEN);
        }
        NegotiationToken reply = (NegotiationToken)token;
        object version = reply.GetVersion();
        // Minimum and maximum are both 1, so only exactly 1 is accepted; a missing or non-int
        // version fails.
        if (!(version is int) || (int)version < 1 || (int)version > 1)
        {
          throw new AuthException(ErrorCode.AUTH_DEFECTIVE_TOKEN);
        }
        object acceptorState = reply.GetAcceptorState();
        if (!(acceptorState is int))
        {
          throw new AuthException(ErrorCode.AUTH_DEFECTIVE_TOKEN);
        }
        switch ((int)acceptorState)
        {
        case STATE_ACCEPT_COMPLETE:
          securityContextState = STATE_INIT_COMPLETE;
          return result;
        default:
          throw new AuthException(ErrorCode.AUTH_DEFECTIVE_TOKEN);
        }
      }
      // Calls made after completion return no token.
      case STATE_INIT_COMPLETE:
        return result;
      default:
        throw new AuthException(ErrorCode.AUTH_DEFECTIVE_TOKEN);
      }
    }

    void ISecurityContext.setAttribs(Hashtable attributes)
    {
      this.attributes = attributes;
    }

    Hashtable ISecurityContext.getAttribs()
    {
      return attributes;
    }

    void ISecurityContext.streamToken(WireWriter stream, ISecurityToken token)
    {
      token.streamToken(stream);
    }

    ISecurityToken ISecurityContext.unstreamToken(WireReader stream)
    {
      NegotiationToken result = new NegotiationToken();
      ISecurityToken token = result;
      token.unstreamToken(stream);
      return result;
    }

    bool ISecurityContext.isEstablished()
    {
      return securityContextState == STATE_INIT_COMPLETE;
    }

    void System.IDisposable.Dispose()
    {
    }
  }
}
