/*
 * Enumeration of starting numbers for error code ranges, listed in ascending order, so each range
 * ends where the next begins.
 */
namespace App.Resources
{
	internal enum ErrorRangeStart
	{
		SESMGR_START = 2200,
		SSL_START = 7920,
		SSP_START = 9500,
		PROVIDER_START = 9520,
		INTERNALERR_START = 9570,
		IIOP_START = 9620,
		SPDU_START = 9670,
		SOCKET_START = 9720,
		TREP_START = 9820,
		SESSION_START = 9870,
		AUTH_START = 9930,
		CRYPTO_START = 9970
	}
}
