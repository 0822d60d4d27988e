/*
 * Holds the client side of one statement: each operation queues protocol messages on this object's
 * chain and sends them over the data source's network session, so one send carries every message
 * queued since the last one. The constructor queues an open-session call with SetActive as its
 * finished handler. Execute methods clear the cached descriptors, queue an execute call plus an
 * optional describe call, send both together, then read counts and result kind from the call
 * objects. OpenCursor, BindParameters and HandleResultEnd only queue, so their messages go out
 * with the next send. The bound flags record which variables HandleResultEnd and ReleaseBindings
 * still have to free.
 */
using System.Runtime.CompilerServices;
using App.Resources;
using App.Core;
using App.Encryption;
using BriveNia.SuiteAnalyticsConnect;
namespace App.Security
{
	internal class Statement : RequestBase
	{
		/// <summary>
		/// Every send in this class goes over this data source's network session, and ExecuteLocked
		/// takes its cancel lock.
		/// </summary>
		private DataSourceSession conCtxt_;

		/// <summary>
		/// Supplies the descriptor collections passed to describe calls and, once at construction,
		/// the describe-param capability.
		/// </summary>
		private ServerConnection sesCtxt_;

		/// <summary>
		/// Row count of the last execute when it produced a cursor and -1 otherwise; ExecuteBatch
		/// stores its summed update count here instead.
		/// </summary>
		private int rowsAffected_;

		private bool columnsAreBound_;

		private bool parametersAreBound_;

		/// <summary>
		/// Null means not fetched yet; execute paths reset it so DescribeCursor asks the server
		/// again instead of returning the previous statement's metadata.
		/// </summary>
		private ColumnDescriptorCollection[] cursorDescriptors_;

		private ColumnDescriptorCollection[] paramDescriptors_;

		/// <summary>
		/// When false, no describe-param call is ever built, so paramDescriptors_ stays null.
		/// </summary>
		private bool useDescribeParam_;

		/// <summary>
		/// Last max-rows value sent; starting at -1 lets the first SetMaxRows call with any other
		/// value go out.
		/// </summary>
		private int curr_MaxRows = -1;

