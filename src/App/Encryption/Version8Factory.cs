using System.Collections;
using App.Core;
using App.Resources;
using App.Security;
using BriveNia.SuiteAnalyticsConnect;

namespace App.Encryption
{
	/// <summary>
	/// Each method only wraps its arguments in a new request object and passes them through
	/// unchanged. The version 9 factory derives from this one.
	/// </summary>
	internal class Version8Factory : StatementFactoryBase
	{
		internal Version8Factory(string name, int version)
			: base(name, version)
		{
		}

		internal override int FeatureLevel()
		{
			return 8;
		}

		internal override ExecuteArrayCall ExecuteWithTimeout(RequestBase request, int count, OpenAccessParameter[] parameters)
		{
			return new ExecuteArrayCall(request, count, parameters);
		}

		/// <summary>
		/// Define and get describes take the same parameter collection. Only the function code and
		/// the result type differ.
		/// </summary>
		internal override BatchResult PrepareBatch(ICollection parameters, RequestBase request)
		{
			return new BatchResult(SspFunction.kSSP_FUNC_DEFINEDESCRIBEPARAM, parameters, request);
		}

		internal override DescribeCall BindValues(ICollection parameters, RequestBase request)
		{
			return new DescribeCall(SspFunction.kSSP_FUNC_GETDESCRIBEPARAM, parameters, request);
		}

		internal override LogonForXaCall OpenSchemaReader(AttributeMap attributes, RequestBase request)
		{
			return new LogonForXaCall(attributes, request);
		}

		/// <summary>
		/// The three savepoint requests share one call type and differ only in the function code
		/// sent with the name.
		/// </summary>
		internal override SavepointCall GetNamedObject(RequestBase request, string name)
		{
			return new SavepointCall(SspFunction.kSSP_FUNC_SETSAVEPOINT, name, request);
		}

		internal override SavepointCall LookupObjectByName(RequestBase request, string name)
		{
			return new SavepointCall(SspFunction.kSSP_FUNC_ROLLBACKTOSAVEPOINT, name, request);
		}

		internal override SavepointCall ResolveObject(RequestBase request, string name)
		{
			return new SavepointCall(SspFunction.kSSP_FUNC_RELEASESAVEPOINT, name, request);
		}

		internal override GetLobLengthCall OpenStatement(RequestBase request, LobLocator locator)
		{
			return new GetLobLengthCall(request, locator);
		}

		internal override GetLobDataCall SendPayload(RequestBase request, LobLocator locator, byte[] data, int offset, uint length, int mode)
		{
			return new GetLobDataCall(request, locator, data, offset, length, mode);
		}

		internal override SetLobDataCall ReceivePayload(RequestBase request, LobLocator locator, byte[] data, int offset, uint length, int mode)
		{
			return new SetLobDataCall(request, locator, data, offset, length, mode);
		}
	}
}
