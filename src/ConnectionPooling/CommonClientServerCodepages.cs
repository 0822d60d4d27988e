/*
 * Small shared enums for database vendor, diagnostic severity, three-valued flags, obtain status
 * and binding mode.
 */
namespace ConnectionPooling
{
	internal enum DatabaseVendor
	{
		Oracle = 1,
		Sybase,
		SuiteAnalyticsConnect,
		SQLServer,
		DB2,
		Pervasive,
		/// <summary>
		/// Unknown sits at 999, apart from the vendors numbered 1 to 6.
		/// </summary>
		Unknown = 999
	}

	internal enum DiagnosticSeverity
	{
		None,
		Warn,
		Error
	}

	internal enum TriState
	{
		/// <summary>
		/// NULL is 0, so an unset TriState reads as NULL, not FALSE.
		/// </summary>
		NULL,
		FALSE,
		TRUE
	}

	internal enum ObtainStatus
	{
		Unknown,
		Obtained,
		Failed
	}

	internal enum BindingMode
	{
		ANSI,
		NativeByOrdinal,
		NativeByName
	}
}
