namespace App.Resources
{
	using App.Core;
	using App.Security;

	using OpenAccessErrorCollection = BriveNia.SuiteAnalyticsConnect.OpenAccessErrorCollection;

	/// <summary>
	/// This class collects the codecs of one SSP message exchange, sends them
	/// to the server and decodes the replies, including diagnostics.
	/// </summary>
	internal class SspSession
	{
		private int version_;
		private SspReturnCode sspError;
		private WireWriter sspWriter_;
		private WireReader sspReader_;
		private System.Collections.ArrayList codecs = new System.Collections.ArrayList();
		/// <summary>
		/// The reader and writer come from the provider. A new stream is attached to each of them
		/// on every send.
		/// </summary>
		internal SspSession(ProviderBase provider, int version)
		{
			sspReader_ = provider.CreateWireReader();
			sspWriter_ = provider.CreateWireWriter();
			version_ = version;
		}

		/// <summary>
		/// Add codec to buffer.
		/// </summary>
		public void AddCodec(MessageBase codec)
		{
			codecs.Add(codec);
		}

		/// <summary>
		/// Remove all codecs in buffer.
		/// </summary>
		public void removeAllCodecs()
		{
			codecs.Clear();
		}

		/// <summary>
		/// Flushes the whole buffer.
		/// </summary>
		/// <param name="netSession"> the communication socket. </param>
		/// <exception cref="BriveNia.SuiteAnalyticsConnect.OpenAccessException"> if an error occurs during the operation. </exception>
		public void flush(global::Connections.ConnectionBase netSession, ErrorsHandler infoHandler)
		{
			// An empty buffer is skipped here because EncodeCodecs throws IOException when there
			// are no codecs.
			if (codecs.Count > 0)
			{
				send(netSession, infoHandler);
			}
		}

		/// <summary>
		/// This method builds the SSP request and sends the entire buffer of codecs.
		/// </summary>
		/// <param name="netSession"> the communication socket. </param>
		/// <exception cref="System.IO.IOException"> if an error occurs during the operation.
		/// </exception>
		/// <exception cref="BriveNia.SuiteAnalyticsConnect.OpenAccessException"> if the server set an error. </exception>
		public virtual void send(global::Connections.ConnectionBase netSession, ErrorsHandler infoHandler)
		{
			System.IO.Stream inBuffer = null;
			try
			{
				// create the main body of the transmitted data
				//
				global::Connections.RequestStream dataBuffer = netSession.CreateRequest();
				// Encoding fills the request buffer outside the lock. Only the exchange with the
				// server is serialized.
				sspWriter_.SetStream(dataBuffer);
				EncodeCodecs();

				// The enqueue and the read of the reply happen under one lock, so a reply always
				// pairs with its own request on a shared connection.
				lock (netSession)
				{
					netSession.Send(dataBuffer);
					inBuffer = netSession.Receive();
					sspReader_.SetStream(inBuffer);
					ReadResponse(infoHandler);
				}
			}
			finally
			{
				// The buffer is dropped even on failure, so a failed send loses every queued
				// codec.
				codecs = new System.Collections.ArrayList();
				if (inBuffer != null)
				{
					inBuffer.Close();
				}
			}

		}

