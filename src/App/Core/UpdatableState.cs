/*
 * Updatable states: no is 0 (the default), yes is 1, unknown is 2.
 */
namespace App.Core
{
	internal enum UpdatableState
	{
		kRSRVC_DESCRIBE_UPDATABLE_NO,
		kRSRVC_DESCRIBE_UPDATABLE_YES,
		kRSRVC_DESCRIBE_UPDATABLE_UNKNOWN
	}
}
