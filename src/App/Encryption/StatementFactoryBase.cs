/*
 * Holds the session charset and server version given at construction, and hands the charset to
 * every wire reader and writer it creates, so all strings on a session use one charset. Each
 * Create method only pairs a request object with the SSP function code or arguments it needs;
 * nothing is sent here. GetSspLevel and CreateSspSession both read the abstract FeatureLevel, so a
 * subclass that overrides it changes the reported level and the level every new session is built
 * with.
 */
using System;
using System.Collections;
using System.Text;
using App.Core;
using App.Resources;
using App.Security;
using BriveNia.SuiteAnalyticsConnect;
using BriveNia.SuiteAnalyticsConnect.ssp;
using global::Connections;

namespace App.Encryption
{
	/// <summary>
	/// Builds the request messages common to every SSP level for the session charset and the
	/// server version the connect reply announced. The level factories add the later requests.
	/// </summary>
	internal abstract class StatementFactoryBase : ProviderBase
	{
		/// <summary>
		/// Assigned only in the constructor and shared by every reader and writer this factory
		/// creates.
		/// </summary>
		private ServerEncoding encoding_;
		private int serverVersion_;
		private string cursorName_;

		internal StatementFactoryBase(string name, int version)
		{
			// Resolved first, so an unknown charset name fails construction before the version is
			// stored.
			encoding_ = GetEncoding(name);
			serverVersion_ = version;
		}

		/// <summary>The SSP level: 7, 8 or 9.</summary>
		internal abstract int FeatureLevel();

		private static ServerEncoding GetEncoding(string name)
		{
			// A null name and the ASCII server name, in any case, both give the shared ASCII
			// instance, so no new encoding is built for them.
			if (name == null || string.Equals(name, ServerEncoding.AsciiEncoding.serverName, StringComparison.OrdinalIgnoreCase))
			{
				return ServerEncoding.AsciiEncoding;
			}
			// Any other name goes to Encoding.GetEncoding, which throws ArgumentException for a
			// name the platform does not know; each call builds a new ServerEncoding.
			return new ServerEncoding(name, Encoding.GetEncoding(name));
		}

		internal override int GetSspLevel()
		{
			// Reads the abstract level, so Ssp7Provider reports 7 while keeping every request the
			// version 8 factory builds.
			return FeatureLevel();
		}

		/// <summary>The server version, e.g. 0x05040000.</summary>
		internal override int GetServerVersion()
		{
			return serverVersion_;
		}

		internal override WireReader CreateWireReader()
		{
			// Each call returns a new reader; readers keep their own stream and position but share
			// this session's charset.
			return new WireReader(encoding_);
		}

		internal override WireWriter CreateWireWriter()
		{
			return new WireWriter(encoding_);
		}

		/// <summary>Resolves a charset name sent by the server; empty means the session charset.</summary>
		internal override ServerEncoding ResolveEncoding(string name)
		{
			// Null, empty, or the session's own name in any case return the session instance;
			// other names are resolved anew on each call, with no cache.
			if (string.IsNullOrEmpty(name) || string.Equals(name, encoding_.serverName, StringComparison.OrdinalIgnoreCase))
			{
				return encoding_;
			}
			return GetEncoding(name);
		}

		internal override void SetCursorName(string name)
		{
			cursorName_ = name;
		}

		internal override byte[] EncodeString(string name)
		{
			// Returns raw bytes in the session charset with no count prefix, unlike
			// WireWriter.WriteString; a null name throws from GetBytes.
			return encoding_.realEncoding.GetBytes(name);
		}

		/// <summary>A new message chain; the first request carries the SSP level as its version.</summary>
		internal override SspSession CreateSspSession()
		{
			return new SspSession(this, FeatureLevel());
		}

		internal override CommandInfo PrepareCommand(RequestBase request, ArrayList items)
		{
			return new CommandInfo(request, items);
		}

		internal override ReaderInfo CreateReaderFor(string name, RequestBase request)
		{
			return new ReaderInfo(name, request);
		}

