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

		internal override ExecuteArrayCall CreateCursor(RequestBase request, int count, OpenAccessParameter[] parameters)
		{
			return new ExecuteArrayCall(request, count, parameters);
		}

		/// <summary>
		/// Define and get describes take the same parameter collection. Only the function code and
		/// the result type differ.
		/// </summary>
		internal override BatchResult CreateDefineParamDescribe(ICollection parameters, RequestBase request)
		{
			return new BatchResult(SspFunction.kSSP_FUNC_DEFINEDESCRIBEPARAM, parameters, request);
		}

		internal override DescribeCall CreateGetParamDescribe(ICollection parameters, RequestBase request)
		{
			return new DescribeCall(SspFunction.kSSP_FUNC_GETDESCRIBEPARAM, parameters, request);
		}

		internal override LogonForXaCall CreateRowSet(AttributeMap attributes, RequestBase request)
		{
			return new LogonForXaCall(attributes, request);
		}

		/// <summary>
		/// The three savepoint requests share one call type and differ only in the function code
		/// sent with the name.
		/// </summary>
		internal override SavepointCall CreateSetSavepoint(RequestBase request, string name)
		{
			return new SavepointCall(SspFunction.kSSP_FUNC_SETSAVEPOINT, name, request);
		}

		internal override SavepointCall CreateRollbackToSavepoint(RequestBase request, string name)
		{
			return new SavepointCall(SspFunction.kSSP_FUNC_ROLLBACKTOSAVEPOINT, name, request);
		}

		internal override SavepointCall CreateReleaseSavepoint(RequestBase request, string name)
		{
			return new SavepointCall(SspFunction.kSSP_FUNC_RELEASESAVEPOINT, name, request);
		}

		internal override GetLobLengthCall CreateBatch(RequestBase request, Statement statement)
		{
			return new GetLobLengthCall(request, statement);
		}

		internal override GetLobDataCall CreateBinaryExecution(RequestBase request, Statement statement, byte[] data, int offset, uint length, int mode)
		{
			return new GetLobDataCall(request, statement, data, offset, length, mode);
		}

		internal override SetLobDataCall CreateBinaryBatch(RequestBase request, Statement statement, byte[] data, int offset, uint length, int mode)
		{
			return new SetLobDataCall(request, statement, data, offset, length, mode);
		}
	}
}
