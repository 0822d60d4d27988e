/*
 * An abstract disposable credential. The nested enum says whether it is used for initiating,
 * accepting, or both.
 */
using System;
namespace Connections
{
	internal abstract class CredentialBase : IDisposable
	{
		internal enum CredentialUsage
		{
			MGSS_CREDUSAGE_BOTH = 0,
			MGSS_CREDUSAGE_INITIATE = 1,
			MGSS_CREDUSAGE_ACCEPT = 2
		}

		public abstract void Dispose();
	}
}
