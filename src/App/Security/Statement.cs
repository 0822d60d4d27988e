using System.Runtime.CompilerServices;
using App.Resources;
using App.Core;
using App.Encryption;
using BriveNia.SuiteAnalyticsConnect;
namespace App.Security
{
	/// <summary>
	/// Tracks bound state, cached descriptors and the last affected row count for one server
	/// statement. Sends go through the shared chain.
	/// </summary>
	internal class Statement : RequestBase
	{
		private DataSourceSession conCtxt_;

		private ServerConnection sesCtxt_;

		private int rowsAffected_;

		private bool columnsAreBound_;

		private bool parametersAreBound_;

		private ColumnDescriptorCollection[] cursorDescriptors_;

		private ColumnDescriptorCollection[] paramDescriptors_;

		private bool useDescribeParam_;

		private int curr_MaxRows = -1;

		internal Statement(DataSourceSession A_1, ServerConnection A_2)
			: base(ReferenceKind.kSSP_REFNUM_STMT)
		{
			conCtxt_ = A_1;
			sesCtxt_ = A_2;
			SetSsp(A_1.Ssp());
			SetChain(base.Ssp().CreateSspSession());
			// Opening the server-side statement is queued on the chain but not sent here. It goes
			// out with the next send.
			OpenSessionCall y2 = base.Ssp().CreateOpenSessionCall(A_2.GetReference(), this, new OpenSessionCall.OpenFinishedHandler(SetActive));
			base.Chain().AddCodec(y2);
			useDescribeParam_ = A_2.IsDescribeParamSupported();
		}

		[SpecialName]
		internal DataSourceSession GetDataSourceSession()
		{
			return conCtxt_;
		}

		[SpecialName]
		internal ServerConnection GetServerConnection()
		{
			return sesCtxt_;
		}

		internal void ExecuteDirect(string A_1, bool A_2, ErrorsHandler A_3)
		{
			// Cached descriptors are cleared before a new statement runs, so the Describe methods
			// fetch fresh ones and do not return metadata from the previous statement.
			cursorDescriptors_ = null;
			paramDescriptors_ = null;
			MessageBase v2 = base.Ssp().CreateReaderFor(A_1, this);
			base.Chain().AddCodec(v2);
			DescribeCall y2 = null;
			if (A_2 && useDescribeParam_)
			{
				y2 = base.Ssp().CreateGetDescribeParamCall(sesCtxt_.GetParamDescriptors(), this);
				base.Chain().AddCodec(y2);
			}
			// One send carries the execute and the optional describe, so the parameter descriptors
			// are read only after it returns.
			base.Chain().send(conCtxt_.GetNetSession(), A_3);
			// The describe call was queued only under this same condition, so reading it under any
			// other condition would find no call.
			if (A_2 && useDescribeParam_)
			{
				paramDescriptors_ = y2.getDescribe();
			}
		}

		internal void ReleaseBindings(ErrorsHandler A_1)
		{
			if (base.IsActive())
			{
				MessageBase v2 = base.Ssp().CreateCloseCursorRequest(this);
				base.Chain().AddCodec(v2);
				base.Chain().send(conCtxt_.GetNetSession(), A_1);
			}
			// The bound flags are reset even when the statement is inactive and nothing was sent.
			columnsAreBound_ = false;
			parametersAreBound_ = false;
		}

		internal override void Process(ErrorsHandler A_1)
		{
			// Queued codecs are dropped first, so the close request goes out on its own.
			base.Chain().removeAllCodecs();
			if (base.IsActive())
			{
				MessageBase v2 = base.Ssp().CreateCloseRequest(this);
				base.Chain().AddCodec(v2);
				lock (conCtxt_.GetNetSession())
				{
					base.Chain().send(conCtxt_.GetNetSession(), A_1);
				}
				// The statement is marked inactive after the close, so a second Process call sends
				// nothing.
				base.SetActive(false);
			}
		}

		internal void ExecuteWithParameters(bool A_1, OpenAccessParameter[] A_2, out int A_3, out SspResultKind A_4, ErrorsHandler A_5)
		{
			cursorDescriptors_ = null;
			paramDescriptors_ = null;
			ExecuteQueryCall y = base.Ssp().CreateExecuteCall(this, A_2);
			base.Chain().AddCodec(y);
			DescribeCall y2 = null;
			if (A_1)
			{
				y2 = base.Ssp().CreateGetDescribeCall(sesCtxt_.GetCursorDescriptors(), this);
				base.Chain().AddCodec(y2);
			}
			base.Chain().send(conCtxt_.GetNetSession(), A_5);
			A_4 = y.getResultAvailable();
			A_3 = y.getRowCount();
			if (A_1)
			{
				cursorDescriptors_ = y2.getDescribe();
			}
			// A row count is kept only when the result is a cursor. Every other result kind
			// records -1 as the affected count.
			rowsAffected_ = ((A_4 == SspResultKind.kSSP_RESULT_CURSOR) ? A_3 : (-1));
		}

