/*
 * Runs a client session protocol in which every outgoing unit is an IIOP request header, then a
 * session SPDU, then an optional body, and every reply is read back, decoded and dispatched by
 * message and SPDU type. Open drives the handshake: transport connect, a connect SPDU carrying
 * client attributes, then accept or refuse. After that, CreateRequest, Send and Receive alternate
 * while a data token passes back and forth. Every state change goes through Transition, which
 * looks up a rule in the static table and aborts with a protocol error when none matches. Cancel
 * runs on a short-lived second channel with its own buffer under stateLock_. Failures record an
 * abort source and reason, which GetDiagnosticCode maps to an error code.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using AbortSpdu;
using App.Core;
using App.Resources;
using App.Security;
using ConnectionPooling;
using Connections;
using ListCounting;
using BriveNia.SuiteAnalyticsConnect;

namespace App.Connections
{
    internal class IiopSession : ConnectionBase
    {
        /// <summary>
        /// Shared by every session and built once by the type initializer, so a duplicate rule key
        /// there makes Hashtable.Add throw and leaves the type unusable.
        /// </summary>
        private static TransitionTable protoTable = new TransitionTable();
        private OpenAccessSession session_;
        /// <summary>
        /// Fixed 1024-byte scratch array for reading headers and encoding bodyless SPDUs on
        /// firstChannel_. SendSpdu wraps it in a non-expandable MemoryStream, so an encoding longer
        /// than 1024 bytes throws there and becomes a local SpduError abort.
        /// </summary>
        private byte[] buffer_ = new byte[kINTERNAL_BUFSIZE];
        /// <summary>
        /// Set to true once a selector is built for a non-IPv4 address, and nothing here sets it
        /// back; CreateRequest uses it to size the selector it reserves room for.
        /// </summary>
        private bool isIPV6Enabled = false;
        private const int kINTERNAL_BUFSIZE = 0x400;
        /// <summary>
        /// First byte of a cancel payload. A request carries it, and a reply starting with it
        /// carries the cancelled request id.
        /// </summary>
        private const int kCANCEL_TAG = 1;
        /// <summary>
        /// Reply tag meaning the peer refused the cancel; the Int32 after it becomes abortReason_.
        /// </summary>
        private const int kCANCEL_ERR = 2;
        /// <summary>
        /// Functional-unit bits offered in the connect SPDU. Bit 4 is one of the two bits cancel
        /// needs, and NegotiateOptions narrows the whole value to what the peer also sets.
        /// </summary>
        private int fuReq_;
        /// <summary>
        /// Option bits offered alongside fuReq_: bit 2 pairs with fuReq_ bit 4 for cancel, and bit
        /// 8 turns on the dead-connection probe.
        /// </summary>
        private int protocolOptions_;
        /// <summary>
        /// Both TDU sizes start at int.MaxValue, so NegotiateOptions takes the peer's value
        /// whenever the peer sends a smaller one.
        /// </summary>
        private int maxSendTduSize_;
        private int maxRecvTduSize_;
        /// <summary>
        /// Request id counter. Each connect, data request, release and probe increments it before
        /// building its header, and ReadReply waits using it; Open resets it to 0, so the connect
        /// request is id 1.
        /// </summary>
        private int reqIdCnt_;
        private byte[] callingSelector_;
        private byte[] calledSelector_;
        /// <summary>
        /// Main channel carrying all requests and replies. This class sets it to null whenever it
        /// closes it, so null means no live transport.
        /// </summary>
        internal Connection firstChannel_;
        /// <summary>
        /// Opened afresh by each SendCancel and closed by ReceiveCancelReply once the reply is
        /// read.
        /// </summary>
        private Connection secondChannel_;
        private ConnectionSettings netAttributes_;
        /// <summary>
        /// Session key written into each SPDU; it is empty until HandleAccept copies it from the
        /// server's accept SPDU.
        /// </summary>
        private byte[] sessionKey_;
        /// <summary>
        /// Rows of {diagnostic code, AbortSource value, AbortReason value}; GetDiagnosticCode
        /// returns the first column of the first row whose other two columns match the recorded
        /// pair.
        /// </summary>
        private static readonly int[][] gDiagAbort = new int[][] { new int[] { 0x8cb, 4, 4 }, new int[] { 0x8cc, 4, 5 }, new int[] { 0x8cd, 4, 50 }, new int[] { 0x8ce, 4, 0x33 }, new int[] { 0x8cf, 4, 0x34 }, new int[] { 0x89b, 1, 3 }, new int[] { 0x89d, 1, 2 }, new int[] { 0x899, 1, 0x11 }, new int[] { 0x8a5, 1, 0x2c }, new int[] { 0x8a3, 1, 4 }, new int[] { 0x8a7, 1, 0x35 }, new int[] { 0x8a9, 1, 0x30 }, new int[] { 0x8ab, 1, 0x38 }, new int[] { 0x8ad, 1, 0x39 }, new int[] { 0x8af, 1, 0x3a }, new int[] { 0x960, 6, 0x28 }, 
            new int[] { 0x962, 6, 5 }, new int[] { 0x963, 6, 0x12 }, new int[] { 0x964, 6, 0x2a }, new int[] { 0x965, 6, 3 }, new int[] { 0x966, 6, 6 }
         };
        /// <summary>
        /// Together with abortSource_, records the cause of the last failure; it is set before each
        /// throw that reports GetDiagnosticCode.
        /// </summary>
        private AbortReason abortReason_;
        private AbortSource abortSource_;
        private bool deadEnabled_;
        /// <summary>
        /// Id of the last dead-connection probe. ReadReply discards a reply with this id unless it
        /// is waiting for exactly this id.
        /// </summary>
        private int deadReqId_;
        private bool cancelEnabled_;
        /// <summary>
        /// Changed only by ApplyTransition after construction; kSPABind forces it to kStaAborted
        /// and every other change comes from a table rule.
        /// </summary>
        private SessionState state_;
        /// <summary>
        /// True while this side holds the data token: sending gives it away and receiving the reply
        /// takes it back.
        /// </summary>
        private bool haveDataToken_;
        /// <summary>
        /// Placed in every request header and counted by ComputeTotalLength when CreateRequest
        /// reserves room, so the value used when reserving must be the one used when encoding;
        /// Configure changes them only while Idle.
        /// </summary>
        private byte[] iiopObjectKey_;
        private byte[] iiopOperationTarget_;
        /// <summary>
        /// Kept so that Disconnect can detach the same delegate instance that Connect attached.
        /// </summary>
        private Connection.StateChangedHandler csch_;
        private bool isSSLEnabled;
        /// <summary>
        /// True between a successful Send and the matching Receive; Cancel returns false at any
        /// other time.
        /// </summary>
        private bool requestPending_;
        // Own monitor, not `this`: SspSession holds the session itself for a whole exchange, and a cancel from another thread must still get in.
        private readonly object stateLock_ = new object();
        // The cancel's own buffer: it sends and reads on the second channel while the request reads into buffer_.
        private byte[] cancelBuffer_ = new byte[kINTERNAL_BUFSIZE];
        /// <summary>
        /// User data from the last expedited-data SPDU read; ParseCancelReply decodes it after a
        /// cancel reply arrives.
        /// </summary>
        private byte[] expData_;
        /// <summary>
        /// Optional in-place byte transform: Send encrypts the request body and ProcessMessage
        /// decrypts what follows the SPDU. Null means the bytes go out and come in as they are.
        /// </summary>
        private ByteTransform enc_;

        internal IiopSession(ConnectionStringBuilderBase settings)
        {
            // Defaults come first, so the bits Configure sets through SetCancelEnabled land on top
            // of fuReq_ 0x35 and protocolOptions_ 14.
            this.SetDefaultOptions();
            this.reqIdCnt_ = 0;
            this.sessionKey_ = new byte[0];
            this.iiopObjectKey_ = IiopMessage.defaultObjectKey;
            this.iiopOperationTarget_ = IiopMessage.defaultOperationTarget;
            this.state_ = SessionState.Idle;
            // A new session holds the data token, which the first connect rule (Idle, token held,
            // TransportConnectConfirm) requires.
            this.haveDataToken_ = true;
            this.requestPending_ = false;
            // state_ must already be Idle here, because Configure and SetCancelEnabled reject
            // every other state, and an unassigned enum field would be 0, which is no SessionState
            // member.
            this.Configure(settings);
        }

        internal bool IsIpv6Enabled()
        {
            return isIPV6Enabled;
        }

        /// <summary>
        /// Resets per-connection state and runs the whole handshake. If negotiation kept the
        /// dead-connection bit, it sends one probe at once. The returned stream is the connect
        /// reply, positioned where reply decoding stopped.
        /// </summary>
        internal override PooledMemoryStream Open(OpenAccessSession session)
        {
            // Ids restart at 0 on every Open, so the connect request is id 1 and a probe sent
            // right after it is id 2.
            this.reqIdCnt_ = 0;
            // No transform applies during the handshake; one installed by SetTransform takes
            // effect afterwards.
            this.enc_ = null;
            this.session_ = session;
            PooledMemoryStream reply = this.Connect();
            if (this.deadEnabled_)
            {
                this.SendDeadConnectionProbe();
            }
            return reply;
        }

        /// <summary>
        /// Returns false without asking the channel once the session is aborted or when there is no
        /// channel, and turns any exception from the channel's own check into false.
        /// </summary>
        internal override bool IsConnected()
        {
            bool connected;
            if (this.state_ != SessionState.kStaAborted && this.firstChannel_ != null)
            {
                try
                {
                    connected = this.firstChannel_.IsConnected();
                }
                catch (Exception)
                {
                    connected = false;
                }
            }
            else
            {
                return false;
            }
            return connected;
        }

        /// <summary>
        /// With closeChannel set, a healthy session runs the release exchange, which also closes
        /// and nulls firstChannel_. With closeChannel false, it only detaches the handler and
        /// leaves the channel open. An aborted session just closes the channel. If anything throws,
        /// the catch forces kStaAborted, closes the channel and swallows the exception.
        /// </summary>
        internal override void Disconnect(bool closeChannel)
        {
            try
            {
                if (this.firstChannel_ != null)
                {
                    if (this.csch_ != null)
                    {
                        this.DetachStateHandler(this.csch_);
                    }
                    if (this.state_ != SessionState.kStaAborted)
                    {
                        if (closeChannel)
                        {
                            this.Release();
                        }
                    }
                    else
                    {
                        this.firstChannel_.Close();
                    }
                }
            }
            catch
            {
                if (this.firstChannel_ != null)
                {
                    // kSPABind skips the rule lookup, so this step cannot itself raise a protocol
                    // error.
                    this.Transition(SpduIndication.kSPABind, false);
                    this.firstChannel_.Close();
                }
            }
            finally
            {
                // The handler and outer_ are cleared even when the channel stays open; the channel
                // reference is dropped only when the caller asked for it to be closed.
                this.csch_ = null;
                this.outer_ = null;
                if (closeChannel)
                {
                    this.firstChannel_ = null;
                }
            }
        }

        /// <summary>
        /// Frames a request the caller filled after CreateRequest. The body is encrypted in place
        /// if a transform is set. The IIOP header and a single-data SPDU are then encoded into the
        /// space reserved at the front, and the buffer goes out on firstChannel_. The request
        /// stream is closed on every path, so it cannot be sent twice.
        /// </summary>
        internal override void Send(RequestStream request)
        {
            try
            {
                // The id is bumped before anything can fail, so a failed Send still uses up an id.
                this.reqIdCnt_ += 1;
                if (this.enc_ != null)
                {
                    // Body length is what was written after the reserved preamble; for example, a
                    // begin offset of 40 and a position of 140 give 100 bytes to encrypt.
                    int length = (int) (request.Position - request.GetBeginOffset());
                    // This first call passes a null buffer and only its return value is kept, as
                    // the size of the encrypted body, so capacity can be grown before the real
                    // in-place call.
                    int encryptedLength = this.enc_.Encrypt(null, request.GetBeginOffset(), length);
                    request.EnsureCapacity(request.GetBeginOffset() + encryptedLength);
                    this.enc_.Encrypt(request.GetBuffer(), request.GetBeginOffset(), length);
                    // Position now marks the end of the encrypted body, which may be longer than
                    // the plain one.
                    request.Position = request.GetBeginOffset() + encryptedLength;
                }
                // checked makes a length above int.MaxValue throw OverflowException instead of
                // wrapping to a negative size.
                int capacity = checked((int) request.Length);
                Spdu spdu2 = new Spdu(SessionConstants.SpduKind.kSINGLE_GDT, this.sessionKey_);
                // The SPDU header length is needed first, because the IIOP message length passed
                // next covers the SPDU plus the body.
                int spduLength = SpduWriterBase.getLen(spdu2);
                RequestMessage message;
                try
                {
                    message = new RequestMessage(this.reqIdCnt_, spduLength + capacity, this.iiopObjectKey_, this.iiopOperationTarget_);
                }
                catch (Exception)
                {
                    this.Abort(AbortSource.LOCAL, AbortReason.SpduError);
                    throw;
                }
                // The outgoing give-token rule only matches in DataTransfer while holding the
                // token, and it leaves the token with the peer; in any other state, Transition
                // aborts and throws SESSION_PROTO.
                this.Transition(SpduIndication.kSNDGTind, true);
                this.SendRequest(request, message, spdu2, capacity);
                // Set only after the bytes are sent, so a failed send leaves Cancel nothing to
                // cancel.
                this.requestPending_ = true;
            }
            finally
            {
                request.Close();
            }
        }

        /// <summary>
        /// Must follow Send. The incoming give-token rule only matches in DataTransfer without the
        /// token, so a Receive with no request outstanding aborts the session with a protocol
        /// error. It then reads until a reply that is not a stray probe reply arrives.
        /// </summary>
        internal override Stream Receive()
        {
            this.Transition(SpduIndication.kSNDGTind, false);
            PooledMemoryStream reply = this.ReadReply(this.firstChannel_, this.reqIdCnt_);
            this.requestPending_ = false;
            return reply;
        }

        /// <summary>
        /// Takes effect for the next Send and the next reply decoded; Open clears it again.
        /// </summary>
        internal override void SetTransform(ByteTransform transform)
        {
            this.enc_ = transform;
        }

        /// <summary>
        /// Sends a cancel for the current request id over a fresh second channel and checks that
        /// the reply names the same id. Holding stateLock_ keeps other locked state changes out,
        /// and the nested locks that Transition and Abort take on this thread still succeed because
        /// Monitor is reentrant.
        /// </summary>
        internal override bool Cancel()
        {
            lock (stateLock_)
            {
                if (!this.requestPending_)
                {
                    return false;
                }
                // SendCancel returns the id asked for and ReceiveCancelReply the id the peer
                // reports: 7 against 7 succeeds, and any mismatch is an internal error.
                if (this.SendCancel() != this.ReceiveCancelReply())
                {
                    throw OpenAccessException.FromCode(ErrorCode.SESMGR_SESSION_INTERNAL);
                }
                return true;
            }
        }

        internal override ConnectionStringBuilderBase Settings()
        {
            return this.netAttributes_;
        }

        /// <summary>
        /// Stored in netAttributes_, the object OpenChannel hands to each new Connection, so it
        /// concerns channels opened afterwards.
        /// </summary>
        internal override void SetConnectionTimeout(int timeout)
        {
            this.netAttributes_.SetValue("connection timeout", timeout.ToString());
        }

        /// <summary>
        /// Applies only to the current channel; with no channel the call does nothing.
        /// </summary>
        internal override void SetReadTimeout(int timeout)
        {
            if (this.firstChannel_ != null)
            {
                this.firstChannel_.SetReadTimeout(timeout);
            }
        }

        /// <summary>
        /// Returns a stream whose front is reserved for the IIOP header plus the SPDU that Connect
        /// or Send later encodes there. Before the session is up, the reserve is sized from a
        /// connect SPDU with a zeroed calling selector and an empty called selector, matching what
        /// Connect sends. The calling selector is 6 bytes (4-byte IPv4 address plus 2-byte port) or
        /// 18 (16 + 2). In DataTransfer, the reserve fits a data SPDU with the session key, and
        /// only while the token is held.
        /// </summary>
        internal override RequestStream CreateRequest()
        {
            SessionState current = this.state_;
            if (current == SessionState.Idle || current == SessionState.AwaitingConnectConfirm)
            {
                byte[] buffer = this.isIPV6Enabled ? new byte[0x12] : new byte[6];
                byte[] buffer2 = new byte[0];
                ConnectSpdu data = new ConnectSpdu(this.fuReq_, this.protocolOptions_, buffer, buffer2, this.maxSendTduSize_, this.maxRecvTduSize_, 0);
                return new RequestStream((MessageHeader.ComputeTotalLength(this.iiopObjectKey_, this.iiopOperationTarget_) + ConnectEncoder.getLen(data)), this.isSSLEnabled, this.netAttributes_.Host);
            }
            if (current == SessionState.DataTransfer)
            {
                // The token is read under stateLock_, the monitor ApplyTransition holds while
                // changing state_ and the token together.
                lock (stateLock_)
                {
                    if (this.haveDataToken_)
                    {
                        return new RequestStream((MessageHeader.ComputeTotalLength(this.iiopObjectKey_, this.iiopOperationTarget_) + SpduTables.GetHeaderLength(this.sessionKey_)), this.isSSLEnabled, this.netAttributes_.Host);
                    }
                    throw OpenAccessException.FromCode(ErrorCode.SESSION_PROTO);
                }
            }
            throw OpenAccessException.FromCode(ErrorCode.SESSION_PROTO);
        }

        internal override bool IsCancelEnabled()
        {
            return this.cancelEnabled_;
        }

        internal override bool IsDeadConnectionCheckEnabled()
        {
            return this.deadEnabled_;
        }

        /// <summary>
        /// True from the first transition on, including after an abort, because only Idle counts as
        /// not authenticated.
        /// </summary>
        internal override bool IsAuthenticated()
        {
            return (this.state_ != SessionState.Idle);
        }

        /// <summary>
        /// Returns kSTA_INACTIVE once firstChannel_ is null, for example after release or most
        /// aborts.
        /// </summary>
        internal override Connection.ConnectionState2 GetTransportState()
        {
            if (this.firstChannel_ != null)
            {
                return this.firstChannel_.GetState();
            }
            return Connection.ConnectionState2.kSTA_INACTIVE;
        }

        private void AttachStateHandler(Connection.StateChangedHandler handler)
        {
            this.firstChannel_.AddStateChanged(handler);
        }

        private void DetachStateHandler(Connection.StateChangedHandler handler)
        {
            this.firstChannel_.RemoveStateChanged(handler);
        }

        private void OnStateChanged(Connection connection)
        {
            _ = this.outer_;
        }

        /// <summary>
        /// Allowed only while Idle. Settings values replace the default object key and operation
        /// target as ASCII bytes. The encryption mode selects a plain socket or SSL, and both paths
        /// enable cancel.
        /// </summary>
        private void Configure(ConnectionStringBuilderBase settings)
        {
            if (this.state_ != SessionState.Idle)
            {
                throw OpenAccessException.FromCode(ErrorCode.SESSION_PROTO);
            }
            this.netAttributes_ = (ConnectionSettings) settings;
            string str = settings.GetValue("IIOPOBJECTKEY");
            if (str != null)
            {
                this.iiopObjectKey_ = this.ToAsciiBytes(str);
            }
            string str2 = settings.GetValue("IIOPOPERATIONTARGET");
            if (str2 != null)
            {
                this.iiopOperationTarget_ = this.ToAsciiBytes(str2);
            }
            // Maps the encryption mode to a transport name: NoEncryption gives "socket" and every
            // other mode gives "ssl".
            string strA = (((ConnectionSettings) settings).EncryptionMethod == EncryptionMode.NoEncryption) ? "socket" : "ssl";
            if (string.Compare(strA, "socket", true) == 0)
            {
                this.SetCancelEnabled(true);
                this.isSSLEnabled = false;
            }
            else if (string.Compare(strA, "ssl", true) == 0)
            {
                this.SetCancelEnabled(true);
                this.isSSLEnabled = true;
            }
            else
            {
                this.Abort(AbortSource.LOCAL, AbortReason.INTERNAL);
                throw OpenAccessException.FromCode(ErrorCode.SESSION_NETWORK);
            }
        }

        /// <summary>
        /// Sets or clears fuReq_ bit 4 and protocolOptions_ bit 2, both of which must survive
        /// negotiation for cancel to stay on. Outside Idle, it aborts locally and throws
        /// SESSION_PROTO instead.
        /// </summary>
        private void SetCancelEnabled(bool enabled)
        {
            if (this.state_ != SessionState.Idle)
            {
                this.Abort(AbortSource.LOCAL, AbortReason.INTERNAL);
                throw OpenAccessException.FromCode(ErrorCode.SESSION_PROTO);
            }
            this.cancelEnabled_ = enabled;
            if (enabled)
            {
                this.fuReq_ |= 4;
                this.protocolOptions_ |= 2;
            }
            else
            {
                this.fuReq_ &= 0xfb;
                this.protocolOptions_ &= 0xfd;
            }
        }

        /// <summary>
        /// Follows the same Idle-only rule for protocolOptions_ bit 8, which NegotiateOptions later
        /// reads back into deadEnabled_.
        /// </summary>
        private void SetDeadEnabled(bool enabled)
        {
            if (this.state_ != SessionState.Idle)
            {
                this.Abort(AbortSource.LOCAL, AbortReason.INTERNAL);
                throw OpenAccessException.FromCode(ErrorCode.SESSION_PROTO);
            }
            this.deadEnabled_ = enabled;
            if (enabled)
            {
                this.protocolOptions_ |= 8;
            }
            else
            {
                this.protocolOptions_ &= 0xf7;
            }
        }

        /// <summary>
        /// 0x35 already contains bit 4, and 14 contains bits 2, 4 and 8, so cancel and the probe
        /// are both offered by default. The two flags only mirror those bits until NegotiateOptions
        /// recomputes them.
        /// </summary>
        private void SetDefaultOptions()
        {
            this.fuReq_ = 0x35;
            this.protocolOptions_ = 14;
            this.maxSendTduSize_ = 0x7fffffff;
            this.maxRecvTduSize_ = 0x7fffffff;
            this.deadEnabled_ = true;
            this.cancelEnabled_ = true;
        }

        /// <summary>
        /// Encodes the local endpoint as the address bytes followed by a 2-byte port: 6 bytes for a
        /// 4-byte IPv4 address, otherwise 18, which also marks the session as IPv6. Port 50000 is
        /// cast to short and written from its low 16 bits, 0xC350. The MemoryStream wraps the fixed
        /// array, so a longer address would throw rather than grow it.
        /// </summary>
        private void SetCallingSelector(IPAddress address, int port)
        {
            byte[] buffer = WinsockTcpClient.AddressToBytes(address);
            if (buffer.Length == 4)
            {
                this.callingSelector_ = new byte[6];
            }
            else
            {
                this.callingSelector_ = new byte[0x12];
                this.isIPV6Enabled = true;
            }
            MemoryStream output = new MemoryStream(this.callingSelector_);
            BinaryWriter writer = new BigEndianWriter(output);
            // The address goes straight to the stream and the port goes through the writer on the
            // same stream, so the two land back to back.
            output.Write(buffer, 0, buffer.Length);
            writer.Write((short) port);
        }

        private void SetCalledSelector(IPAddress address, int port)
        {
            if (this.IsIpv6Enabled())
            {
                this.calledSelector_ = new byte[0x12];
            }
            else
            {
                this.calledSelector_ = new byte[6];
                this.isIPV6Enabled = true;
            }
            // The trace reports the IPv6 flag as it stands after the sizing above.
            if (TraceLog.EnableTrace > 0)
            {
                TraceLog.WriteRaw(string.Format("PROTOCOL: Using {0} Protocol to connect to the service host.", this.IsIpv6Enabled() ? "IPV6" : "IPV4"));
            }
            byte[] buffer = WinsockTcpClient.AddressToBytes(address);
            MemoryStream output = new MemoryStream(this.calledSelector_);
            BinaryWriter writer = new BinaryWriter(output);
            output.Write(buffer, 0, buffer.Length);
            writer.Write((short) port);
        }

        /// <summary>
        /// Keeps only the option bits both sides set and the smaller of each TDU size, then
        /// recomputes both feature flags from the result. For example, a local fuReq_ of 0x35 and a
        /// peer value of 0x31 give 0x31, which lacks bit 4, so cancelEnabled_ becomes false even if
        /// protocolOptions_ still has bit 2. A peer send size of 8192 replaces int.MaxValue.
        /// </summary>
        private void NegotiateOptions(int fuReq, int protocolOptions, int maxSendTduSize, int maxRecvTduSize)
        {
            this.fuReq_ &= fuReq;
            this.protocolOptions_ &= protocolOptions;
            if (maxSendTduSize < this.maxSendTduSize_)
            {
                this.maxSendTduSize_ = maxSendTduSize;
            }
            if (maxRecvTduSize < this.maxRecvTduSize_)
            {
                this.maxRecvTduSize_ = maxRecvTduSize;
            }
            this.deadEnabled_ = (this.protocolOptions_ & 8) > 0;
            this.cancelEnabled_ = ((this.fuReq_ & 4) > 0) && ((this.protocolOptions_ & 2) > 0);
        }

        /// <summary>
        /// Each call creates a new Connection from netAttributes_; Connect stores one as
        /// firstChannel_ and SendCancel stores one as secondChannel_.
        /// </summary>
        private Connection OpenChannel()
        {
            Connection chn = new Connection();
            chn.Open(this.netAttributes_);
            return chn;
        }

        /// <summary>
        /// kSPABind forces kStaAborted from any state without a lookup. Any other indication needs
        /// a rule for the key (state, token, indication, direction, fuReq_), and SessionEvent's
        /// equality decides how fuReq_ matches a rule's value. With no rule, the session aborts
        /// with a PROTOCOL reason and SESSION_PROTO is thrown.
        /// </summary>
        private void ApplyTransition(SpduIndication indication, bool outgoing)
        {
            if (indication == SpduIndication.kSPABind)
            {
                this.state_ = SessionState.kStaAborted;
            }
            else
            {
                StateTransition rule = protoTable.FindRule(this.state_, this.haveDataToken_, indication, outgoing, this.fuReq_);
                if (rule != null)
                {
                    // The new state and the token are written together under the monitor that
                    // CreateRequest and Cancel also take.
                    lock (stateLock_)
                    {
                        this.state_ = rule.newState;
                        this.haveDataToken_ = rule.ownerDataToken;
                    }
                    return;
                }
                this.Abort(AbortSource.LOCAL, AbortReason.PROTOCOL);
                throw OpenAccessException.FromCode(ErrorCode.SESSION_PROTO);
            }
        }

        /// <summary>
        /// Holds stateLock_ across the whole lookup and change only when cancel is enabled;
        /// otherwise only the write inside ApplyTransition is locked. The nested lock on the same
        /// thread is allowed because Monitor is reentrant.
        /// </summary>
        private void Transition(SpduIndication indication, bool outgoing)
        {
            if (this.cancelEnabled_)
            {
                lock (stateLock_)
                {
                    this.ApplyTransition(indication, outgoing);
                }
            }
            else
            {
                this.ApplyTransition(indication, outgoing);
            }
        }

        /// <summary>
        /// Runs the handshake in table order. It opens the transport, builds the calling selector,
        /// writes client attributes as the body, and sends the connect SPDU. It then reads the
        /// reply, where ProcessMessage either negotiates and stores the session key or throws on
        /// refuse. connecting_ stays true throughout, so a read timeout becomes CONN_TIMEDOUT, and
        /// the request stream is closed on every path.
        /// </summary>
        private PooledMemoryStream Connect()
        {
            PooledMemoryStream channel = null;
            this.connecting_ = true;
            RequestStream ow = null;
            try
            {
                this.firstChannel_ = this.OpenChannel();
                this.Transition(SpduIndication.TransportConnectConfirm, false);
                IPAddress localAddress = this.firstChannel_.GetLocalAddress();
                this.firstChannel_.GetRemoteAddress();
                int localPort = this.firstChannel_.GetLocalPort();
                this.firstChannel_.GetRemotePort();
                // Must run before CreateRequest, which sizes its reserve from the IPv6 flag this
                // call sets.
                this.SetCallingSelector(localAddress, localPort);
                try
                {
                    WireWriter writer = new WireWriter(SspConnector.asciiEncoding);
                    ow = this.CreateRequest();
                    writer.SetStream(ow);
                    SspConnector.WriteClientAttributes(writer);
                }
                catch
                {
                    if (ow != null)
                    {
                        ow.Close();
                    }
                    throw;
                }
                // An empty called selector, matching the empty one CreateRequest reserved room
                // for.
                this.calledSelector_ = new byte[0];
                // num is the request stream's length once the attributes are written; it goes both
                // into the connect SPDU and into the byte count SendRequest sends.
                int num = checked((int) ow.Length);
                this.reqIdCnt_ += 1;
                ConnectSpdu data = new ConnectSpdu(this.fuReq_, this.protocolOptions_, this.callingSelector_, this.calledSelector_, this.maxSendTduSize_, this.maxRecvTduSize_, num);
                int len = ConnectEncoder.getLen(data);
                if (TraceLog.EnableTrace > 0)
                {
                    TraceLog.WriteLine("Sending IIOP Request.", new object[0]);
                }
                RequestMessage message;
                try
                {
                    message = new RequestMessage(this.reqIdCnt_, len + num, this.iiopObjectKey_, this.iiopOperationTarget_);
                }
                catch (Exception)
                {
                    this.Abort(AbortSource.LOCAL, AbortReason.SpduError);
                    throw;
                }
                this.Transition(SpduIndication.kSCONind, true);
                this.SendRequest(ow, message, data, num);
                if (TraceLog.EnableTrace > 0)
                {
                    TraceLog.WriteLine("Sending IIOP Request Complete. Reading Reply.", new object[0]);
                }
                // ProcessMessage runs inside this read, so an accept has already updated the
                // options and key, and a refuse has already thrown, before the positive-confirm
                // transition below.
                channel = this.ReadReply(this.firstChannel_, this.reqIdCnt_);
                if (TraceLog.EnableTrace > 0)
                {
                    TraceLog.WriteLine("Reading Reply for IIOP Request Complete.", new object[0]);
                }
                this.Transition(SpduIndication.kSCONpos_cnf, false);
            }
            finally
            {
                if (ow != null)
                {
                    ow.Close();
                }
                this.connecting_ = false;
            }
            // The handler is attached only after a complete handshake, so a failed connect leaves
            // csch_ null and Disconnect has nothing to detach.
            this.csch_ = new Connection.StateChangedHandler(this.OnStateChanged);
            this.AttachStateHandler(this.csch_);
            this.OnStateChanged(this.firstChannel_);
            return channel;
        }

        /// <summary>
        /// Closes the session in order under a fresh id. It sends a finish SPDU, waits for its
        /// reply, then steps through AwaitingRelease, Disconnecting and kStaClosed before closing
        /// and dropping the channel. Every step is table-checked, so a call outside DataTransfer
        /// with the token aborts with a protocol error.
        /// </summary>
        private void Release()
        {
            this.reqIdCnt_ += 1;
            Spdu spdu2 = new Spdu(SessionConstants.SpduKind.kFINISH, this.sessionKey_);
            int len = SpduWriterBase.getLen(spdu2);
            RequestMessage spdu;
            try
            {
                spdu = new RequestMessage(this.reqIdCnt_, len, this.iiopObjectKey_, this.iiopOperationTarget_);
            }
            catch
            {
                this.Abort(AbortSource.LOCAL, AbortReason.SpduError);
                throw;
            }
            this.Transition(SpduIndication.kSRELind, true);
            // The SPDU has no body, so bodyLength is 0 and only the encoded header bytes are sent.
            this.SendSpdu(spdu, spdu2, 0, this.firstChannel_);
            this.ReadReply(this.firstChannel_, this.reqIdCnt_);
            this.Transition(SpduIndication.kSRELpos_cnf, false);
            this.Transition(SpduIndication.kTDISind, true);
            this.firstChannel_.Close();
            this.firstChannel_ = null;
        }

        /// <summary>
        /// Opens a new second channel with a read timeout of 5 and writes the 5-byte cancel payload
        /// for the current id. The payload is sent as expedited data under request id 1. reqIdCnt_
        /// is left unchanged, so the id returned is that of the pending request.
        /// </summary>
        private int SendCancel()
        {
            this.secondChannel_ = this.OpenChannel();
            this.secondChannel_.SetReadTimeout(5);
            byte[] data = new byte[5];
            this.WriteCancelRequest(data, this.reqIdCnt_);
            this.SendExpeditedData(data, 1);
            return this.reqIdCnt_;
        }

        /// <summary>
        /// Reads one message on the second channel and closes the channel before checking the reply
        /// type and status. ProcessMessage has already stored any expedited-data SPDU in expData_,
        /// which is parsed last.
        /// </summary>
        private int ReceiveCancelReply()
        {
            this.ReadMessage(this.secondChannel_, out IiopMessage iiop);
            this.secondChannel_.Close();
            if (iiop.GetMessageType() != IiopMessage.MessageType.kMSG_REPLY)
            {
                throw OpenAccessException.FromCode(ErrorCode.SESMGR_SESSION_INTERNAL);
            }
            if (iiop.GetReplyStatus() != IiopMessage.ReplyStatus.kREPLY_NO_EXCEPTION)
            {
                throw OpenAccessException.FromCode(ErrorCode.SESMGR_SESSION_INTERNAL);
            }
            return this.ParseCancelReply(this.expData_);
        }

        /// <summary>
        /// Runs whenever ProcessMessage reads an accept SPDU. It stores the session key first, then
        /// narrows the options to the peer's and keeps the peer's called selector.
        /// </summary>
        private void HandleAccept(Stream input, Spdu spdu)
        {
            this.sessionKey_ = spdu.getSessionKey();
            AcceptSpdu content = this.DecodeAccept(input, spdu);
            int fuReq = content.getFuReq();
            int protocolOptions = content.getProtocolOptions();
            int maxSendTduSize = content.getMaxSendTduSize();
            int maxRecvTduSize = content.getMaxRecvTduSize();
            this.NegotiateOptions(fuReq, protocolOptions, maxSendTduSize, maxRecvTduSize);
            this.calledSelector_ = content.getCalledSelector();
        }

        /// <summary>
        /// Records REFUSE and the peer's reason, moves to Disconnecting, closes the channel and
        /// always throws. For example, reason 5 matches row {0x962, 6, 5}, giving error code 0x962;
        /// a reason with no row gives SESMGR_SESSION_INTERNAL.
        /// </summary>
        private void HandleRefuse(Stream input, Spdu spdu)
        {
            RefuseSpdu refuse = this.DecodeRefuse(input, spdu);
            this.abortSource_ = AbortSource.REFUSE;
            this.abortReason_ = (AbortReason) refuse.getRefuseReason();
            this.Transition(SpduIndication.kSCONneg_cnf, false);
            this.firstChannel_.Close();
            this.firstChannel_ = null;
            throw OpenAccessException.FromError(new OpenAccessError(this.GetDiagnosticCode()));
        }

        /// <summary>
        /// Under stateLock_, decodes the peer abort, forces kStaAborted and closes the channel;
        /// ProcessMessage then throws SESSION_PABORT.
        /// </summary>
        private void HandleAbort(Stream input, Spdu spdu)
        {
            lock (stateLock_)
            {
                AbortSpdu2 abort = this.DecodeAbort(input, spdu);
                this.abortSource_ = AbortSource.REMOTE;
                this.abortReason_ = (AbortReason) abort.getAbortReason();
                this.Transition(SpduIndication.kSPABind, false);
                this.firstChannel_.Close();
                this.firstChannel_ = null;
            }
        }

        /// <summary>
        /// Records the source and reason, forces kStaAborted, and closes the main channel unless
        /// the source is TRANSPORT, in which case the channel reference is kept. Any exception here
        /// is swallowed, so the caller's own rethrow still carries the original error.
        /// </summary>
        private void Abort(AbortSource source, AbortReason reason)
        {
            lock (stateLock_)
            {
                try
                {
                    this.abortSource_ = source;
                    this.abortReason_ = reason;
                    this.Transition(SpduIndication.kSPABind, false);
                    if (!((source == AbortSource.TRANSPORT) || (this.firstChannel_ == null)))
                    {
                        this.firstChannel_.Close();
                        this.firstChannel_ = null;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Handles a close message from the server. kSUABind has rules only in DataTransfer and
        /// AwaitingRelease, so anywhere else Transition aborts and throws SESSION_PROTO instead.
        /// Otherwise USER with KILL maps to row {0x8cb, 4, 4}.
        /// </summary>
        private void UserAbort()
        {
            this.Transition(SpduIndication.kSUABind, false);
            this.abortSource_ = AbortSource.USER;
            this.abortReason_ = AbortReason.KILL;
            this.firstChannel_.Close();
            this.firstChannel_ = null;
        }

        /// <summary>
        /// Decodes the system exception into a readable inner exception and returns, rather than
        /// throws, a SESMGR_USER_SYSTEMEXC error. The recorded USER/SYSTEMEXCPT pair matches row
        /// {0x8ce, 4, 0x33} for later GetDiagnosticCode calls.
        /// </summary>
        private Exception CreateSystemException(Stream input, IiopMessage iiop)
        {
            SystemExceptionReply reply = this.DecodeSystemException(input, iiop);
            Exception ex = new Exception("Vendor minor codeset id = " + reply.getVmcid().ToString() + "\n" + "Vendor exception = " + reply.getVendorException().ToString() + "\n" + "Completion status = " + reply.getCompletionStatus().ToString() + "\n" + "Exception id = " + reply.getExceptionId() + "\n");
            this.abortSource_ = AbortSource.USER;
            this.abortReason_ = AbortReason.SYSTEMEXCPT;
            return OpenAccessException.FromErrorWithInner(new OpenAccessError((int)ErrorCode.SESMGR_USER_SYSTEMEXC), ex);
        }

        /// <summary>
        /// USER with USEREXCPT matches row {0x8cd, 4, 50}, so the returned error carries code
        /// 0x8cd.
        /// </summary>
        private Exception CreateUserException()
        {
            this.abortSource_ = AbortSource.USER;
            this.abortReason_ = AbortReason.USEREXCPT;
            return OpenAccessException.FromError(new OpenAccessError(this.GetDiagnosticCode()));
        }

        /// <summary>
        /// Only records the peer's report code as a remote reason; ProcessMessage then throws with
        /// the matching code, so report code 0x11 gives 0x899.
        /// </summary>
        private void HandleExceptionReport(Stream input, Spdu spdu)
        {
            ExceptionReportSpdu report = this.DecodeExceptionReport(input, spdu);
            this.abortSource_ = AbortSource.REMOTE;
            this.abortReason_ = (AbortReason) report.getReportCode();
        }

        /// <summary>
        /// The payload is kept only after the incoming expedited rule passes; if the rule fails,
        /// the session aborts and expData_ keeps its previous value.
        /// </summary>
        private void HandleExpeditedData(Stream input, Spdu spdu)
        {
            ExpeditedDataSpdu expedited = this.DecodeExpeditedData(input, spdu);
            this.Transition(SpduIndication.kSEDind, false);
            this.expData_ = expedited.getUserData();
        }

        /// <summary>
        /// Sends a bodyless kTYPEDATA SPDU under a new id and remembers that id without waiting for
        /// a reply. ReadReply later drops that reply if it arrives ahead of the next real one.
        /// </summary>
        private void SendDeadConnectionProbe()
        {
            this.reqIdCnt_ += 1;
            Spdu spdu2 = new Spdu(SessionConstants.SpduKind.kTYPEDATA, this.sessionKey_);
            int len = SpduWriterBase.getLen(spdu2);
            RequestMessage spdu;
            try
            {
                spdu = new RequestMessage(this.reqIdCnt_, len, this.iiopObjectKey_, this.iiopOperationTarget_);
            }
            catch (Exception)
            {
                this.Abort(AbortSource.LOCAL, AbortReason.SpduError);
                throw;
            }
            this.Transition(SpduIndication.kSTDind, true);
            this.SendSpdu(spdu, spdu2, 0, this.firstChannel_);
            this.deadReqId_ = this.reqIdCnt_;
        }

        /// <summary>
        /// Wraps the cancel payload in an expedited-data SPDU, passes the outgoing expedited rule,
        /// and sends it on secondChannel_. An encoding failure aborts the whole session and closes
        /// firstChannel_, not just the cancel.
        /// </summary>
        private void SendExpeditedData(byte[] data, int requestId)
        {
            ExpeditedDataSpdu spodata;
            int len;
            try
            {
                spodata = new ExpeditedDataSpdu(this.sessionKey_, data);
                len = ExpeditedDataEncoder.getLen(spodata);
            }
            catch (Exception)
            {
                this.Abort(AbortSource.LOCAL, AbortReason.SpduError);
                throw;
            }
            RequestMessage spdu;
            try
            {
                spdu = new RequestMessage(requestId, len, this.iiopObjectKey_, this.iiopOperationTarget_);
            }
            catch (Exception)
            {
                this.Abort(AbortSource.LOCAL, AbortReason.SpduError);
                throw;
            }
            this.Transition(SpduIndication.kSEDind, true);
            this.SendSpdu(spdu, spodata, 0, this.secondChannel_);
        }

        /// <summary>
        /// Encodes the IIOP header, then the SPDU, into the stream's reserved preamble, and sends
        /// that many bytes plus bodyLength from offset 0 on firstChannel_. Encoding failures abort
        /// as local SPDU errors, which close the channel; a send failure aborts as a transport
        /// error, which keeps the channel reference.
        /// </summary>
        private void SendRequest(RequestStream request, RequestMessage message, Spdu spdu, int bodyLength)
        {
            Stream stream = request.GetPreambleStream();
            int num;
            try
            {
                num = message.encode(stream);
            }
            catch (Exception)
            {
                this.Abort(AbortSource.LOCAL, AbortReason.SpduError);
                throw;
            }
            int num2;
            try
            {
                num2 = spdu.encode(stream);
            }
            catch (Exception)
            {
                this.Abort(AbortSource.LOCAL, AbortReason.SpduError);
                throw;
            }
            try
            {
                this.firstChannel_.Send(request.GetBuffer(), 0, (num + num2) + bodyLength);
            }
            catch (Exception)
            {
                this.Abort(AbortSource.TRANSPORT, AbortReason.UNKNOWN);
                throw;
            }
        }

        /// <summary>
        /// Empties whatever the main channel already has waiting. With readReply set, it reads at
        /// most one full reply and stops. Otherwise it discards data in chunks of at most 1024
        /// bytes until Available reports 0.
        /// </summary>
        private void DrainInput(bool readReply)
        {
            int num;
            while ((num = this.firstChannel_.Available()) > 0)
            {
                if (readReply)
                {
                    this.ReadReply(this.firstChannel_, this.reqIdCnt_);
                    return;
                }
                this.firstChannel_.Receive(this.buffer_, 0, Math.Min(num, this.buffer_.Length));
            }
        }

        /// <summary>
        /// Uses the same framing as SendRequest for bodyless SPDUs, but encodes into a fixed
        /// scratch array: cancelBuffer_ for the second channel and buffer_ for any other.
        /// </summary>
        private void SendSpdu(RequestMessage message, Spdu spdu, int bodyLength, Connection channel)
        {
            int num;
            byte[] buffer = channel == this.secondChannel_ ? this.cancelBuffer_ : this.buffer_;
            Stream stream = new MemoryStream(buffer);
            try
            {
                num = message.encode(stream);
            }
            catch (Exception)
            {
                this.Abort(AbortSource.LOCAL, AbortReason.SpduError);
                throw;
            }
            int num2;
            try
            {
                num2 = spdu.encode(stream);
            }
            catch (Exception)
            {
                this.Abort(AbortSource.LOCAL, AbortReason.SpduError);
                throw;
            }
            try
            {
                channel.Send(buffer, 0, (num + num2) + bodyLength);
            }
            catch (Exception)
            {
                this.Abort(AbortSource.TRANSPORT, AbortReason.UNKNOWN);
                throw;
            }
        }

        /// <summary>
        /// Reads messages until one is not a stray probe reply. A message is skipped only when
        /// probes are on, its id equals deadReqId_, and the caller waits for a different id. For
        /// example, after Open the connect is id 1 and the probe id 2; Send then uses id 3, so a
        /// reply with id 2 is read, processed and dropped, and the next message is returned.
        /// </summary>
        private PooledMemoryStream ReadReply(Connection channel, int requestId)
        {
            PooledMemoryStream reply = null;
            try
            {
                IiopMessage iiop;
                int num;
                do
                {
                    reply = this.ReadMessage(channel, out iiop);
                    num = iiop.GetRequestId();
                }
                while (this.deadEnabled_ && ((num == this.deadReqId_) && (requestId != this.deadReqId_)));
            }
            catch (Exception exception)
            {
                // Timeouts are rewritten by phase, CONN_TIMEDOUT while Connect runs and
                // COMMAND_TIMEDOUT afterwards; every other exception passes through unchanged.
                if ((this.firstChannel_ != null) && this.firstChannel_.IsTimeoutException(exception))
                {
                    if (this.connecting_)
                    {
                        throw OpenAccessException.FromCode(ErrorCode.CONN_TIMEDOUT);
                    }
                    throw OpenAccessException.FromCode(ErrorCode.COMMAND_TIMEDOUT);
                }
                throw;
            }
            return reply;
        }

        /// <summary>
        /// Asks the channel for count bytes at offset. A failure on the second channel is only
        /// rethrown. On the main channel, a timeout with cancel enabled tries to cancel, ignoring
        /// any failure, then drains: under SSL without SSL logon it first takes 5 waiting bytes,
        /// then reads one pending reply. Any other main-channel failure aborts as a transport
        /// error, and the original exception is always rethrown.
        /// </summary>
        private void ReceiveBytes(byte[] buffer, Connection channel, int offset, int count)
        {
            try
            {
                channel.Receive(buffer, offset, count);
            }
            catch (Exception exception)
            {
                if (channel == this.firstChannel_)
                {
                    if (channel.IsTimeoutException(exception) && this.cancelEnabled_)
                    {
                        try
                        {
                            this.Cancel();
                        }
                        catch
                        {
                        }
                        if (this.netAttributes_.EncryptionMethod == EncryptionMode.SSL && !this.session_.IsLogonSSL && channel.Available() > 0)
                        {
                            // These 5 bytes overwrite the start of buffer and are not used
                            // afterwards.
                            channel.Receive(buffer, 0, 5);
                        }
                        this.DrainInput(true);
                    }
                    else
                    {
                        this.Abort(AbortSource.TRANSPORT, AbortReason.UNKNOWN);
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Reads the fixed-length header into the channel's scratch array, then reads a body of the
        /// stated length into a pooled buffer, and decodes it through ProcessMessage before
        /// returning. A stated length of 0 skips the body read. The stream comes back positioned
        /// where decoding stopped, so callers read the rest of the payload from there.
        /// </summary>
        private PooledMemoryStream ReadMessage(Connection channel, out IiopMessage iiop)
        {
            MessageHeader iIOPHeader = this.ReadHeader(channel);
            int iiopSize = iIOPHeader.GetMsgLength();
            iiop = iIOPHeader.GetIiop();
            byte[] bufferOut = BufferPool.GetBuffer(iiopSize);
            if (iiopSize > 0)
            {
                this.ReceiveBytes(bufferOut, channel, 0, iiopSize);
            }
            PooledMemoryStream content2 = new PooledMemoryStream(bufferOut, 0, iiopSize, true);
            this.ProcessMessage(content2, iiop);
            return content2;
        }

        /// <summary>
        /// Chooses cancelBuffer_ on the second channel and buffer_ otherwise, so a cancel reply and
        /// a main-channel read do not overwrite each other's header bytes.
        /// </summary>
        private MessageHeader ReadHeader(Connection channel)
        {
            byte[] buffer = channel == this.secondChannel_ ? this.cancelBuffer_ : this.buffer_;
            this.ReceiveBytes(buffer, channel, 0, MessageHeader.HEADER_LENGTH);
            Stream stream = new PooledMemoryStream(buffer, 0, MessageHeader.HEADER_LENGTH, false);
            return this.CreateMessageReader(stream).getIIOPFormat();
        }

        /// <summary>
        /// Decodes the IIOP message and acts on it. A reply with user or system exception status
        /// throws. Otherwise its SPDU is dispatched: refuse, provider abort and exception report
        /// throw, accept and expedited data update state, and other SPDU types fall through. Error,
        /// close and request messages throw, and any other non-reply type returns with no effect.
        /// </summary>
        private void ProcessMessage(PooledMemoryStream stream, IiopMessage iiop)
        {
            iiop = this.DecodeIiopMessage(stream, iiop);
            if (iiop.GetMessageType() == IiopMessage.MessageType.kMSG_REPLY)
            {
                switch (iiop.GetReplyStatus())
                {
                    case IiopMessage.ReplyStatus.kREPLY_USER_EXCEPTION:
                        throw this.CreateUserException();

                    case IiopMessage.ReplyStatus.kREPLY_SYSTEM_EXCEPTION:
                        throw this.CreateSystemException(stream, iiop);
                }
                Spdu spdu = this.DecodeSpdu(stream);
                switch (spdu.getSpduType())
                {
                    case SessionConstants.SpduKind.kACCEPT:
                        this.HandleAccept(stream, spdu);
                        break;

                    case SessionConstants.SpduKind.kREFUSE:
                        this.HandleRefuse(stream, spdu);
                        break;

                    case SessionConstants.SpduKind.kPABORT:
                        this.HandleAbort(stream, spdu);
                        throw OpenAccessException.FromError(new OpenAccessError((int)ErrorCode.SESSION_PABORT));

                    case SessionConstants.SpduKind.kEXCRPT:
                        this.HandleExceptionReport(stream, spdu);
                        throw OpenAccessException.FromError(new OpenAccessError(this.GetDiagnosticCode()));

                    case SessionConstants.SpduKind.kEXPDATA:
                        this.HandleExpeditedData(stream, spdu);
                        break;
                }
                // Only the bytes left after the SPDU are decrypted, in the stream's own buffer, so
                // the caller reads plain bytes from the current position; for example, length 120
                // and position 20 decrypt 100 bytes at offset 20.
                if ((this.enc_ != null) && ((stream.Length - stream.Position) > 0L))
                {
                    int num = (int) (stream.Length - stream.Position);
                    this.enc_.Decrypt(stream.ManagedBuffer(), (int) stream.Position, num);
                }
                return;
            }
            switch (iiop.GetMessageType())
            {
                case IiopMessage.MessageType.kMSG_ERROR:
                    this.abortSource_ = AbortSource.USER;
                    this.abortReason_ = AbortReason.MSGERROR;
                    throw OpenAccessException.FromError(new OpenAccessError((int)ErrorCode.SESSION_MSGERR));

                case IiopMessage.MessageType.kMSG_CLOSE:
                    this.UserAbort();
                    throw OpenAccessException.FromError(new OpenAccessError(this.GetDiagnosticCode()));

                case IiopMessage.MessageType.kMSG_REQUEST:
                case IiopMessage.MessageType.kMSG_REPLY:
                    throw OpenAccessException.FromError(new OpenAccessError((int)ErrorCode.SESSION_IIOP));
            }
        }

        /// <summary>
        /// Only the reader's construction is wrapped: a failure there aborts locally with
        /// SpduError, closing firstChannel_, before rethrowing, while a failure in getSpdu
        /// propagates with no abort recorded. The Decode and Create helpers below follow the same
        /// pattern.
        /// </summary>
        private Spdu DecodeSpdu(Stream input)
        {
            SpduReaderBase reader;
            try
            {
                reader = new SpduReaderBase(input);
            }
            catch (Exception)
            {
                this.Abort(AbortSource.LOCAL, AbortReason.SpduError);
                throw;
            }
            return reader.getSpdu();
        }

        private AcceptSpdu DecodeAccept(Stream input, Spdu spdu)
        {
            AcceptSpduDecoder decoder;
            try
            {
                decoder = new AcceptSpduDecoder(spdu, input);
            }
            catch (Exception)
            {
                this.Abort(AbortSource.LOCAL, AbortReason.SpduError);
                throw;
            }
            return decoder.getSPDUAccept();
        }

        private RefuseSpdu DecodeRefuse(Stream input, Spdu spdu)
        {
            RefuseSpduDecoder decoder;
            try
            {
                decoder = new RefuseSpduDecoder(spdu, input);
            }
            catch (Exception)
            {
                this.Abort(AbortSource.LOCAL, AbortReason.SpduError);
                throw;
            }
            return decoder.getSPDURefuse();
        }

        private AbortSpdu2 DecodeAbort(Stream input, Spdu spdu)
        {
            PAbortSpduDecoder decoder;
            try
            {
                decoder = new PAbortSpduDecoder(spdu, input);
            }
            catch (Exception)
            {
                this.Abort(AbortSource.LOCAL, AbortReason.SpduError);
                throw;
            }
            return decoder.getSPDUPAbort();
        }

        private ExceptionReportSpdu DecodeExceptionReport(Stream input, Spdu spdu)
        {
            ExceptionReportSpduDecoder decoder;
            try
            {
                decoder = new ExceptionReportSpduDecoder(spdu, input);
            }
            catch (Exception)
            {
                this.Abort(AbortSource.LOCAL, AbortReason.SpduError);
                throw;
            }
            return decoder.getSPDUExcRpt();
        }

        private ExpeditedDataSpdu DecodeExpeditedData(Stream input, Spdu spdu)
        {
            ExpeditedDataSpduDecoder decoder;
            try
            {
                decoder = new ExpeditedDataSpduDecoder(spdu, input);
            }
            catch (Exception)
            {
                this.Abort(AbortSource.LOCAL, AbortReason.SpduError);
                throw;
            }
            return decoder.getExpDataSpdu();
        }

        private MessageReader CreateMessageReader(Stream input)
        {
            try
            {
                return new MessageReader(input);
            }
            catch (Exception)
            {
                this.Abort(AbortSource.LOCAL, AbortReason.SpduError);
                throw;
            }
        }

        private IiopMessage DecodeIiopMessage(Stream input, IiopMessage iiop)
        {
            MessageReader reader;
            try
            {
                reader = new MessageReader(input, iiop);
            }
            catch (Exception)
            {
                this.Abort(AbortSource.LOCAL, AbortReason.SpduError);
                throw;
            }
            return reader.getIIOP();
        }

        /// <summary>
        /// Construction is wrapped the same way; the reply's fields make up the inner exception
        /// text in CreateSystemException.
        /// </summary>
        private SystemExceptionReply DecodeSystemException(Stream input, IiopMessage iiop)
        {
            ReplyReader reader;
            try
            {
                reader = new ReplyReader(input, iiop);
            }
            catch (Exception)
            {
                this.Abort(AbortSource.LOCAL, AbortReason.SpduError);
                throw;
            }
            return reader.GetReply();
        }

        /// <summary>
        /// Fills the 5-byte array exactly, with one kCANCEL_TAG byte and then the 4-byte Int32
        /// request id; a smaller array would make the fixed MemoryStream throw.
        /// </summary>
        private void WriteCancelRequest(byte[] data, int requestId)
        {
            BinaryWriter writer = new BigEndianWriter(new MemoryStream(data));
            writer.Write((byte) kCANCEL_TAG);
            writer.Write(requestId);
        }

        /// <summary>
        /// Reads the tag byte. kCANCEL_TAG returns the Int32 id the peer cancelled. kCANCEL_ERR
        /// records REMOTE with the Int32 as the reason and throws that code, so reason 0x30 gives
        /// 0x8a9. Any other tag is an internal error.
        /// </summary>
        private int ParseCancelReply(byte[] data)
        {
            BinaryReader reader = new BigEndianReader(new MemoryStream(data), true);
            switch (reader.ReadByte())
            {
                case kCANCEL_TAG:
                    return reader.ReadInt32();

                case kCANCEL_ERR:
                    this.abortSource_ = AbortSource.REMOTE;
                    this.abortReason_ = (AbortReason) reader.ReadInt32();
                    throw OpenAccessException.FromError(new OpenAccessError(this.GetDiagnosticCode()));
            }
            throw OpenAccessException.FromCode(ErrorCode.SESMGR_SESSION_INTERNAL);
        }

        /// <summary>
        /// Under the default ASCIIEncoding fallback, characters outside ASCII become '?' instead of
        /// throwing; any exception that does occur is reported as IIOP_ENCODING.
        /// </summary>
        private byte[] ToAsciiBytes(string value)
        {
            try
            {
                return new ASCIIEncoding().GetBytes(value);
            }
            catch
            {
                throw OpenAccessException.FromCode(ErrorCode.IIOP_ENCODING);
            }
        }

        /// <summary>
        /// Searches linearly for the first row whose source and reason match the recorded pair and
        /// returns its first column, or SESMGR_SESSION_INTERNAL when none matches. For example,
        /// TRANSPORT with UNKNOWN (3, 0x3e) has no row, so transport aborts fall back to the
        /// internal code.
        /// </summary>
        private int GetDiagnosticCode()
        {
            for (int i = 0; i < gDiagAbort.Length; i++)
            {
                if ((gDiagAbort[i][1] == ((int) this.abortSource_)) && (gDiagAbort[i][2] == ((int) this.abortReason_)))
                {
                    return gDiagAbort[i][0];
                }
            }
            return (int)ErrorCode.SESMGR_SESSION_INTERNAL;
        }

        /// <summary>
        /// Hashtable keyed by SessionEvent; each rule gives the next state and whether this side
        /// then holds the token. Following the rules, a normal session goes from Idle through
        /// AwaitingConnectConfirm and AwaitingConnectResponse to DataTransfer. There it gives the
        /// token away on each send and takes it back on each receive, then ends through
        /// AwaitingRelease and Disconnecting in kStaClosed.
        /// </summary>
        private class TransitionTable : Hashtable
        {
            internal TransitionTable()
            {
                // Data exchange: an outgoing give-token drops the token and an incoming one
                // restores it.
                this.RegisterRule(new StateTransition(IiopSession.SessionState.DataTransfer, true, IiopSession.SpduIndication.kSNDGTind, true, IiopSession.SessionState.DataTransfer, false, 1));
                this.RegisterRule(new StateTransition(IiopSession.SessionState.DataTransfer, false, IiopSession.SpduIndication.kSNDGTind, false, IiopSession.SessionState.DataTransfer, true, 1));
                // Connect handshake: the token stays held until the connect SPDU goes out and
                // comes back with the positive confirm.
                this.RegisterRule(new StateTransition(IiopSession.SessionState.Idle, true, IiopSession.SpduIndication.TransportConnectConfirm, false, IiopSession.SessionState.AwaitingConnectConfirm, true, 1));
                this.RegisterRule(new StateTransition(IiopSession.SessionState.AwaitingConnectConfirm, true, IiopSession.SpduIndication.kSCONind, true, IiopSession.SessionState.AwaitingConnectResponse, false, 1));
                this.RegisterRule(new StateTransition(IiopSession.SessionState.AwaitingConnectResponse, false, IiopSession.SpduIndication.kSCONpos_cnf, false, IiopSession.SessionState.DataTransfer, true, 1));
                // A negative confirm or a timer indication while awaiting the connect response
                // both lead to Disconnecting.
                this.RegisterRule(new StateTransition(IiopSession.SessionState.AwaitingConnectResponse, false, IiopSession.SpduIndication.kSCONneg_cnf, false, IiopSession.SessionState.Disconnecting, true, 1));
                this.RegisterRule(new StateTransition(IiopSession.SessionState.AwaitingConnectResponse, false, IiopSession.SpduIndication.kTIMind, false, IiopSession.SessionState.Disconnecting, true, 1));
                this.RegisterRule(new StateTransition(IiopSession.SessionState.DataTransfer, true, IiopSession.SpduIndication.kSRELind, true, IiopSession.SessionState.AwaitingRelease, false, 1));
                this.RegisterRule(new StateTransition(IiopSession.SessionState.AwaitingRelease, false, IiopSession.SpduIndication.kSRELpos_cnf, false, IiopSession.SessionState.Disconnecting, true, 1));
                this.RegisterRule(new StateTransition(IiopSession.SessionState.Disconnecting, true, IiopSession.SpduIndication.kTDISind, true, IiopSession.SessionState.kStaClosed, false, 1));
                // kSUABind is accepted in DataTransfer with or without the token, and in
                // AwaitingRelease.
                this.RegisterRule(new StateTransition(IiopSession.SessionState.DataTransfer, true, IiopSession.SpduIndication.kSUABind, false, IiopSession.SessionState.Disconnecting, true, 1));
                this.RegisterRule(new StateTransition(IiopSession.SessionState.DataTransfer, false, IiopSession.SpduIndication.kSUABind, false, IiopSession.SessionState.Disconnecting, true, 1));
                this.RegisterRule(new StateTransition(IiopSession.SessionState.AwaitingRelease, false, IiopSession.SpduIndication.kSUABind, false, IiopSession.SessionState.Disconnecting, true, 1));
                // Probe rules, carrying fuReq 0x20, keep the token exactly as it was in both
                // directions.
                this.RegisterRule(new StateTransition(IiopSession.SessionState.DataTransfer, false, IiopSession.SpduIndication.kSTDind, true, IiopSession.SessionState.DataTransfer, false, 0x20));
                this.RegisterRule(new StateTransition(IiopSession.SessionState.DataTransfer, true, IiopSession.SpduIndication.kSTDind, true, IiopSession.SessionState.DataTransfer, true, 0x20));
                this.RegisterRule(new StateTransition(IiopSession.SessionState.DataTransfer, false, IiopSession.SpduIndication.kSTDind, false, IiopSession.SessionState.DataTransfer, false, 0x20));
                this.RegisterRule(new StateTransition(IiopSession.SessionState.DataTransfer, true, IiopSession.SpduIndication.kSTDind, false, IiopSession.SessionState.DataTransfer, true, 0x20));
                this.RegisterRule(new StateTransition(IiopSession.SessionState.AwaitingRelease, false, IiopSession.SpduIndication.kSTDind, false, IiopSession.SessionState.AwaitingRelease, false, 0x20));
                // Expedited-data rules, carrying fuReq 4 and used by cancel, also leave the token
                // unchanged in both directions.
                this.RegisterRule(new StateTransition(IiopSession.SessionState.DataTransfer, false, IiopSession.SpduIndication.kSEDind, true, IiopSession.SessionState.DataTransfer, false, 4));
                this.RegisterRule(new StateTransition(IiopSession.SessionState.DataTransfer, true, IiopSession.SpduIndication.kSEDind, true, IiopSession.SessionState.DataTransfer, true, 4));
                this.RegisterRule(new StateTransition(IiopSession.SessionState.DataTransfer, false, IiopSession.SpduIndication.kSEDind, false, IiopSession.SessionState.DataTransfer, false, 4));
                this.RegisterRule(new StateTransition(IiopSession.SessionState.DataTransfer, true, IiopSession.SpduIndication.kSEDind, false, IiopSession.SessionState.DataTransfer, true, 4));
                this.RegisterRule(new StateTransition(IiopSession.SessionState.DataTransfer, false, IiopSession.SpduIndication.kSPERind, false, IiopSession.SessionState.DataTransfer, true, 0x10));
                // kSUERind enters Resynchronizing without the token, and an incoming give-token
                // there returns to DataTransfer holding it.
                this.RegisterRule(new StateTransition(IiopSession.SessionState.DataTransfer, false, IiopSession.SpduIndication.kSUERind, true, IiopSession.SessionState.Resynchronizing, false, 0x10));
                this.RegisterRule(new StateTransition(IiopSession.SessionState.Resynchronizing, false, IiopSession.SpduIndication.kSNDGTind, false, IiopSession.SessionState.DataTransfer, true, 0x10));
                this.RegisterRule(new StateTransition(IiopSession.SessionState.Resynchronizing, false, IiopSession.SpduIndication.kSNDind, false, IiopSession.SessionState.Resynchronizing, false, 0x10));
                this.RegisterRule(new StateTransition(IiopSession.SessionState.Resynchronizing, false, IiopSession.SpduIndication.kSPTind, false, IiopSession.SessionState.Resynchronizing, false, 0x10));
            }

            /// <summary>
            /// Builds the key from the rule's own fields; Hashtable.Add throws ArgumentException if
            /// an equal key is already registered.
            /// </summary>
            internal void RegisterRule(StateTransition rule)
            {
                SessionEvent key = new SessionEvent(rule.state, rule.ownsDataToken, rule.indication, rule.outgoing, rule.fuReq);
                this.Add(key, rule);
            }

            /// <summary>
            /// Returns null when no rule has an equal key, which ApplyTransition treats as a
            /// protocol error.
            /// </summary>
            internal StateTransition FindRule(IiopSession.SessionState state, bool ownsDataToken, IiopSession.SpduIndication indication, bool outgoing, int fuReq)
            {
                SessionEvent key = new SessionEvent(state, ownsDataToken, indication, outgoing, fuReq);
                return (StateTransition) this[key];
            }
        }

        /// <summary>
        /// Reaches the table only through SessionEvent keys; kSPABind is special-cased in
        /// ApplyTransition and never looked up.
        /// </summary>
        internal enum SpduIndication
        {
            TransportConnectConfirm = 1,
            kTDISind = 2,
            kSUABind = 3,
            kSPABind = 4,
            kSABNRind = 5,
            kSCONind = 6,
            kSCONpos_cnf = 7,
            kSCONneg_cnf = 8,
            kSNDind = 9,
            kSTDind = 10,
            kSEDind = 11,
            kSPTind = 13,
            kSRELind = 14,
            kSRELpos_cnf = 15,
            kSNDGTind = 0x11,
            kSUERind = 0x12,
            kSPERind = 0x13,
            kTIMind = 20
        }

        /// <summary>
        /// The numbers matter: refuse reasons, abort reasons, report codes and cancel errors from
        /// the wire are cast straight to this type, and gDiagAbort matches on the numeric values.
        /// </summary>
        private enum AbortReason
        {
            NOREASON = 1,
            PROTOCOL = 2,
            BufferManager = 3,
            KILL = 4,
            SHUTDOWN = 5,
            SPAWN = 6,
            TDIS = 7,
            ADDRNOTAVAIL = 8,
            HOSTUNREACH = 9,
            NETUNREACH = 10,
            NETDOWN = 11,
            NOBUFS = 12,
            CONNREFUSED = 13,
            ADDRINUSE = 14,
            TIMEDOUT = 15,
            TREPLIMIT = 0x10,
            TIMEOUT = 0x11,
            OutOfMemory = 0x12,
            TRMGRLOAD = 0x13,
            CONNRESET = 20,
            NETWORK = 0x15,
            INTERNAL = 0x16,
            LBLANKS = 0x17,
            TBLANKS = 0x18,
            BLANKS = 0x19,
            RANGE = 0x1a,
            FORMAT = 0x1b,
            NOSEP = 0x1c,
            NUMSEP = 0x1d,
            FSEP = 30,
            LSEP = 0x1f,
            MAXVAL = 0x20,
            NUM = 0x21,
            NEG = 0x22,
            ZERO = 0x23,
            MAXLEN = 0x24,
            ZEROLEN = 0x25,
            MINLEN = 0x26,
            TRPOLL = 0x27,
            LOADLIMIT = 0x28,
            MAXSESSIONS = 0x29,
            USER = 0x2a,
            SpduError = 0x2b,
            KEY = 0x2c,
            IDLE = 0x2d,
            HOSTLKUP = 0x2e,
            SERVICELKUP = 0x2f,
            CRASH = 0x30,
            CONV = 0x31,
            USEREXCPT = 50,
            SYSTEMEXCPT = 0x33,
            MSGERROR = 0x34,
            NOTC = 0x35,
            ENCRYPT = 0x36,
            DECRYPT = 0x37,
            OBJECTKEY = 0x38,
            OPERATION = 0x39,
            RPC = 0x3a,
            PORT = 0x3b,
            SOCKET = 60,
            STREAM = 0x3d,
            UNKNOWN = 0x3e,
            SSLHANDSHAKE = 0x3f,
            CIPHERSUITE = 0x40
        }

        /// <summary>
        /// The numbers must match gDiagAbort's second column for GetDiagnosticCode to find a row.
        /// </summary>
        private enum AbortSource
        {
            REMOTE = 1,
            LOCAL = 2,
            TRANSPORT = 3,
            USER = 4,
            SERVICE = 5,
            REFUSE = 6
        }

        /// <summary>
        /// Only kStaAborted is entered without a table rule; IsConnected and Disconnect test for
        /// it, and IsAuthenticated tests for Idle.
        /// </summary>
        internal enum SessionState
        {
            Idle = 1,
            AwaitingConnectConfirm = 2,
            AwaitingConnectResponse = 3,
            DataTransfer = 4,
            AwaitingRelease = 5,
            Disconnecting = 6,
            kStaClosed = 7,
            kStaAborted = 8,
            Resynchronizing = 9
        }
    }
}
