namespace Connections
{
	using BriveNia.SuiteAnalyticsConnect.auth;
	using System;
	using System.Text;
	using App.Core;

	/// <summary>
	/// Wrapper around a security provider and its security context.  It acquires
	/// the credentials, initializes the security context and streams the tokens
	/// exchanged with the server.
	/// </summary>
	internal class AuthMechanism : System.IDisposable
	{
		private const int MGSS_SECCNTXT_STATE_UNDERCONSTRUCTION = 1;
		private const int MGSS_SECCNTXT_STATE_OK = 2;
		private const int MGSS_SECCNTXT_STATE_ERROR = 3;

		private string mechanism_;
		private ISecurityProvider provider_;
		private ISecurityContext securityContext_;
		private CredentialBase credentials_;
		/// <summary>
		/// States run from 1 to 2 on success, or to 3 after an AuthException. State 3 is never
		/// left.
		/// </summary>
		private int state_ = MGSS_SECCNTXT_STATE_UNDERCONSTRUCTION;

		internal AuthMechanism(ISecurityProvider provider, string mechanism)
		{
			provider_ = provider;
			mechanism_ = mechanism;
		}

		/// <summary>
		/// This method initializes the security context on the client side. </summary>
		/// <param name="outSB"> out string buffer for errors. </param>
		/// <param name="targetName"> Target to authenticate </param>
		/// <param name="inputToken"> The token to authenticate </param>
		/// <param name="contextAttributes"> attributes to set on the security context </param>
		/// <returns> outputToken </returns>
		/// <exception cref="AuthException"> </exception>
		internal virtual ISecurityToken NegotiateToken(System.Text.StringBuilder outSB, string targetName, ISecurityToken inputToken, System.Collections.Hashtable contextAttributes)
		{
			try
			{
				// local credentials acquisition
				if (credentials_ == null)
				{
					// The Kerberos provider needs the target name before credentials are acquired.
					if (provider_ is BriveNia.SuiteAnalyticsConnect.auth.KerberosProvider)
					{
						((KerberosProvider)provider_).PrincipalName(targetName);
					}
					// Credentials and context are created only on the first call. Context
					// attributes passed on later calls are ignored.
					credentials_ = provider_.acquireCredential(outSB, mechanism_, CredentialBase.CredentialUsage.MGSS_CREDUSAGE_INITIATE);
					securityContext_ = provider_.getSecContext(mechanism_, CredentialBase.CredentialUsage.MGSS_CREDUSAGE_INITIATE);

					if (contextAttributes != null)
					{
						securityContext_.setAttribs(contextAttributes);
					}
				}

				ISecurityToken outputToken = null;

				// security context initialization

				switch (state_)
				{
					case MGSS_SECCNTXT_STATE_UNDERCONSTRUCTION:
						// A context can be established by its first token, and then the state
						// moves to OK straight away.
						outputToken = securityContext_.initSecContext(credentials_, targetName, inputToken);

						if (securityContext_.isEstablished())
						{
							state_ = MGSS_SECCNTXT_STATE_OK;
						} //it could have finished right at the first try
						break;
					case MGSS_SECCNTXT_STATE_OK:
						// Once established, further calls return a null token without touching the
						// context.
						break;
					case MGSS_SECCNTXT_STATE_ERROR:
					default:
						throw new AuthException(App.Resources.ErrorCode.AUTH_NO_CONTEXT);
				}//end switch

				return outputToken;
			}
			catch (AuthException ex)
			{
				// Only AuthException marks the context as failed. Other exceptions leave the state
				// unchanged.
				state_ = MGSS_SECCNTXT_STATE_ERROR;
				throw ex;
			}
		}

		/// <summary>
		/// Server side negotiation is not supported. </summary>
		/// <param name="outSB"> Error Out </param>
		/// <param name="targetName"> Target to authenticate </param>
		/// <param name="inputToken"> Token to authenticate </param>
		/// <returns> outputToken </returns>
		/// <exception cref="AuthException"> </exception>
		internal virtual ISecurityToken NegotiateServerToken(System.Text.StringBuilder outSB, string targetName, ISecurityToken inputToken)
		{
			throw new AuthException(App.Resources.ErrorCode.AUTH_SERVER_UNSUPPORTED);
		}

		/// <summary>
		/// This method tells whether the security context is established. </summary>
		/// <returns> isContextEstablished </returns>
		internal virtual bool IsEstablished()
		{
			return state_ == MGSS_SECCNTXT_STATE_OK;
		}

		/// <summary>
		/// This method puts a token onto the stream. </summary>
		/// <param name="sos"> output stream </param>
		/// <param name="inputToken"> input token </param>
		internal void WriteToken(WireWriter sos, ISecurityToken inputToken)
		{
			securityContext_.streamToken(sos, inputToken);
		}

		/// <summary>
		/// This method gets a token from the stream.  </summary>
		/// <param name="sis"> input stream </param>
		/// <returns> unstreamed token </returns>
		internal ISecurityToken ReadToken(WireReader sis)
		{
			return securityContext_.unstreamToken(sis);
		}

		/// <summary>
		/// This method returns the mechanism name. </summary>
		/// <returns> The mechanism name </returns>
		internal string GetMechanism()
		{
			return mechanism_;
		}

		void System.IDisposable.Dispose()
		{
			if (securityContext_ != null)
			{
				securityContext_.Dispose();
			}
			if (credentials_ != null)
			{
				credentials_.Dispose();
			}
		}
	}
}
