namespace App.Resources
{
	using App.Core;

	/// <summary>
	/// This class holds the basic internal structure to handle diagnostics.
	/// </summary>
	internal class DiagnosticRecord
	{
		public const string STATE_GEN_ERROR = "HY000"; // SQLSTATE for generic error

		public const string STATE_GEN_WARNING = "01000"; // SQLSTATE for generic warning

		/// <summary>
		/// Constructs a SuiteAnalyticsConnect driver's diagnostic's internal structure.
		/// </summary>
		public DiagnosticRecord()
		{
		}
		/// <summary>
		/// This method parses the message string containing
		/// a SQLSTATE and prefixes it with the component.
		/// </summary>
		private void ParseMessage()
		{
			// A message such as "[42S02]Table not found" yields the state "42S02" and the text
			// "Table not found". The bracket must be at index 6.
			if (message_.Length >= 7 && message_[0] == '[' && message_[6] == ']')
			{
				sqlState_ = message_.Substring(1, 5);
				message_ = message_.Substring(7);
			}
			else
			{
				// Without a bracketed state, a generic SQLSTATE is chosen by severity.
				sqlState_ = type == DiagnosticSeverityLevel.kSSP_DIAG_ERROR ? STATE_GEN_ERROR : STATE_GEN_WARNING;
			}
			// Only one trailing newline is removed.
			if (message_.EndsWith("\n"))
			{
				message_ = message_.Substring(0, message_.Length - 1);
			}

			// Service messages get no prefix. The "[???]" case is reached only by records with a
			// component that GetDiagnosticsCall would reject.
			switch (component)
			{
				case DiagnosticSource.kSSP_DIAG_SERVERNETWORK:
				case DiagnosticSource.kSSP_DIAG_SERVERCORE:
				case DiagnosticSource.kSSP_DIAG_SERVERSERVICE:
				{
					message_ = "[SuiteAnalyticsConnect Server]" + message_;
				}
				break;
				case DiagnosticSource.kSSP_DIAG_SERVICE:
				{
					break;
				}
				default:
				{
					message_ = "[???]" + message_;
				}
				break;
			}
		}

		/// <summary>
		/// This method can be used to create a SuiteAnalytics Connect driver's error
		/// from this internal error structure.
		/// </summary>
		/// <returns> a RDBMS independent SuiteAnalytics Connect driver's error </returns>
		public BriveNia.SuiteAnalyticsConnect.OpenAccessError toOpenAccessError()
		{
			// ParseMessage rewrites message_, so each record should be converted once. A second
			// call loses the parsed state and adds the prefix again.
			ParseMessage();
			return new BriveNia.SuiteAnalyticsConnect.OpenAccessError(errorCode_, message_, sqlState_, BriveNia.SuiteAnalyticsConnect.OpenAccessError.ErrorSeverity.ERROR) { FromServer = true };
		}

		/// <summary>
		/// This method can be used to create a SuiteAnalytics Connect driver's warning from
		/// this internal error structure.
		/// </summary>
		/// <returns> a RDBMS independent SuiteAnalytics Connect driver's warning </returns>
		public BriveNia.SuiteAnalyticsConnect.OpenAccessError toOpenAccessWarning()
		{
			ParseMessage();
			return new BriveNia.SuiteAnalyticsConnect.OpenAccessError(errorCode_, message_, sqlState_, BriveNia.SuiteAnalyticsConnect.OpenAccessError.ErrorSeverity.WARNING) { FromServer = true };
		}
		/// <summary>
		/// sets the error message. 
		/// </summary>
		/// <param name="value"> reference to the error message </param>
		public void SetMessage(string value)
		{
			message_ = value;
		}
		/// <summary>
		/// sets the map code. 
		/// </summary>
		/// <param name="value"> reference to the map code </param>
		public void SetErrorCode(int value)
		{
			errorCode_ = value;
		}
		private string message_;
		private int errorCode_;
		private string sqlState_;
		internal DiagnosticSeverityLevel type;
		internal DiagnosticSource component;
		internal int function;
		internal int rowNumber;
		internal int columnNumber;
	}

}
