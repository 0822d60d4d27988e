namespace Connections
{
  using System;
  using System.IO;
  using App.Core;
  using App.Security;
  using ConnectionPooling;

  // This module defines the ConnectionBase class.

  /// <summary>
  /// This class represents managed connections.  It permits sending
  /// messages over the wire and querying the state of the connection.
  /// </summary>
  internal abstract class ConnectionBase
  {
    /// <summary>
    /// Held weakly so this connection does not keep its outer object alive.
    /// </summary>
    internal WeakReference outer_;
    internal bool connecting_;

    abstract internal PooledMemoryStream Open( OpenAccessSession session );

    abstract internal bool IsConnected();

    abstract internal void Disconnect( bool closeChannel );

    abstract internal void Send( RequestStream request );

    abstract internal Stream Receive();

    abstract internal void SetTransform( ByteTransform transform );

    abstract internal bool Cancel();

    abstract internal ConnectionStringBuilderBase Settings();

    abstract internal void SetConnectionTimeout(int timeout);

    abstract internal void SetReadTimeout(int timeout);

    abstract internal RequestStream CreateRequest();

    abstract internal bool IsCancelEnabled();

    abstract internal bool IsDeadConnectionCheckEnabled();

    abstract internal bool IsAuthenticated();

    abstract internal Connection.ConnectionState2 GetTransportState();
  }
}
