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

    abstract internal PooledMemoryStream CreateResult( OpenAccessSession session );

    abstract internal bool IsConnected();

    abstract internal void SetConnecting( bool connecting );

    abstract internal void Enqueue( RequestStream request );

    abstract internal Stream GetStream();

    abstract internal void SendMessage( ByteTransform message );

    abstract internal bool IsReady();

    abstract internal ConnectionStringBuilderBase Settings();

    abstract internal void ConnectionTimeout(int timeout);

    abstract internal void SocketTimeout(int timeout);

    abstract internal RequestStream CurrentRequest();

    abstract internal bool IsOpen();

    abstract internal bool IsClosed();

    abstract internal bool IsAuthenticated();

    abstract internal Connection.ConnectionState2 GetCredentials();
  }
}
