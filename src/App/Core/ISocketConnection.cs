/*
 * Contract for a disposable socket-like connection that exposes its data stream, local and remote
 * endpoints, pending byte count and a receive timeout.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;

namespace App.Core
{
	internal interface ISocketConnection : IDisposable
	{
		int available();

		IPAddress getLocalAddress();

		int getLocalPort();

		Stream getStream();

		IPAddress getInetAddress();

		int getPort();

		bool isValid();

		[SpecialName]
		int GetReceiveTimeout();

		[SpecialName]
		void SetReceiveTimeout(int value);

		/// <summary>
		/// Lets callers tell a timeout apart from other failures without knowing the
		/// implementation's exception types.
		/// </summary>
		bool isTimeoutException(Exception ex);

        void ResetSocketBlocking();
	}
}
