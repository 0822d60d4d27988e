/*
 * Parameter directions stored as a short: unknown is 0, in-out is 3.
 */
namespace App.Core
{
	internal enum ParameterMode : short
	{
		kRSRVC_DESCRIBE_PARAM_MODE_UNKNOWN,
		kRSRVC_DESCRIBE_PARAM_MODE_IN,
		kRSRVC_DESCRIBE_PARAM_MODE_OUT,
		kRSRVC_DESCRIBE_PARAM_MODE_INOUT
	}
}