		/// <summary>
		/// This returns false on an empty buffer, and true only when the last queued codec is a
		/// RowContext of that kind.
		/// </summary>
		public virtual bool isLastCodecFreeVariables(SspBindKind kind)
		{
			if (codecs.Count == 0)
			{
				return false;
			}
			MessageBase codec = (MessageBase) codecs[codecs.Count - 1];
			if (codec is RowContext && ((RowContext) codec).GetKind() == kind)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The request header is version, a compression value of 2, then the codec count. Each
		/// codec is followed by a 0xCC marker.
		/// </summary>
		private void EncodeCodecs()
		{
			// protocol version
			sspWriter_.WriteInt(version_);
			// compression level
			sspWriter_.WriteInt(2);
			// number of sessions
			if (codecs == null || codecs.Count == 0)
			{
				throw new System.IO.IOException();
			}
			int numberSessions = codecs.Count;
			// The count written here must match the number of codecs written below, because the
			// server uses it to frame the sessions.
			sspWriter_.WriteInt(numberSessions);
			for (int i = 0; i < numberSessions; i++)
			{
				MessageBase codec = (MessageBase) codecs[i];
				codec.sos = sspWriter_;
				codec.encode();

				// cookie before next request
				sspWriter_.WriteCompact(-52); // 0xCC
			}
		}

		/// <summary>
		/// The version is replaced by the server's value, which later requests of this session then
		/// send.
		/// </summary>
		private void ReadResponse(ErrorsHandler infoHandler)
		{
			// Version
			version_ = sspReader_.ReadInt();

			// versions below 6 are not supported
			if (version_ < 6)
			{
				throw BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromCode(ErrorCode.SSP_CONNECT_INCOMPATIBLE);
			}

			// ReturnCode
			//

			sspError = (SspReturnCode) sspReader_.ReadInt();

			switch (sspError)
			{
				// Warnings and errors still carry session replies. Errors are raised from the
				// diagnostics read in ReadSessions.
				case SspReturnCode.kSSP_RC_SUCCESS:
				case SspReturnCode.kSSP_RC_WARNING:
				case SspReturnCode.kSSP_RC_ERROR:
				{
					// Sequences
					//
					ReadSessions(infoHandler);
					break;
				}
				case SspReturnCode.kSSP_RC_EXIT:
				{
					string errorMessage = sspReader_.ReadString();
					throw BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromCodeWithArgs(ErrorCode.SSP_SERVER_EXIT, new string[]{errorMessage});
				}
				case SspReturnCode.kSSP_RC_INVALID_CONTEXT:
				{
					throw BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromCode(ErrorCode.SSP_SERVER_INVALID_CONTEXT);
				}
				default:
				{
					throw BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromCode(ErrorCode.SSP_UNEXPECTED_VALUE);
				}
			}

		}

		private void ReadSessions(ErrorsHandler infoHandler)
		{
			//
			// get and check all sessions
			int errorAt, numberSessions;
			try
			{
				// An IOException while reading the count ends the read quietly, and the queued
				// codecs stay undecoded.
				numberSessions = sspReader_.ReadInt();
			}
			catch (System.IO.IOException)
			{
				// socket closed after SSP_CLOSE
				return;
			}

			if (numberSessions < 1)
			{
				throw BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromCode(ErrorCode.SSP_UNEXPECTED_VALUE);
			}

			errorAt = sspReader_.ReadInt();
			if (sspError == SspReturnCode.kSSP_RC_ERROR)
			{
				// Sessions are numbered from 1. A value of 0 passes this check and marks no
				// session as failed.
				if (errorAt < 0 || errorAt > numberSessions)
				{
					throw BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromCode(ErrorCode.SSP_UNEXPECTED_VALUE);
				}
			}
			// check all sessions
			//

			for (int session = 1;session <= numberSessions;session++)
			{
				SspFunction func;

				SspReturnCode resultCode;
				if (sspError == SspReturnCode.kSSP_RC_ERROR && session == errorAt)
				{
					resultCode = sspError;
				}
				else
				{
					resultCode = SspReturnCode.kSSP_RC_SUCCESS;
				}
				// Replies must arrive in queue order. The head codec must match this function, or
				// the reply is rejected.
				func =(SspFunction)((int)sspReader_.ReadUInt32());
				if (func != SspFunction.kSSP_FUNC_GETDIAGNOSTIC)
				{

					//retrieve the codec at head of list
					MessageBase codec = (MessageBase) codecs[0];
					if ((!codec.sspCall.Equals(func)))
					{
						throw BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromCode(ErrorCode.SSP_UNEXPECTED_VALUE);
					}
					codec.sspError = resultCode;
					codec.sis = sspReader_;
					codec.decode();
					// A decoded codec is removed, so the next reply is matched against the next
					// queued codec.
					codecs.RemoveAt(0);

					if (resultCode == SspReturnCode.kSSP_RC_ERROR)
					{
						// A failed session must be followed immediately by a diagnostics reply,
						// and reading it throws.
						func =(SspFunction)((int)sspReader_.ReadUInt32());
						if (func != SspFunction.kSSP_FUNC_GETDIAGNOSTIC)
						{
							throw BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromCode(ErrorCode.SSP_UNEXPECTED_VALUE);
						}
						ReadDiagnostics(infoHandler, true);
					}
				}
				else
				{
					// Stand-alone diagnostics are read with isError false, so every record becomes
					// a warning, whatever its severity.
					ReadDiagnostics(infoHandler, false);
				}
			}
		}

		private void ReadDiagnostics(ErrorsHandler infoHandler, bool isError)
		{
			// diagnostics
			System.Collections.ArrayList diagnostics = new System.Collections.ArrayList();
			(new GetDiagnosticsCall(diagnostics)
			{
				sspError = SspReturnCode.kSSP_RC_SUCCESS,
				sis = this.sspReader_
			}).decode();
			// Once an error is collected, later non-error records are no longer reported as
			// warnings.
			BriveNia.SuiteAnalyticsConnect.OpenAccessErrorCollection infos = null, errors = null;
			foreach (DiagnosticRecord diag in diagnostics)
			{
				if (diag.type == DiagnosticSeverityLevel.kSSP_DIAG_ERROR & isError)
				{
					BriveNia.SuiteAnalyticsConnect.OpenAccessError error = diag.toOpenAccessError();
					if (errors == null)
					{
						errors = new BriveNia.SuiteAnalyticsConnect.OpenAccessErrorCollection();
					}
					errors.AddError(error);
				}
				else if (errors == null)
				{
					if (infos == null)
					{
						infos = new BriveNia.SuiteAnalyticsConnect.OpenAccessErrorCollection();
					}
					infos.AddError(diag.toOpenAccessWarning());
				}
			}
			// Warnings are passed on before the exception. With warning, error, warning, the
			// handler sees only the first warning.
			if (infos != null && infoHandler != null)
			{
				infoHandler(infos);
			}
			if (isError && errors != null)
			{
				throw BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromErrors(errors);
			}
		}
	}
}
