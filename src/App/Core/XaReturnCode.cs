namespace App.Core
{
	/// <summary>
	/// Distributed-transaction result codes: 100 to 107 are rollback reasons, 3 to 9 are non-error
	/// outcomes, 0 is success and negative values are errors.
	/// </summary>
	internal enum XaReturnCode
	{
		XA_RBROLLBACK = 100,
		XA_RBCOMMFAIL = 101,
		XA_RBDEADLOCK = 102,
		XA_RBINTEGRITY = 103,
		XA_RBOTHER = 104,
		XA_RBPROTO = 105,
		XA_RBTIMEOUT = 106,
		XA_RBTRANSIENT = 107,

		/// <summary>
		/// Positive codes below 100 report an outcome rather than an error.
		/// </summary>
		XA_NOMIGRATE = 9,

		XA_HEURHAZ = 8,
		XA_HEURCOM = 7,
		XA_HEURRB = 6,
		XA_HEURMIX = 5,

		XA_RETRY = 4,

		/// <summary>
		/// The work performed on behalf of the global transaction was read-only. 
		/// All resources were released within the RM. 
		/// No other RMs will be named to xa_commit() or xa_rollback() for this transaction.
		/// </summary>
		XA_RDONLY = 3,

		/// <summary>
		/// XA_OK Value returned if no condition is detected. 
		/// </summary>
		XA_OK = 0,

		/// <summary>
		/// Error codes are negative; a sign test separates them from other outcomes.
		/// </summary>
		XAER_ASYNC = -2,

		XAER_RMERR = -3,

		XAER_NOTA = -4,

		/// <summary>
		/// One or more arguments are not valid.
		/// A valid XID was not provided.
		/// </summary>
		XAER_INVAL = -5,

		XAER_PROTO = -6,

		XAER_RMFAIL = -7,

		XAER_DUPID = -8,

		XAER_OUTSIDE = -9
	}
}
