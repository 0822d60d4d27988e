/*
 * Two-value enumeration of value kinds, with String as zero.
 */
namespace App.Resources
{
	internal enum ValueKind
	{
		String,
		Integer
	}
}
