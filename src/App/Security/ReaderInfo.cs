namespace App.Security
{
	using App.Core;
	using App.Resources;

	/// <summary>
	/// This class defines the SSP associate codec.
	/// <para>
	/// SSP associate messages are used to associate a sql statement with a SSP
	/// client context.  The contents of the message is the string containing
	/// the sql statement.  For internal use of the core only.
	/// </para>
	/// </summary>
	internal class ReaderInfo : MessageBase
	{

		/// <summary>
		/// This method construct an SSP associate message.
		/// </summary>
		/// <param name="statement"> the SQL statement to be sent to the server to associate
		///   with the active SSP client context. </param>
		/// <param name="context"> the active SSP client context. </param>
		public ReaderInfo(string statement, RequestBase context) : base(SspFunction.kSSP_FUNC_ASSOCIATE, context)
		{
			this.statement = statement;
		}

		/// <summary>
		/// This method streams itself over to the connection to the server.
		/// </summary>
		protected override void WriteContext()
		{
			// request information
			//   SSP context
			sos.WriteReference(context.Reference);
			//   SQL statement
			sos.WriteString(statement);
		}
		/// <summary>
		/// This is written after the context reference, as a single string.
		/// </summary>
		protected string statement;
	}

}
