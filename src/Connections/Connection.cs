/*
 * Manages one client socket connection as a small state machine. Open moves from INACTIVE to XFER
 * after creating a plain or SSL endpoint and wrapping its stream in a binary reader and writer.
 * Close disposes the endpoint and moves to ENDED, while a failed send or a failed non-timeout
 * receive moves to ABORTED. Send, Receive and the address getters work only in XFER, and each real
 * state change is reported to handlers added through AddStateChanged.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using BriveNia.SuiteAnalyticsConnect;
using App.Core;
using App.Resources;
using ConnectionPooling;

namespace Connections
{
	internal class Connection
	{
		internal delegate void StateChangedHandler(Connection sender);
		internal enum ConnectionState2
		{
			kSTA_INACTIVE,
			kSTA_XFER,
			kSTA_INREL,
			kSTA_ENDED,
			kSTA_ABORTED
		}

		private StateChangedHandler StateChange;

		private ISocketConnection endPoint_;

		private Stream stream_;

		private BinaryReader reader_;

		private BinaryWriter writer_;

		private ConnectionState2 state_;

		/// <summary>
		/// Lock-free add: if another thread swaps the delegate between the read and
		/// CompareExchange, the loop retries with the newer value, so neither handler is lost.
		/// </summary>
		internal void AddStateChanged(StateChangedHandler handler)
		{
			StateChangedHandler current = StateChange;
			StateChangedHandler previous;
			do
			{
				previous = current;
				StateChangedHandler combined = (StateChangedHandler)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref StateChange, combined, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Uses the same retry loop as AddStateChanged, removing the handler instead of combining
		/// it.
		/// </summary>
		internal void RemoveStateChanged(StateChangedHandler handler)
		{
			StateChangedHandler current = StateChange;
			StateChangedHandler previous;
			do
			{
				previous = current;
				StateChangedHandler remaining = (StateChangedHandler)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref StateChange, remaining, previous);
			}
			while (current != previous);
		}

		internal Connection()
		{
			state_ = ConnectionState2.kSTA_INACTIVE;
		}

		internal ConnectionState2 GetState()
		{
			return state_;
		}

		/// <summary>
		/// Acts only when the endpoint's stream is SSL: it closes that stream, clears the
		/// endpoint's stored stream, asks the endpoint again and rebuilds the reader and writer
		/// over the stream it returns.
		/// </summary>
		internal void RevertToPlainStream()
		{
			Stream stream = endPoint_.getStream();
			if (stream is SslStream)
			{
				((SslStream)stream).Close();
				((App.Connections.SocketConnection)endPoint_).stream = null;
				stream = endPoint_.getStream();
				reader_ = new BinaryReader(stream);
				writer_ = new BinaryWriter(stream);
			}
		}

		internal void Open(ConnectionSettings settings)
		{
			// A Connection opens only once; after Close the state is ENDED and Open fails with
			// TREP_STATE.
			if (state_ != ConnectionState2.kSTA_INACTIVE)
			{
				throw OpenAccessException.FromCode(ErrorCode.TREP_STATE);
			}
			int port;
			try
			{
				// Any port that does not parse as an int is reported as TREP_PORT, with the parse
				// error as the inner exception.
				port = int.Parse(settings.Port.ToString());
			}
			catch (Exception inner)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.TREP_PORT, inner);
			}
			System.Collections.Hashtable properties = new System.Collections.Hashtable();
			// NoEncryption selects a plain socket endpoint and every other mode an SSL one; the
			// same choice names the endpoint type below.
			string text = ((settings.EncryptionMethod == EncryptionMode.NoEncryption) ? "socket" : "ssl");
			if (text != null)
			{
				properties["encrypted"] = text;
			}
			text = settings.GetConnectionTimeout().ToString();
			if (text != null)
			{
				properties["connecttimeout"] = text;
			}
			string socketType = ((settings.EncryptionMethod == EncryptionMode.NoEncryption) ? "socket" : "ssl");
			endPoint_ = ConnectionFactory.MakeEndPoint(socketType, settings.Host, port, properties, settings);
			try
			{
				stream_ = endPoint_.getStream();
			}
			catch
			{
				// Close disposes the endpoint and marks the connection ENDED before the original
				// error propagates.
				Close();
				throw;
			}
			writer_ = new BinaryWriter(stream_);
			reader_ = new BinaryReader(stream_);
			SetState(ConnectionState2.kSTA_XFER);
		}

		/// <summary>
		/// Errors from disposal are swallowed, and in that case the state is left unchanged; with
		/// no endpoint the state still moves to ENDED.
		/// </summary>
		internal void Close()
		{
			try
			{
				if (endPoint_ != null)
				{
					endPoint_.Dispose();
				}
				SetState(ConnectionState2.kSTA_ENDED);
			}
			catch (Exception)
			{
			}
		}

		internal bool IsConnected()
		{
			if (endPoint_ != null)
			{
				return endPoint_.isValid();
			}
			return false;
		}

		private void MarkAborted()
		{
			SetState(ConnectionState2.kSTA_ABORTED);
		}

		/// <summary>
		/// Blocks until exactly length bytes have filled buffer from offset, over as many reads as
		/// needed; for length 10, a read of 4 followed by one of 6 completes the call. The argument
		/// checks run before the try, so they leave the state unchanged.
		/// </summary>
		internal void Receive(byte[] buffer, int offset, int length)
		{
			if (state_ != ConnectionState2.kSTA_XFER)
			{
				throw OpenAccessException.FromCode(ErrorCode.TREP_STATE);
			}
			if (offset < 0)
			{
				throw OpenAccessException.FromCode(ErrorCode.TREP_OFFSET);
			}
			if (length <= 0)
			{
				throw OpenAccessException.FromCode(ErrorCode.TREP_LENGTH);
			}
			if (offset + length > buffer.Length)
			{
				throw OpenAccessException.FromCode(ErrorCode.TREP_BUFFER);
			}
			try
			{
				int total = 0;
				while (total < length)
				{
					int read = reader_.Read(buffer, offset + total, length - total);
					// A zero-byte read means the stream ended before length bytes arrived.
					if (read == 0)
					{
						throw App.Security.ExceptionFactory.CreateCommunicationLinkFailure();
					}
					total += read;
				}
				if (total != length)
				{
					throw OpenAccessException.FromCode(ErrorCode.TREP_RECV);
				}
			}
			catch (Exception ex)
			{
				// A timeout resets socket blocking and keeps the state at XFER, so the caller may
				// retry; any other failure aborts the connection. Both cases rethrow.
				if (endPoint_.isTimeoutException(ex))
				{
					endPoint_.ResetSocketBlocking();
				}
				else
				{
					MarkAborted();
				}
				throw;
			}
		}

		internal void Send(byte[] buffer, int offset, int length)
		{
			if (state_ != ConnectionState2.kSTA_XFER)
			{
				throw OpenAccessException.FromCode(ErrorCode.TREP_STATE);
			}
			try
			{
				writer_.Write(buffer, offset, length);
				// Flush pushes the bytes out now instead of leaving them buffered in the writer.
				writer_.Flush();
			}
			catch
			{
				MarkAborted();
				throw;
			}
		}

		internal IPAddress GetLocalAddress()
		{
			if (state_ != ConnectionState2.kSTA_XFER)
			{
				throw OpenAccessException.FromCode(ErrorCode.TREP_STATE);
			}
			return endPoint_.getLocalAddress();
		}

		internal int GetLocalPort()
		{
			if (state_ != ConnectionState2.kSTA_XFER)
			{
				throw OpenAccessException.FromCode(ErrorCode.TREP_STATE);
			}
			return endPoint_.getLocalPort();
		}

		internal IPAddress GetRemoteAddress()
		{
			if (state_ != ConnectionState2.kSTA_XFER)
			{
				throw OpenAccessException.FromCode(ErrorCode.TREP_STATE);
			}
			return endPoint_.getInetAddress();
		}

		internal int GetRemotePort()
		{
			if (state_ != ConnectionState2.kSTA_XFER)
			{
				throw OpenAccessException.FromCode(ErrorCode.TREP_STATE);
			}
			return endPoint_.getPort();
		}

		/// <summary>
		/// Available, SetReadTimeout and IsTimeoutException do not check the state and need an
		/// endpoint, so they work only after Open has created one.
		/// </summary>
		internal int Available()
		{
			return endPoint_.available();
		}

		internal void SetReadTimeout(int timeout)
		{
			endPoint_.SetReceiveTimeout(timeout);
		}

		internal bool IsTimeoutException(Exception exception)
		{
			return endPoint_.isTimeoutException(exception);
		}

		private void SetState(ConnectionState2 newState)
		{
			// Handlers are called only on a real change, so setting the current state again raises
			// nothing.
			if (newState != state_)
			{
				state_ = newState;
				if (StateChange != null)
				{
					StateChange(this);
				}
			}
		}
	}
}