		/// <summary>CLOSE</summary>
		internal override MessageBase CreateCloseRequest(RequestBase request)
		{
			// Requests with no arguments beyond the function code are plain MessageBase objects;
			// CLOSE, CLOSECURSOR, COMMIT, ROLLBACK and LOGOFF all take this form.
			return new MessageBase(SspFunction.kSSP_FUNC_CLOSE, request);
		}

		/// <summary>CLOSECURSOR</summary>
		internal override MessageBase CreateCloseCursorRequest(RequestBase request)
		{
			return new MessageBase(SspFunction.kSSP_FUNC_CLOSECURSOR, request);
		}

		/// <summary>COMMIT</summary>
		internal override MessageBase CreateCommitRequest(RequestBase request)
		{
			return new MessageBase(SspFunction.kSSP_FUNC_COMMIT, request);
		}

		/// <summary>DEFINEDESCRIBE</summary>
		internal override BatchResult CreateDefineDescribeCall(ICollection items, RequestBase request)
		{
			// DEFINEDESCRIBE and GETDESCRIBE both take the item collection but build different
			// result types.
			return new BatchResult(SspFunction.kSSP_FUNC_DEFINEDESCRIBE, items, request);
		}

		internal override ExecuteQueryCall CreateExecuteCall(RequestBase request, OpenAccessParameter[] parameters)
		{
			return new ExecuteQueryCall(request, parameters);
		}

		internal override ExecuteDirectCall CreateExecuteDirectCall(string commandText, string name, RequestBase request, OpenAccessParameter[] parameters)
		{
			return new ExecuteDirectCall(commandText, name, request, parameters);
		}

		internal override ExecuteRsnCall CreateExecuteRsnCall(RequestBase request, MetadataReason reason, OpenAccessParameter[] parameters)
		{
			// The metadata reason picks the catalog request, such as the one ReasonOf gives for a
			// collection name, and the restriction values travel as the parameters.
			return new ExecuteRsnCall(request, reason, parameters);
		}

		internal override ExtendedDefineCall CreateExtendedDefineCall(OpenAccessParameter[] parameters, ColumnCollection columns, RequestBase request)
		{
			return new ExtendedDefineCall(parameters, columns, request);
		}

		internal override FetchCall CreateFetchCall(int flags, ColumnCollection columns, OpenAccessParameter[] parameters, RequestBase request)
		{
			return new FetchCall(flags, columns, parameters, request);
		}

		internal override RowContext CreateFreeVariablesCall(SspBindKind kind, RequestBase request)
		{
			return new RowContext(kind, request);
		}

		/// <summary>GETDESCRIBE</summary>
		internal override DescribeCall CreateGetDescribeCall(ICollection items, RequestBase request)
		{
			return new DescribeCall(SspFunction.kSSP_FUNC_GETDESCRIBE, items, request);
		}

		/// <summary>PROVIDE GET</summary>
		internal override ProvideGetCall CreateProvideGetCall(ICollection items, RequestBase request)
		{
			return new ProvideGetCall(items, request);
		}

		/// <summary>LOGOFF</summary>
		internal override MessageBase CreateLogoffRequest(RequestBase request)
		{
			return new MessageBase(SspFunction.kSSP_FUNC_LOGOFF, request);
		}

		/// <summary>LOGON</summary>
		internal override LogonCall CreateLogonCall(AttributeMap attributes, RequestBase request)
		{
			return new LogonCall(attributes, request);
		}

		internal override NextResultCall CreateNextResultCall(RequestBase request, OpenAccessParameter[] parameters)
		{
			return new NextResultCall(request, parameters);
		}

		/// <summary>OPEN on the session reference</summary>
		internal override OpenSessionCall CreateOpenSessionCall(int count, RequestBase request, OpenSessionCall.OpenFinishedHandler handler)
		{
			return new OpenSessionCall(count, request, handler);
		}