		internal Statement(DataSourceSession dataSource, ServerConnection connection)
			: base(ReferenceKind.kSSP_REFNUM_STMT)
		{
			conCtxt_ = dataSource;
			sesCtxt_ = connection;
			SetSsp(dataSource.Ssp());
			SetChain(base.Ssp().CreateSspSession());
			// The open-session call is queued here and not sent; it travels with the first send on
			// the chain.
			OpenSessionCall y2 = base.Ssp().CreateOpenSessionCall(connection.GetReference(), this, new OpenSessionCall.OpenFinishedHandler(SetActive));
			base.Chain().AddCodec(y2);
			useDescribeParam_ = connection.IsDescribeParamSupported();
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

		/// <summary>
		/// The reader for the SQL and the optional describe-param call go out in one round trip.
		/// </summary>
		internal void ExecuteDirect(string sql, bool describeParameters, ErrorsHandler errors)
		{
			cursorDescriptors_ = null;
			paramDescriptors_ = null;
			MessageBase v2 = base.Ssp().CreateReaderFor(sql, this);
			base.Chain().AddCodec(v2);
			DescribeCall y2 = null;
			if (describeParameters && useDescribeParam_)
			{
				y2 = base.Ssp().CreateGetDescribeParamCall(sesCtxt_.GetParamDescriptors(), this);
				base.Chain().AddCodec(y2);
			}
			base.Chain().send(conCtxt_.GetNetSession(), errors);
			// Same condition as above, so y2 is non-null here.
			if (describeParameters && useDescribeParam_)
			{
				paramDescriptors_ = y2.getDescribe();
			}
		}

		/// <summary>
		/// The close-cursor request is sent only while the statement is active, but both bound
		/// flags are cleared either way.
		/// </summary>
		internal void ReleaseBindings(ErrorsHandler errors)
		{
			if (base.IsActive())
			{
				MessageBase v2 = base.Ssp().CreateCloseCursorRequest(this);
				base.Chain().AddCodec(v2);
				base.Chain().send(conCtxt_.GetNetSession(), errors);
			}
			columnsAreBound_ = false;
			parametersAreBound_ = false;
		}

		internal override void Process(ErrorsHandler errors)
		{
			// Discards anything still queued so the close request goes out alone.
			base.Chain().removeAllCodecs();
			if (base.IsActive())
			{
				MessageBase v2 = base.Ssp().CreateCloseRequest(this);
				base.Chain().AddCodec(v2);
				// Holding the session lock keeps this send from interleaving with FetchRows or
				// TryExecuteNext sending on the same session from another thread.
				lock (conCtxt_.GetNetSession())
				{
					base.Chain().send(conCtxt_.GetNetSession(), errors);
				}
				base.SetActive(false);
			}
		}

		internal void ExecuteWithParameters(bool describe, OpenAccessParameter[] parameters, out int rowCount, out SspResultKind resultKind, ErrorsHandler errors)
		{
			cursorDescriptors_ = null;
			paramDescriptors_ = null;
			ExecuteQueryCall y = base.Ssp().CreateExecuteCall(this, parameters);
			base.Chain().AddCodec(y);
			DescribeCall y2 = null;
			if (describe)
			{
				y2 = base.Ssp().CreateGetDescribeCall(sesCtxt_.GetCursorDescriptors(), this);
				base.Chain().AddCodec(y2);
			}
			base.Chain().send(conCtxt_.GetNetSession(), errors);
			resultKind = y.getResultAvailable();
			rowCount = y.getRowCount();
			if (describe)
			{
				cursorDescriptors_ = y2.getDescribe();
			}
			// Example: a cursor result with rowCount 10 stores 10; any other result kind stores
			// -1.
			rowsAffected_ = ((resultKind == SspResultKind.kSSP_RESULT_CURSOR) ? rowCount : (-1));
		}

		/// <summary>
		/// A consolidated count of -2 makes the method add up the per-row counts instead. Example:
		/// counts {3, -1, 2} give 5; counts that are all negative leave -1. The per-row array is
		/// returned unchanged.
		/// </summary>
		internal int[] ExecuteBatch(int count, OpenAccessParameter[] parameters, ErrorsHandler errors)
		{
			ExecuteArrayCall y = base.Ssp().CreateExecuteArrayCall(this, count, parameters);
			base.Chain().AddCodec(y);
			base.Chain().send(conCtxt_.GetNetSession(), errors);
			int num = -1;
			int num2 = y.GetConsolidatedUpdateCount();
			int[] array = y.GetUpdateCounts();
			if (num2 != -2)
			{
				num = num2;
			}
			else
			{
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

		internal void ExecuteQuery(string sql, bool describe, OpenAccessParameter[] parameters, out int rowCount, out SspResultKind resultKind, ErrorsHandler errors)
		{
			cursorDescriptors_ = null;
			paramDescriptors_ = null;
			ExecuteDirectCall y = base.Ssp().CreateExecuteDirectCall(sql, "", this, parameters);
			base.Chain().AddCodec(y);
			DescribeCall y2 = null;
			if (describe)
			{
				y2 = base.Ssp().CreateGetDescribeCall(sesCtxt_.GetCursorDescriptors(), this);
				base.Chain().AddCodec(y2);
			}
			base.Chain().send(conCtxt_.GetNetSession(), errors);
			resultKind = y.getResultAvailable();
			rowCount = y.getRowCount();
			if (describe)
			{
				cursorDescriptors_ = y2.getDescribe();
			}
			rowsAffected_ = ((resultKind == SspResultKind.kSSP_RESULT_CURSOR) ? rowCount : (-1));
		}

		/// <summary>
		/// Only queues the call; nothing is sent, so the outputs are fixed as a cursor with row
		/// count -1, which also sets rowsAffected_ to -1.
		/// </summary>
		internal void OpenCursor(MetadataReason reason, OpenAccessParameter[] parameters, out int rowCount, out SspResultKind resultKind, ErrorsHandler errors)
		{
			cursorDescriptors_ = null;
			paramDescriptors_ = null;
			ExecuteRsnCall y = base.Ssp().CreateExecuteRsnCall(this, reason, parameters);
			base.Chain().AddCodec(y);
			rowCount = -1;
			resultKind = SspResultKind.kSSP_RESULT_CURSOR;
			rowsAffected_ = ((resultKind == SspResultKind.kSSP_RESULT_CURSOR) ? rowCount : (-1));
		}

		/// <summary>
		/// Queued without sending; a null argument leaves its flag as it was rather than clearing
		/// it.
		/// </summary>
		internal void BindParameters(OpenAccessParameter[] parameters, ColumnCollection columns, ErrorsHandler errors)
		{
			MessageBase y = base.Ssp().CreateExtendedDefineCall(parameters, columns, this);
			base.Chain().AddCodec(y);
			if (parameters != null)
			{
				parametersAreBound_ = true;
			}
			if (columns != null)
			{
				columnsAreBound_ = true;
			}
		}

		/// <summary>
		/// Returns true only when the server marks more rows to come; the row count of this fetch
		/// comes back through fetched.
		/// </summary>
		internal bool FetchRows(int rows, ColumnCollection columns, OpenAccessParameter[] parameters, out int fetched, ErrorsHandler errors)
		{
			FetchCall y = base.Ssp().CreateFetchCall(rows, columns, parameters, this);
			lock (conCtxt_.GetNetSession())
			{
				base.Chain().AddCodec(y);
				base.Chain().send(conCtxt_.GetNetSession(), errors);
				fetched = y.getRowCount();
				columnsAreBound_ = true;
			}
			return y.getFetchFlag() == FetchStatus.kSSPP_FETCH_MORETOCOME;
		}

		/// <summary>
		/// Only queues the free call. Freeing all variables clears both flags; otherwise only bound
		/// columns are freed and the parameter flag is left set.
		/// </summary>
		internal void HandleResultEnd(SspBindKind kind, ErrorsHandler errors)
		{
			if (parametersAreBound_ && kind == SspBindKind.kSSP_KIND_ALL)
			{
				MessageBase y = base.Ssp().CreateFreeVariablesCall(kind, this);
				base.Chain().AddCodec(y);
				columnsAreBound_ = false;
				parametersAreBound_ = false;
			}
			else if (columnsAreBound_)
			{
				MessageBase y = base.Ssp().CreateFreeVariablesCall(kind, this);
				base.Chain().AddCodec(y);
				columnsAreBound_ = false;
			}
		}

		/// <summary>
		/// Fetches cursor metadata from the server once and reuses the cached array until an
		/// execute path clears it.
		/// </summary>
		internal ColumnDescriptorCollection[] DescribeCursor(ErrorsHandler errors)
		{
			if (cursorDescriptors_ == null)
			{
				DescribeCall y = base.Ssp().CreateGetDescribeCall(sesCtxt_.GetCursorDescriptors(), this);
				base.Chain().AddCodec(y);
				base.Chain().send(conCtxt_.GetNetSession(), errors);
				cursorDescriptors_ = y.getDescribe();
			}
			return cursorDescriptors_;
		}

		/// <summary>
		/// Returns null when the connection does not support describing parameters.
		/// </summary>
		internal ColumnDescriptorCollection[] DescribeParameters(ErrorsHandler errors)
		{
			if (paramDescriptors_ == null && useDescribeParam_)
			{
				DescribeCall y = base.Ssp().CreateGetDescribeParamCall(sesCtxt_.GetParamDescriptors(), this);
				base.Chain().AddCodec(y);
				base.Chain().send(conCtxt_.GetNetSession(), errors);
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

		internal bool TryExecuteNext(OpenAccessParameter[] parameters, out int rowCount, out SspResultKind resultKind, ErrorsHandler errors)
		{
			// Only the cursor descriptors are reset; parameter descriptors carry over to the next
			// result.
			cursorDescriptors_ = null;
			NextResultCall y = base.Ssp().CreateNextResultCall(this, parameters);
			base.Chain().AddCodec(y);
			lock (GetDataSourceSession().GetNetSession())
			{
				base.Chain().send(conCtxt_.GetNetSession(), errors);
			}
			SspResultStatus resultAvailable = y.getResultAvailable();
			if (resultAvailable != SspResultStatus.kSSP_RESULT_END)
			{
				rowCount = y.getRowCount();
				// Any status other than end is cast directly to the result kind; at end the kind
				// is Unknown, rowsAffected_ is -1 and false is returned.
				resultKind = (SspResultKind)resultAvailable;
				rowsAffected_ = ((resultKind == SspResultKind.kSSP_RESULT_CURSOR) ? rowCount : (-1));
				return true;
			}
			rowCount = y.getRowCount();
			resultKind = SspResultKind.kSSP_RESULT_UNKNOWN;
			rowsAffected_ = -1;
			return false;
		}

		/// <summary>
		/// Sent immediately, so anything already queued on the chain goes out in the same send.
		/// </summary>
		internal void SetQueryTimeout(int timeout, ErrorsHandler errors)
		{
			ProtocolParameter y = new ProtocolParameter(ConnectionPropertyId.kRSRVC_PID_QUERYTIMEOUT, timeout);
			ProtocolParameter[] collection = new ProtocolParameter[1] { y };
			MessageBase request = base.Ssp().CreateProvideSetCall(collection, this);
			EnqueueRequest(request);
			SendRequest(errors);
		}

		internal void SetMaxRows(int maxRows, ErrorsHandler errors)
		{
			// Skipped when the server version is below the threshold or the value equals the one
			// last sent; curr_MaxRows changes only after a send.
			if (base.Ssp().GetServerVersion() >= 100663299 && maxRows != curr_MaxRows)
			{
				ProtocolParameter y = new ProtocolParameter(ConnectionPropertyId.kRSRVC_PID_MAX_ROWS, maxRows);
				ProtocolParameter[] collection = new ProtocolParameter[1] { y };
				MessageBase request = base.Ssp().CreateProvideSetCall(collection, this);
				EnqueueRequest(request);
				SendRequest(errors);
				curr_MaxRows = maxRows;
			}
		}

		/// <summary>
		/// Handler target for the open-session call queued in the constructor.
		/// </summary>
		internal void SetActive(bool active)
		{
			base.SetActive(active);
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

		internal void EnqueueRequest(MessageBase request)
		{
			base.Chain().AddCodec(request);
		}

		internal void SendRequest(ErrorsHandler errors)
		{
			base.Chain().send(conCtxt_.GetNetSession(), errors);
		}

		/// <summary>
		/// The cancel lock is held across the send, and EndOperation runs even when the send
		/// throws.
		/// </summary>
		internal void ExecuteLocked(ErrorsHandler errors)
		{
			lock (conCtxt_.GetCancelLock())
			{
				try
				{
					RequestType();
					SendRequest(errors);
				}
				finally
				{
					EndOperation();
				}
			}
		}
	}
}