		internal int[] ExecuteBatch(int A_1, OpenAccessParameter[] A_2, ErrorsHandler A_3)
		{
			ExecuteArrayCall y = base.Ssp().CreateExecuteArrayCall(this, A_1, A_2);
			base.Chain().AddCodec(y);
			base.Chain().send(conCtxt_.GetNetSession(), A_3);
			int num = -1;
			int num2 = y.GetConsolidatedUpdateCount();
			int[] array = y.GetUpdateCounts();
			// A count of -2 means the server sent no single total, so the per-row counts are
			// summed instead.
			if (num2 != -2)
			{
				num = num2;
			}
			else
			{
				// Negative entries are skipped. The total stays -1 unless at least one entry is
				// zero or more. For example, counts {3, -1, 2} give 5 and {-1, -1} give -1.
				for (int i = 0; i < array.Length; i++)
				{
					if (array[i] >= 0)
					{
						if (num == -1)
						{
							num = 0;
						}
						num += array[i];
					}
				}
			}
			rowsAffected_ = num;
			return array;
		}

		internal void ExecuteQuery(string A_1, bool A_2, OpenAccessParameter[] A_3, out int A_4, out SspResultKind A_5, ErrorsHandler A_6)
		{
			cursorDescriptors_ = null;
			paramDescriptors_ = null;
			ExecuteDirectCall y = base.Ssp().CreateExecuteDirectCall(A_1, "", this, A_3);
			base.Chain().AddCodec(y);
			DescribeCall y2 = null;
			if (A_2)
			{
				y2 = base.Ssp().CreateGetDescribeCall(sesCtxt_.GetCursorDescriptors(), this);
				base.Chain().AddCodec(y2);
			}
			base.Chain().send(conCtxt_.GetNetSession(), A_6);
			A_5 = y.getResultAvailable();
			A_4 = y.getRowCount();
			if (A_2)
			{
				cursorDescriptors_ = y2.getDescribe();
			}
			rowsAffected_ = ((A_5 == SspResultKind.kSSP_RESULT_CURSOR) ? A_4 : (-1));
		}

		internal void OpenCursor(MetadataReason A_1, OpenAccessParameter[] A_2, out int A_3, out SspResultKind A_4, ErrorsHandler A_5)
		{
			cursorDescriptors_ = null;
			paramDescriptors_ = null;
			ExecuteRsnCall y = base.Ssp().CreateExecuteRsnCall(this, A_1, A_2);
			base.Chain().AddCodec(y);
			// The call is only queued here and not sent. The outputs default to a cursor with an
			// unknown (-1) row count.
			A_3 = -1;
			A_4 = SspResultKind.kSSP_RESULT_CURSOR;
			rowsAffected_ = ((A_4 == SspResultKind.kSSP_RESULT_CURSOR) ? A_3 : (-1));
		}

		internal void BindParameters(OpenAccessParameter[] A_1, ColumnCollection A_2, ErrorsHandler A_3)
		{
			MessageBase y = base.Ssp().CreateExtendedDefineCall(A_1, A_2, this);
			base.Chain().AddCodec(y);
			if (A_1 != null)
			{
				parametersAreBound_ = true;
			}
			if (A_2 != null)
			{
				columnsAreBound_ = true;
			}
		}

		internal bool FetchRows(int A_1, ColumnCollection A_2, OpenAccessParameter[] A_3, out int A_4, ErrorsHandler A_5)
		{
			FetchCall y = base.Ssp().CreateFetchCall(A_1, A_2, A_3, this);
			// The queueing, the send and the read of the row count all happen under the connection
			// lock, so another fetch cannot interleave on the same connection.
			lock (conCtxt_.GetNetSession())
			{
				base.Chain().AddCodec(y);
				base.Chain().send(conCtxt_.GetNetSession(), A_5);
				A_4 = y.getRowCount();
				columnsAreBound_ = true;
			}
			// True means the server reported more rows still to come.
			return y.getFetchFlag() == FetchStatus.kSSPP_FETCH_MORETOCOME;
		}

		internal void HandleResultEnd(SspBindKind A_1, ErrorsHandler A_2)
		{
			// A close-all request while parameters are bound releases both parameters and columns.
			// Any other request only releases columns, and only if they are bound.
			if (parametersAreBound_ && A_1 == SspBindKind.kSSP_KIND_ALL)
			{
				MessageBase y = base.Ssp().CreateFreeVariablesCall(A_1, this);
				base.Chain().AddCodec(y);
				columnsAreBound_ = false;
				parametersAreBound_ = false;
			}
			else if (columnsAreBound_)
			{
				MessageBase y = base.Ssp().CreateFreeVariablesCall(A_1, this);
				base.Chain().AddCodec(y);
				columnsAreBound_ = false;
			}
		}

