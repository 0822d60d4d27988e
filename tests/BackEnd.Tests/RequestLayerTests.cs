/*
 * Drives the request-encoding layer without a network. A codec chain built from a version factory
 * writes into the Wire double, which captures the bytes sent and replays a fixed big-endian reply
 * built by Be. Each test compares the captured request byte for byte with an expected Be sequence.
 * It then checks what the chain decoded from the reply: a statement reference and result state, a
 * server error turned into an exception, or property values written back into the caller's
 * parameters. Codecs are added to the chain before send, and their order sets the order of groups
 * on the wire.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;
using App.Core;
using App.Encryption;
using App.Resources;
using App.Security;
using BriveNia.SuiteAnalyticsConnect;
using ConnectionPooling;
using Connections;
using Xunit;

namespace BackEnd.Tests
{
    public class RequestLayerTests
    {
        // Transport double: keeps the encoded request and answers with fixed reply bytes.
        private sealed class Wire : ConnectionBase
        {
            /// <summary>
            /// One buffer for the whole test: CreateRequest hands back this same instance every
            /// time, so Send sees exactly what the chain wrote into it.
            /// </summary>
            private readonly RequestStream request_ = new RequestStream(12, false, null);
            private readonly byte[] reply_;
            internal byte[] Sent;
            internal Wire(byte[] reply) { reply_ = reply; }
            internal override RequestStream CreateRequest() => request_;
            /// <summary>
            /// Copies only from the begin offset up to the current position, so room kept ahead of
            /// the begin offset and unused capacity stay out of Sent.
            /// </summary>
            internal override void Send(RequestStream r) => Sent = r.GetBuffer()[r.GetBeginOffset()..(int)r.Position];
            /// <summary>
            /// A fresh stream per call means every Receive reads the reply from its first byte.
            /// </summary>
            internal override Stream Receive() => new MemoryStream(reply_);
            internal override PooledMemoryStream Open(OpenAccessSession session) => throw new NotSupportedException();
            internal override bool IsConnected() => true;
            internal override void Disconnect(bool connecting) { }
            internal override void SetTransform(ByteTransform message) { }
            internal override bool Cancel() => true;
            internal override ConnectionStringBuilderBase Settings() => null;
            internal override void SetConnectionTimeout(int timeout) { }
            internal override void SetReadTimeout(int timeout) { }
            internal override bool IsCancelEnabled() => true;
            internal override bool IsDeadConnectionCheckEnabled() => false;
            internal override bool IsAuthenticated() => true;
            internal override Connection.ConnectionState2 GetTransportState() => default;
        }

        private sealed class Context : RequestBase
        {
            /// <summary>
            /// Ties the context to the factory under test and to a new session chain from that
            /// factory, so codecs added through Chain() are sent through it.
            /// </summary>
            internal Context(ReferenceKind kind, ProviderBase ssp) : base(kind) { SetSsp(ssp); SetChain(ssp.CreateSspSession()); }
            internal override void Process(ErrorsHandler errors) { }
        }

        // Big-endian bytes: int/uint 4, short 2, byte 1, string = i32 byte count + ASCII.
        private static byte[] Be(params object[] parts)
        {
            // Example: Be(1, "ab") gives 00 00 00 01 00 00 00 02 61 62. Numeric literals are int
            // unless cast, so (byte)2 and (short)2 need their casts to take one and two bytes;
            // values of any other type add nothing.
            var s = new List<byte>();
            foreach (object p in parts)
            {
                switch (p)
                {
                    case int i: var b4 = new byte[4]; BinaryPrimitives.WriteInt32BigEndian(b4, i); s.AddRange(b4); break;
                    case uint u: var u4 = new byte[4]; BinaryPrimitives.WriteUInt32BigEndian(u4, u); s.AddRange(u4); break;
                    case short h: var b2 = new byte[2]; BinaryPrimitives.WriteInt16BigEndian(b2, h); s.AddRange(b2); break;
                    case byte b: s.Add(b); break;
                    // The count goes through Be as an int, so the length prefix is always four
                    // bytes ahead of the ASCII bytes.
                    case string t: s.AddRange(Be(Encoding.ASCII.GetByteCount(t))); s.AddRange(Encoding.ASCII.GetBytes(t)); break;
                }
            }
            return s.ToArray();
        }

        /// <summary>
        /// Closes each codec's group, both in the expected requests and in the canned replies.
        /// </summary>
        private const byte CC = 0xCC;

        [Fact]
        public void StatementBatchEncodesOpenAndExecDirectAndReadsTheirReplies()
        {
            var ssp = new Version8Factory(null, 0x05040000);
            var stmt = new Context(ReferenceKind.kSSP_REFNUM_STMT, ssp);
            stmt.Chain().AddCodec(ssp.CreateOpenSessionCall(7, stmt, null));
            ExecuteDirectCall exec = ssp.CreateExecuteDirectCall("SELECT 1", "", stmt, null);
            stmt.Chain().AddCodec(exec);
            // The reply's first group carries 42, which the test expects to become the statement
            // reference, and the second carries -1, expected back as the row count.
            var wire = new Wire(Be(8, 0, 2, 0, 16u, 4, 42, CC, 34u, 16, -1, 1, 0, 0, CC));

            stmt.Chain().send(wire, null);

            // version = SSP level 8, compression 2, 2 codecs; OPEN carries the session ref, EXECDIRECT ref 0 (batched).
            Assert.Equal(Be(8, 2, 2, 16u, 4, 7, CC, 34u, 20, 0, "SELECT 1", "", CC), wire.Sent);
            Assert.Equal(42, stmt.Reference);
            Assert.Equal(SspResultKind.kSSP_RESULT_CURSOR, exec.getResultAvailable());
            Assert.Equal(-1, exec.getRowCount());
        }

        [Fact]
        public void ErrorReplyRaisesOpenAccessExceptionWithServerMessage()
        {
            var ssp = new AbortSpdu.Version9Factory(null, 0x05040000);
            var stmt = new Context(ReferenceKind.kSSP_REFNUM_STMT, ssp);
            stmt.Chain().AddCodec(ssp.CreateExecuteDirectCall("SELECT * FROM T", "", stmt, null));
            // The failing session's length covers a payload the client must skip to reach 0xCC.
            byte[] diag = Be(1, "[42S02]Table T not found", 208, (short)2, (short)6, 34u, 0, 0);
            // diag is built first so that its exact byte count can be written as the int just
            // ahead of it, followed by the block itself and the closing CC.
            var reply = new List<byte>(Be(9, 2, 1, 1, 34u, 16, 0, 0, 0, 0, CC, 11u, diag.Length));
            reply.AddRange(diag);
            reply.Add(CC);

            // The exception comes out of send itself, so the error is decoded while the reply is
            // read, not in a later call.
            var ex = Assert.Throws<OpenAccessException>(() => stmt.Chain().send(new Wire(reply.ToArray()), null));

            Assert.Contains("Table T not found", ex.Message);
            // The SQLSTATE is expected to come from the bracketed prefix of the server text, with
            // the rest of the text kept in Message.
            Assert.Equal("42S02", ex.SqlState);
        }

        [Fact]
        public void PropertyGetReplyIsDecodedIntoTheValuesAsked()
        {
            var ssp = new Version8Factory(null, 0x05040000);
            // Reference 5 is the value the PROVIDE request must carry as its ref.
            var session = new Context(ReferenceKind.kSSP_REFNUM_SESSION, ssp) { Reference = 5 };
            var asked = new[]
            {
                new ProtocolParameter(ConnectionPropertyId.kSSP_PID_PACKETSIZE, SspDataType.kSSP_TYPE_INT32),
                new ProtocolParameter(ConnectionPropertyId.kSSP_PID_DATASOURCENAME, SspDataType.kSSP_TYPE_CHAR),
            };
            // The reply lists the two values in the order they were asked: an int for the first
            // and a length-prefixed string for the second.
            var wire = new Wire(Be(8, 0, 1, 0, 19u, 16, 2, 32000, "dsn1", CC));

            // Results are written back into the asked objects rather than returned, which is why
            // the asserts read asked[0] and asked[1].
            session.DispatchPrepared(asked, wire, null);

            // PROVIDE: ref, ctx kind 2 (session), mode 2 (GET), count, {pid, type} without values.
            Assert.Equal(Be(8, 2, 1, 19u, 20, 5, (byte)2, (byte)2, 2, 2010, (byte)3, 2016, (byte)4, CC), wire.Sent);
            Assert.Equal(32000, asked[0].GetIntValue());
            Assert.Equal("dsn1", asked[1].GetStringValue());
        }
    }
}
