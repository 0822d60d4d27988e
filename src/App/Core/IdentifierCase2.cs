/*
 * Five identifier case modes numbered 0 to 4, with none as 0.
 */
namespace App.Core
{
	internal enum IdentifierCase2
	{
		kRSRVC_IC_NONE,
		kRSRVC_IC_UPPER,
		kRSRVC_IC_LOWER,
		kRSRVC_IC_SENSITIVE,
		kRSRVC_IC_MIXED
	}
}
