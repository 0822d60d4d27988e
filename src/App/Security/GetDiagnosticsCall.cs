namespace App.Security
{
	using System.Collections;
	using App.Core;
	using App.Resources;

	/// <summary>
	/// SuiteAnalytics Connect driver's diagnostics retrieval SSP free variable.
	/// <para>
	/// You can use this to retrieve an array of internal SuiteAnalyticsConnect driver's error
	/// structures filled with information received from the driver's server.  Note that
	/// these internal structures are not visible outside of the core.  The driver 
	/// converts those structures into instances of class <code>OpenAccessError</code>
	/// before returning them in an object of type <code>OpenAccessErrorCollection</code>.
	/// </para>
	/// Only for internal use by the core.
	/// </summary>
	internal class GetDiagnosticsCall : MessageBase
	{

		/// <summary>
		/// This constructs a SSP free variables codec that allows retrieving
		/// an array of diagnostic messages.
		/// </summary>
		public GetDiagnosticsCall() : base(SspFunction.kSSP_FUNC_GETDIAGNOSTIC, null)
		{
			diagnostics_ = new System.Collections.ArrayList();
		}
		/// <summary>
		/// This constructs a SSP free variables codec that allows retrieving
		/// an array of diagnostic messages with the provided message array. </summary>
		/// <param name="diagnostics"> This can be an empty collection or an array of
		///   existing messages that would be extended with additional error information. </param>
		public GetDiagnosticsCall(System.Collections.IList diagnostics) : base(SspFunction.kSSP_FUNC_GETDIAGNOSTIC, null)
		{
			// Records are appended to the caller's list. If the list is null, they are read and
			// then dropped.
			diagnostics_ = diagnostics;
		}
		/// <summary>
		/// This method gets the (recently retrieved) array of SuiteAnalyticsConnect
		/// driver's diagnostics info in their internal format.
		/// <para>
		/// This functions may be called after the sspError of the codec has been set.
		/// </para>
		/// </summary>
		/// <returns> the array of object of type <code>DiagnosticRecord</code>.
		/// </returns>
		public virtual System.Collections.IList getDiagnostics()
		{
			return diagnostics_;
		}
		/// <summary>
		/// This codec cannot be encoded.
		/// </summary>
		protected override void WriteContext()
		{
			// This codec only receives data, so it must never be queued for sending.
			throw BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromCode(ErrorCode.INTERNALERR_3);
		}
		/// <summary>
		/// This method decodes SSP free variable codec.  The ID of the message is
		/// kSSP_FUNC_GETDIAGNOSTIC.
		/// </summary>
		protected override void ReadPayload()
		{
			int diagnosticsAmount = sis.ReadCompactInt();
			for (int i = 0; i < diagnosticsAmount; i++)
			{
				DiagnosticRecord diag = new DiagnosticRecord();
				// The per-record wire order is message, code, severity, component, function,
				// column, then row.
				diag.SetMessage(sis.ReadString());
				diag.SetErrorCode(sis.ReadCompactInt());
				diag.type = (DiagnosticSeverityLevel) sis.ReadShort();
				if (diag.type != DiagnosticSeverityLevel.kSSP_DIAG_ERROR && diag.type != DiagnosticSeverityLevel.kSSP_DIAG_WARNING)
				{
					// An unknown severity throws mid-list, and the records already read stay in
					// the list.
					throw BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromCode(ErrorCode.SSP_UNEXPECTED_VALUE);
				}
				diag.component = (DiagnosticSource) sis.ReadShort();
				if (diag.component != DiagnosticSource.kSSP_DIAG_SERVERNETWORK && diag.component != DiagnosticSource.kSSP_DIAG_SERVERCORE && diag.component != DiagnosticSource.kSSP_DIAG_SERVERSERVICE && diag.component != DiagnosticSource.kSSP_DIAG_SERVICE)
				{
					throw BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromCode(ErrorCode.SSP_UNEXPECTED_VALUE);
				}
				// Values above int.MaxValue wrap to negative numbers in the cast.
				diag.function = (int) sis.ReadUInt32();
				// The column is read before the row, and this order must match the server.
				diag.columnNumber = sis.ReadCompactInt();
				diag.rowNumber = sis.ReadCompactInt();
				if (diagnostics_ != null)
				{
					diagnostics_.Add(diag);
				}
			}
		}
		private System.Collections.IList diagnostics_;
	}

}