		internal ColumnDescriptorCollection[] DescribeCursor(ErrorsHandler A_1)
		{
			// The describe call is sent only when the descriptors are not cached. A later execute
			// clears the cache.
			if (cursorDescriptors_ == null)
			{
				DescribeCall y = base.Ssp().CreateGetDescribeCall(sesCtxt_.GetCursorDescriptors(), this);
				base.Chain().AddCodec(y);
				base.Chain().send(conCtxt_.GetNetSession(), A_1);
				cursorDescriptors_ = y.getDescribe();
			}
			return cursorDescriptors_;
		}

		internal ColumnDescriptorCollection[] DescribeParameters(ErrorsHandler A_1)
		{
			// Parameter describe is used only when the session allows it. Otherwise this returns
			// the cached value, which may be null.
			if (paramDescriptors_ == null && useDescribeParam_)
			{
				DescribeCall y = base.Ssp().CreateGetDescribeParamCall(sesCtxt_.GetParamDescriptors(), this);
				base.Chain().AddCodec(y);
				base.Chain().send(conCtxt_.GetNetSession(), A_1);
				paramDescriptors_ = y.getDescribe();
			}
			return paramDescriptors_;
		}

		[SpecialName]
		internal bool AreParametersBound()
		{
			return parametersAreBound_;
		}

		[SpecialName]
		internal bool AreColumnsBound()
		{
			return columnsAreBound_;
		}

		internal bool TryExecuteNext(OpenAccessParameter[] A_1, out int A_2, out SspResultKind A_3, ErrorsHandler A_4)
		{
			cursorDescriptors_ = null;
			NextResultCall y = base.Ssp().CreateNextResultCall(this, A_1);
			base.Chain().AddCodec(y);
			lock (GetDataSourceSession().GetNetSession())
			{
				base.Chain().send(conCtxt_.GetNetSession(), A_4);
			}
			SspResultStatus resultAvailable = y.getResultAvailable();
			// The end status means no further result. In that case the kind becomes unknown and
			// the affected count becomes -1.
			if (resultAvailable != SspResultStatus.kSSP_RESULT_END)
			{
				A_2 = y.getRowCount();
				A_3 = (SspResultKind)resultAvailable;
				rowsAffected_ = ((A_3 == SspResultKind.kSSP_RESULT_CURSOR) ? A_2 : (-1));
				return true;
			}
			A_2 = y.getRowCount();
			A_3 = SspResultKind.kSSP_RESULT_UNKNOWN;
			rowsAffected_ = -1;
			return false;
		}

		internal void SetQueryTimeout(int A_1, ErrorsHandler A_2)
		{
			ProtocolParameter y = new ProtocolParameter(ConnectionPropertyId.kRSRVC_PID_QUERYTIMEOUT, A_1);
			ProtocolParameter[] collection = new ProtocolParameter[1] { y };
			MessageBase request = base.Ssp().CreateProvideSetCall(collection, this);
			EnqueueRequest(request);
			SendRequest(A_2);
		}

		internal void SetMaxRows(int A_1, ErrorsHandler A_2)
		{
			// The max-rows parameter is sent only when the protocol value reaches this threshold
			// and the value has changed. The last value sent is cached to avoid repeat round
			// trips.
			if (base.Ssp().GetServerVersion() >= 100663299 && A_1 != curr_MaxRows)
			{
				ProtocolParameter y = new ProtocolParameter(ConnectionPropertyId.kRSRVC_PID_MAX_ROWS, A_1);
				ProtocolParameter[] collection = new ProtocolParameter[1] { y };
				MessageBase request = base.Ssp().CreateProvideSetCall(collection, this);
				EnqueueRequest(request);
				SendRequest(A_2);
				curr_MaxRows = A_1;
			}
		}

		internal void SetActive(bool A_1)
		{
			base.SetActive(A_1);
		}

		internal void RequestType()
		{
		}

		internal void EndOperation()
		{
		}

		[SpecialName]
		internal int GetRowsAffected()
		{
			return rowsAffected_;
		}

		internal void EnqueueRequest(MessageBase A_1)
		{
			base.Chain().AddCodec(A_1);
		}

		internal void SendRequest(ErrorsHandler A_1)
		{
			base.Chain().send(conCtxt_.GetNetSession(), A_1);
		}

		internal void ExecuteLocked(ErrorsHandler A_1)
		{
			lock (conCtxt_.GetCancelLock())
			{
				try
				{
					RequestType();
					SendRequest(A_1);
				}
				finally
				{
					EndOperation();
				}
			}
		}
	}
}
