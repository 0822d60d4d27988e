namespace App.Security
{
	using App.Core;
	using App.Resources;
	using global::Connections;

	/// <summary>
	/// This class defines the SuiteAnalytics Connect driver's authentication messages.
	/// <para>
	/// SSP authentication messages are used to authenticate the application against
	/// the system and to create SSP client contexts.
	/// </para>
	/// </summary>
	internal class PreparedQuery : MessageBase
	{

		/// <summary>
		/// This method construct an SSP authentication codec </summary>
		/// <param name="context"> the active SSP client context. </param>
		/// <param name="securityHandle"> the authentication mechanism. </param>
		/// <param name="outputToken"> token which is sent to the server. </param>
		/// <param name="majorReturnCode"> initial major return code. </param>
		public PreparedQuery(RequestBase context, AuthMechanism securityHandle, ISecurityToken outputToken, int majorReturnCode) : base(SspFunction.kSSP_FUNC_AUTHENTICATE, context)
		{
			// WriteToken and ReadToken use the mechanism's security context, which is created only
			// by NegotiateToken. It must be called before encoding.
			this.securityHandle = securityHandle;
			this.majorReturnCode = majorReturnCode;
			this.outputToken = outputToken;
		}


		/// <summary>
		/// This method streams itself over to the connection to the server.
		/// </summary>
		protected override void WriteContext()
		{
			// request information
			sos.WriteString(securityHandle.GetMechanism());
			// The wire order is mechanism name, return code, then token.
			sos.WriteCompactInt(majorReturnCode);
			securityHandle.WriteToken(sos, outputToken);
		}

		/// <summary>
		/// This method parses this codec object, as it is read from the server.
		/// </summary>
		protected override void ReadHeader()
		{
			// reply information
			majorReturnCode = sis.ReadCompactInt();
		}

		/// <summary>
		/// This method parses this codec object, as it is read from the server.
		/// </summary>
		protected override void ReadPayload()
		{
			inputToken = securityHandle.ReadToken(sis);
		}

		public virtual ISecurityToken getInputToken()
		{
			return inputToken;
		}

		/// <summary>
		/// This returns the initial value until decoding, then the server's value set in
		/// ReadHeader.
		/// </summary>
		public virtual int getMajorReturnCode()
		{
			return majorReturnCode;
		}

		protected AuthMechanism securityHandle;
		protected int majorReturnCode;
		protected ISecurityToken outputToken;
		protected ISecurityToken inputToken;
	}

}
