using System;
using System.Net.Security;
using Connections;

namespace App.Connections
{
  /// <summary>
  /// Client side of a Kerberos exchange through the platform's GSS-API/SSPI
  /// (System.Net.Security.NegotiateAuthentication).
  /// </summary>
  internal class KerberosClientContext
  {
    private readonly NegotiateAuthentication context_;

    internal KerberosClientContext(string package, string principal)
    {
      NegotiateAuthenticationClientOptions options = new NegotiateAuthenticationClientOptions();
      options.Package = package;
      options.TargetName = principal;
      context_ = new NegotiateAuthentication(options);
    }

    /// <summary>
    /// Takes the server's token (empty on the first step) and returns the next token to send.
    /// </summary>
    internal byte[] InitializeContext(byte[] inputToken)
    {
      NegotiateAuthenticationStatusCode status;
      byte[] outputToken = context_.GetOutgoingBlob(inputToken, out status);
      if (status != NegotiateAuthenticationStatusCode.Completed && status != NegotiateAuthenticationStatusCode.ContinueNeeded)
      {
        throw new GssException(InternalErrorCode.GENERIC_SYSTEM_ERROR, new InvalidOperationException("Kerberos: " + status.ToString()));
      }
      return outputToken;
    }
  }
}
