/*
 * Declares the security-provider, context and token contracts plus a vendor enum. A provider hands
 * out credentials and contexts for a mechanism, a context exchanges tokens given a credential and
 * target, and tokens are written and read through WireWriter and WireReader.
 */
using System;
using System.Collections;
using System.Text;
using App.Core;

namespace Connections
{
	internal interface ISecurityProvider
	{
		CredentialBase acquireCredential(StringBuilder principal, string mechanism, CredentialBase.CredentialUsage usage);

		ISecurityContext getSecContext(string mechanism, CredentialBase.CredentialUsage usage);

		string[] getMechs();

		bool isMechSupported(string mechanism);
	}

	/// <summary>
	/// Ansi is 0, so it is the default value.
	/// </summary>
	internal enum DatabaseVendor
	{
		Ansi,
		Oracle,
		Sybase,
		SQLServer,
		DB2,
		SuiteAnalyticsConnect
	}

	/// <summary>
	/// Extends IDisposable, so whoever holds a context is responsible for disposing it.
	/// </summary>
	internal interface ISecurityContext : IDisposable
	{
		ISecurityToken initSecContext(CredentialBase credential, string target, ISecurityToken token);

		void setAttribs(Hashtable attributes);

		Hashtable getAttribs();

		bool isEstablished();

		/// <summary>
		/// Tokens can be serialized here or through ISecurityToken's own methods.
		/// </summary>
		void streamToken(WireWriter stream, ISecurityToken token);

		ISecurityToken unstreamToken(WireReader stream);
	}

	internal interface ISecurityToken
	{
		void streamToken(WireWriter stream);

		void unstreamToken(WireReader stream);
	}
}
