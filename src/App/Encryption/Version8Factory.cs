/*
 * Maps each protocol request a caller needs to a concrete call object built on the given request,
 * so callers ask the factory instead of constructing calls themselves. Most methods pass their
 * arguments straight into a constructor. The describe, savepoint and batch calls also carry a
 * fixed SspFunction code chosen here. Subclasses override single methods to swap in other call
 * types and keep the rest.
 */
using System.Collections;
using App.Core;
using App.Resources;
using App.Security;
using BriveNia.SuiteAnalyticsConnect;

namespace App.Encryption
{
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

		internal override ExecuteArrayCall CreateExecuteArrayCall(RequestBase request, int count, OpenAccessParameter[] parameters)
		{
			return new ExecuteArrayCall(request, count, parameters);
		}

		/// <summary>
		/// The SspFunction code fixed here selects the operation, and the parameter collection is
		/// handed over as given.
		/// </summary>
		internal override BatchResult CreateDefineDescribeParamCall(ICollection parameters, RequestBase request)
		{
			return new BatchResult(SspFunction.kSSP_FUNC_DEFINEDESCRIBEPARAM, parameters, request);
		}

		internal override DescribeCall CreateGetDescribeParamCall(ICollection parameters, RequestBase request)
		{
			return new DescribeCall(SspFunction.kSSP_FUNC_GETDESCRIBEPARAM, parameters, request);
		}

		internal override LogonForXaCall CreateLogonForXaCall(AttributeMap attributes, RequestBase request)
		{
			return new LogonForXaCall(attributes, request);
		}

		/// <summary>
		/// All three savepoint methods build the same SavepointCall type and differ only in the
		/// SspFunction code. Passing the wrong constant would compile and run as a different
		/// savepoint operation.
		/// </summary>
		internal override SavepointCall CreateSetSavepointCall(RequestBase request, string name)
		{
			return new SavepointCall(SspFunction.kSSP_FUNC_SETSAVEPOINT, name, request);
		}

		internal override SavepointCall CreateRollbackToSavepointCall(RequestBase request, string name)
		{
			return new SavepointCall(SspFunction.kSSP_FUNC_ROLLBACKTOSAVEPOINT, name, request);
		}

		internal override SavepointCall CreateReleaseSavepointCall(RequestBase request, string name)
		{
			return new SavepointCall(SspFunction.kSSP_FUNC_RELEASESAVEPOINT, name, request);
		}

		internal override GetLobLengthCall CreateGetLobLengthCall(RequestBase request, LobLocator locator)
		{
			return new GetLobLengthCall(request, locator);
		}

		internal override GetLobDataCall CreateGetLobDataCall(RequestBase request, LobLocator locator, byte[] data, int offset, uint length, int mode)
		{
			return new GetLobDataCall(request, locator, data, offset, length, mode);
		}

		internal override SetLobDataCall CreateSetLobDataCall(RequestBase request, LobLocator locator, byte[] data, int offset, uint length, int mode)
		{
			return new SetLobDataCall(request, locator, data, offset, length, mode);
		}
	}
}
