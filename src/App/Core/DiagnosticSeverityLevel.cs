/*
 * Two severity levels: warning is 1 and error follows as 2.
 */
namespace App.Core
{
	internal enum DiagnosticSeverityLevel
	{
		kSSP_DIAG_WARNING = 1,
		kSSP_DIAG_ERROR
	}
}
