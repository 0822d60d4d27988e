/*
 * An empty credential whose Dispose has nothing to release, because it holds no state.
 */
using Connections;

namespace App.Connections
{
	internal class AnonymousCredential : CredentialBase
	{
		public override void Dispose() { }
	}
}
