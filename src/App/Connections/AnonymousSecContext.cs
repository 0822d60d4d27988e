/*
 * A security context with no exchange at all. It reports itself established from the start,
 * produces and reads no tokens (null), writes nothing to the stream, ignores attributes and holds
 * nothing to dispose.
 */
using System;
using System.Collections;
using App.Core;
using Connections;

namespace App.Connections
{
	internal class AnonymousSecContext : ISecurityContext, IDisposable
	{

		public ISecurityToken initSecContext(CredentialBase credential, string target, ISecurityToken token)
		{
			return null;
		}

		public void setAttribs(Hashtable attributes)
		{
		}

		public Hashtable getAttribs()
		{
			return null;
		}

		public bool isEstablished()
		{
			return true;
		}

		public void streamToken(WireWriter stream, ISecurityToken token)
		{
		}

		public ISecurityToken unstreamToken(WireReader stream)
		{
			return null;
		}

		public void Dispose() { }
	}
}
