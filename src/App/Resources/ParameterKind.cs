/*
 * Two-value enumeration of parameter kinds, with EXPRESSION as zero.
 */
namespace App.Resources
{
	internal enum ParameterKind
	{
		EXPRESSION,
		USER_PARAMETER
	}
}
