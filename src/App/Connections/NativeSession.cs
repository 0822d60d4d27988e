/*
 * Carries the driver's messages over a session from a native library reached through P/Invoke.
 * Open serializes the client attributes into a request, creates a native session, connects it to
 * Host:Port while sending those bytes, and returns the server's first reply as a stream. Send and
 * Receive then move whole messages over the same handle, passing them through the ByteTransform
 * set by SetTransform when there is one. The handle_ field is the shared state: Open needs it to
 * be zero, while Disconnect, Send, Receive and Cancel throw SESMGR_SESSION_INTERNAL when it is
 * zero.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using BriveNia.SuiteAnalyticsConnect;
using App.Core;
using App.Resources;
using App.Security;
using Connections;
using ConnectionPooling;

namespace App.Connections {
    internal class NativeSession : ConnectionBase {
    
        private ConnectionSettings attributes_;
    
        private int connectTimeout_;
    
        private int receiveTimeout_;
    
        /// <summary>
        /// Native session handle; IntPtr.Zero means no session exists, and Open sets it back to
        /// zero when connecting fails.
        /// </summary>
        private System.IntPtr handle_;
    
        /// <summary>
        /// Set only when the connect step returns a reply, and cleared by Disconnect(true);
        /// IsConnected and GetTransportState report it.
        /// </summary>
        private bool connected_;
    
        /// <summary>
        /// Optional transform applied to outgoing requests in Send and to incoming replies in
        /// Receive; when it is null the bytes pass through unchanged.
        /// </summary>
        private ByteTransform enc_;

        [DllImport("gsesmgr.dll", EntryPoint = "GSESMGR_Session_Create")]
        private static extern IntPtr GSESMGR_Session_Create();

        [DllImport("gsesmgr.dll", EntryPoint = "GSESMGR_Session_Connect")]
        private static extern IntPtr GSESMGR_Session_Connect(IntPtr session, [MarshalAs(UnmanagedType.LPStr)] string address, byte[] data, int length);

        [DllImport("gsesmgr.dll", EntryPoint = "GSESMGR_Session_Send")]
        private static extern bool GSESMGR_Session_Send(IntPtr session, byte[] data, int length);

        /// <summary>
        /// Returns a native buffer handle, or zero when nothing came back; its length and data
        /// pointer are read through the two Get_Buffer functions, and the buffer is handed back
        /// with GSESMGR_Release_Buffer.
        /// </summary>
        [DllImport("gsesmgr.dll", EntryPoint = "GSESMGR_Session_Recv")]
        private static extern IntPtr GSESMGR_Session_Recv(IntPtr session);

        [DllImport("gsesmgr.dll", EntryPoint = "GSESMGR_Session_Cancel")]
        private static extern bool GSESMGR_Session_Cancel(IntPtr session);

        [DllImport("gsesmgr.dll", EntryPoint = "GSESMGR_Session_Disconnect")]
        private static extern bool GSESMGR_Session_Disconnect(IntPtr session);

        [DllImport("gsesmgr.dll", EntryPoint = "GSESMGR_Session_Destroy")]
        private static extern bool GSESMGR_Session_Destroy(IntPtr session);

        [DllImport("gsesmgr.dll", EntryPoint = "GSESMGR_Release_Buffer")]
        private static extern bool GSESMGR_Release_Buffer(IntPtr session, IntPtr buffer);

        [DllImport("gsesmgr.dll", EntryPoint = "GSESMGR_Get_Buffer_Data_Length")]
        private static extern int GSESMGR_Get_Buffer_Data_Length(IntPtr buffer);

        [DllImport("gsesmgr.dll", EntryPoint = "GSESMGR_Get_Buffer_Data_Pointer")]
        private static extern IntPtr GSESMGR_Get_Buffer_Data_Pointer(IntPtr buffer);

        private IntPtr CreateSession() {
            return GSESMGR_Session_Create();
        }

        /// <summary>
        /// Sends the initial request while connecting and turns the native reply into a managed
        /// array. The buffer's length sizes the array, Marshal.Copy fills it, and only after that
        /// is the native buffer released, so the caller never holds native memory. A 12-byte reply
        /// gives a 12-element array, and a zero reply handle yields null, which Open treats as a
        /// network failure.
        /// </summary>
        private byte[] ConnectSession(IntPtr session, String address, byte[] data, int length) {
            IntPtr retPtr = GSESMGR_Session_Connect(session, address, data, length);
            byte[] response = null;
            if (!System.IntPtr.Zero.Equals(retPtr)) {
                int retLen = GSESMGR_Get_Buffer_Data_Length(retPtr);
                IntPtr buffer = GSESMGR_Get_Buffer_Data_Pointer(retPtr);
                response = new byte[retLen];
                Marshal.Copy(buffer, response, 0, retLen);
                GSESMGR_Release_Buffer(session, retPtr);
            }
            return response;
        }

        private bool DestroySession(IntPtr session) {
            return GSESMGR_Session_Destroy(session);
        }

        private bool SendData(IntPtr session, byte[] data, int length) {
            return GSESMGR_Session_Send(session, data, length);
        }

        /// <summary>
        /// Follows the same copy-then-release sequence as ConnectSession for each reply on an open
        /// session, and returns null when the library hands back no buffer.
        /// </summary>
        private byte[] ReceiveData(IntPtr session) {
            IntPtr retPtr = GSESMGR_Session_Recv(session);
            byte[] response = null;
            if (!System.IntPtr.Zero.Equals(retPtr)) {
                int retLen = GSESMGR_Get_Buffer_Data_Length(retPtr);
                IntPtr buffer = GSESMGR_Get_Buffer_Data_Pointer(retPtr);
                response = new byte[retLen];
                Marshal.Copy(buffer, response, 0, retLen);
                GSESMGR_Release_Buffer(session, retPtr);
            }
            return response;
        }

        private bool CancelSession(IntPtr session) {
            return GSESMGR_Session_Cancel(session);
        }

        internal NativeSession(ConnectionStringBuilderBase settings) {
            // The cast throws InvalidCastException unless the builder is a ConnectionSettings;
            // Open reads Host and Port from it, and Settings returns it.
            this.attributes_ = ((ConnectionSettings)(settings));
        }

        internal override PooledMemoryStream Open(OpenAccessSession session) {
            RequestStream os = null;
            // Write out the message to send.
            try {
                WireWriter hpos = new WireWriter(SspConnector.asciiEncoding);
                os = CreateRequest();
                hpos.SetStream(os);
                SspConnector.WriteClientAttributes(hpos);
            } catch {
                // The finally that closes the stream later is not yet in effect here, so a failure
                // while building the request closes the stream at this point and rethrows the
                // exception unchanged.
                if (os != null) {
                    os.Close();
                }

                throw;
            }
            // A second Open on a session that already has a handle is refused, so the existing
            // native session is not replaced and lost.
            if (!System.IntPtr.Zero.Equals(this.handle_)) {
                throw OpenAccessException.FromCode(ErrorCode.SESMGR_SESSION_INTERNAL);
            }
            try {
                // connecting_ covers the whole connect attempt and is cleared in the finally,
                // whether the attempt returns or throws.
                this.connecting_ = true;
                this.handle_ = CreateSession();
                if (System.IntPtr.Zero.Equals(this.handle_)) {
                    throw OpenAccessException.FromCode(ErrorCode.SESMGR_SESSION_INTERNAL);
                }
                // Host and Port are joined with a colon, so a Port of 1708 ends the address with
                // ":1708".
                String addr = this.attributes_.Host+":"+this.attributes_.Port;
                // GetBuffer can be larger than the data written, so os.Length is passed as the
                // count, which limits the send to the bytes actually written.
                byte[] data = ConnectSession(this.handle_, addr, os.GetBuffer(), ((int)(os.Length)));
                if (data != null) {
                    this.connected_ = true;
                    return new PooledMemoryStream(data, 0, data.Length, false);
                } else {
                    // A failed connect destroys the native session and resets the handle to zero,
                    // so the guard above lets a later Open start over.
                    DestroySession(this.handle_);
                    this.handle_ = System.IntPtr.Zero;
                    throw OpenAccessException.FromCode(ErrorCode.SESSION_NETWORK);
                }
            } finally {
                this.connecting_ = false;
                // The request stream is closed on every path once the connect attempt ends.
                os.Close();
            }
        }

        internal override bool IsConnected() {
            return this.connected_;
        }

        /// <summary>
        /// Throws when no native session exists. When the session is not connected, or when close
        /// is false, it returns without touching the session, so only Disconnect(true) on a
        /// connected session destroys it and clears connected_.
        /// </summary>
        internal override void Disconnect(bool close) {
            if (System.IntPtr.Zero.Equals(this.handle_)) {
                throw OpenAccessException.FromCode(ErrorCode.SESMGR_SESSION_INTERNAL);
            }
            if (!this.connected_) {
                return;
            }
            if (!close) {
                return;
            }
            DestroySession(this.handle_);
            this.connected_ = false;
        }

        /// <summary>
        /// The request is closed in the finally whether sending succeeds or throws, so callers must
        /// not reuse it after this call.
        /// </summary>
        internal override void Send(RequestStream request) {
            try {
                if (System.IntPtr.Zero.Equals(this.handle_)) {
                    throw OpenAccessException.FromCode(ErrorCode.SESMGR_SESSION_INTERNAL);
                }
                // Encrypt the buffer if an encryptor is set.
                if (this.enc_ != null) {
                    // The message runs from the begin offset to the current position; with a begin
                    // offset of 8 and a position of 40, 32 bytes are transformed.
                    int len = ((int)((request.Position-request.GetBeginOffset())));
                    // This first call passes a null buffer, and its result is used only as the
                    // size of the transformed message, which grows the stream before the second
                    // call writes into the buffer.
                    int encSize = enc_.Encrypt(null, request.GetBeginOffset(), len);
                    request.EnsureCapacity(request.GetBeginOffset()+encSize);
                    this.enc_.Encrypt(request.GetBuffer(), request.GetBeginOffset(), len);
                    // The position moves to the end of the transformed bytes; continuing the
                    // example, an encSize of 48 gives a capacity of at least 56 and leaves the
                    // position at 56.
                    request.Position = request.GetBeginOffset()+encSize;
                }
                if (SendData(handle_, request.GetBuffer(), ((int)(request.Length)))) {
                    throw OpenAccessException.FromCode(ErrorCode.SESSION_NETWORK);
                }
            } finally {
                request.Close();
            }
        }

        internal override Stream Receive() {
            if (System.IntPtr.Zero.Equals(this.handle_)) {
                throw OpenAccessException.FromCode(ErrorCode.SESMGR_SESSION_INTERNAL);
            }
            // A null array from ReceiveData means the library delivered no reply, which surfaces
            // as SESSION_NETWORK.
            byte[] bytes = ReceiveData(handle_);
            if (bytes == null) {
                throw OpenAccessException.FromCode(ErrorCode.SESSION_NETWORK);
            }
            int responseLen;
            if (enc_ != null) {
                responseLen = enc_.Decrypt(bytes, 0, bytes.Length);
                // Return data length.
                responseLen = (bytes.Length);
            }
            else
                responseLen = bytes.Length;
            // The returned stream wraps the received array itself.
            return new PooledMemoryStream(bytes, 0, responseLen, false);
        }

        /// <summary>
        /// Passing null turns the transform off; the setting applies to every later Send and
        /// Receive.
        /// </summary>
        internal override void SetTransform(ByteTransform transform) {
            enc_ = transform;
        }

        internal override bool Cancel() {
            if (System.IntPtr.Zero.Equals(this.handle_)) {
                throw OpenAccessException.FromCode(ErrorCode.SESMGR_SESSION_INTERNAL);
            }
            if (CancelSession(handle_)) {
                throw OpenAccessException.FromCode(ErrorCode.SESSION_NETWORK);
            }
            return true;
        }
        
        internal override ConnectionStringBuilderBase Settings() {
            return this.attributes_;
        }
        
        internal override void SetConnectionTimeout(int value) {
            this.connectTimeout_ = value;
        }
        
        internal override void SetReadTimeout(int value) {
            this.receiveTimeout_ = value;
        }
        
        internal override RequestStream CreateRequest() {
            return new RequestStream(0, false, null);
        }
        
        internal override bool IsCancelEnabled() {
            return true;
        }
        
        internal override bool IsDeadConnectionCheckEnabled() {
            return false;
        }
        
        internal override bool IsAuthenticated() {
            return false;
        }

        /// <summary>
        /// Reports kSTA_XFER while connected_ is set and kSTA_INACTIVE otherwise, which includes
        /// after a failed Open and after Disconnect(true).
        /// </summary>
        internal override Connection.ConnectionState2 GetTransportState() {
            if (this.connected_) {
                return Connection.ConnectionState2.kSTA_XFER;
            }
            return Connection.ConnectionState2.kSTA_INACTIVE;
        }
    }
}