		internal override PartialBindRequest CreatePartialBindRequest(IStreamableValue value, RequestBase request)
		{
			return new PartialBindRequest(value, request);
		}

		internal override PartialFetchRequest CreatePartialFetchRequest(IStreamableValue value, RequestBase request)
		{
			return new PartialFetchRequest(value, request);
		}

		/// <summary>ROLLBACK</summary>
		internal override MessageBase CreateRollbackRequest(RequestBase request)
		{
			return new MessageBase(SspFunction.kSSP_FUNC_ROLLBACK, request);
		}

		/// <summary>PROVIDE SETGET</summary>
		internal override MessageBase CreateProvideSetGetCall(ICollection items, RequestBase request)
		{
			// Built as its specific call type but returned as MessageBase, like PROVIDE SET below.
			return new ProvideSetGetCall(items, request);
		}

		/// <summary>PROVIDE SET</summary>
		internal override MessageBase CreateProvideSetCall(ICollection items, RequestBase request)
		{
			return new ProvideSetCall(items, request);
		}

		/// <summary>XACLOSE</summary>
		internal override ValueSource CreateXaCloseCall(RequestBase request)
		{
			// XAOPEN and XACLOSE carry no transaction id, only the function code.
			return new ValueSource(SspFunction.kSSP_FUNC_XACLOSE, request);
		}

		/// <summary>XAOPEN</summary>
		internal override ValueSource CreateXaOpenCall(RequestBase request)
		{
			return new ValueSource(SspFunction.kSSP_FUNC_XAOPEN, request);
		}

		/// <summary>XACOMMIT</summary>
		internal override XaTransactionCall CreateXaCommitCall(RequestBase request, XaIdentifier xid, int flags)
		{
			// XASTART, XAEND and XACOMMIT pass the caller's flags; FORGET, PREPARE and ROLLBACK
			// below always send flags 0.
			return new XaTransactionCall(SspFunction.kSSP_FUNC_XACOMMIT, request, xid, flags);
		}

		/// <summary>XAEND</summary>
		internal override XaTransactionCall CreateXaEndCall(RequestBase request, XaIdentifier xid, int flags)
		{
			return new XaTransactionCall(SspFunction.kSSP_FUNC_XAEND, request, xid, flags);
		}

		/// <summary>XAFORGET</summary>
		internal override XaTransactionCall CreateXaForgetCall(RequestBase request, XaIdentifier xid)
		{
			return new XaTransactionCall(SspFunction.kSSP_FUNC_XAFORGET, request, xid, 0);
		}

		/// <summary>XASTART</summary>
		internal override XaTransactionCall CreateXaStartCall(RequestBase request, XaIdentifier xid, int flags)
		{
			return new XaTransactionCall(SspFunction.kSSP_FUNC_XASTART, request, xid, flags);
		}

		/// <summary>XAPREPARE</summary>
		internal override XaTransactionCall CreateXaPrepareCall(RequestBase request, XaIdentifier xid)
		{
			return new XaTransactionCall(SspFunction.kSSP_FUNC_XAPREPARE, request, xid, 0);
		}

		/// <summary>XAROLLBACK</summary>
		internal override XaTransactionCall CreateXaRollbackCall(RequestBase request, XaIdentifier xid)
		{
			return new XaTransactionCall(SspFunction.kSSP_FUNC_XAROLLBACK, request, xid, 0);
		}

		internal override XaRecoverCall CreateXaRecoverCall(RequestBase request, int flags)
		{
			// Recover takes flags but no transaction id; the function code is passed in
			// explicitly, as for the other XA calls.
			return new XaRecoverCall(SspFunction.kSSP_FUNC_XARECOVER, request, flags);
		}

		/// <summary>AUTHENTICATE</summary>
		internal override PreparedQuery CreateAuthenticateCall(RequestBase request, AuthMechanism mechanism, ISecurityToken token, int timeout)
		{
			// The token and timeout are passed to the call unchanged.
			return new PreparedQuery(request, mechanism, token, timeout);
		}
	}
}
