/*
 * Exercises the GIOP transport and the SSP connect handshake against a TcpListener on a loopback
 * port, with the test thread acting as server. The client side runs on a pool task because connect
 * and cancel block until the test answers. The test accepts the socket, reads one GIOP request
 * with ReadRequest and answers with Reply wrapping an SPDU, often one built by Accept. The session
 * key from the ACCEPT is then expected at the front of later client requests, and a cancel goes
 * over a second connection whose GIOP request ids start again at 1.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using App.Connections;
using App.Core;
using App.Resources;
using BriveNia.SuiteAnalyticsConnect;
using ConnectionPooling;
using Connections;
using Xunit;

namespace BackEnd.Tests
{
    // The test plays the server on a loopback listener; the client runs through IiopSession and SspConnector.
    public class SessionLayerTests
    {
        private static IiopSession NewSession(TcpListener server)
        {
            // The listener was bound to port 0 so the OS picks a free port; reading it back from
            // LocalEndpoint points the client at this same listener.
            int port = ((IPEndPoint)server.LocalEndpoint).Port;
            return new IiopSession(new ConnectionSettings(new StringBuilder("host=127.0.0.1;port=" + port + ";connection timeout=10")));
        }

        // Reads one GIOP request (default key/op: data at body offset 45); returns SPDU + payload.
        private static byte[] ReadRequest(Stream s, out int requestId)
        {
            // A GIOP header is 12 bytes. The check covers the magic, version 1.1, flags 0
            // (big-endian) and message type 0 (Request), and bytes 8 to 11 hold the body length
            // read next.
            byte[] header = ReadFully(s, 12);
            Assert.Equal(new byte[] { (byte)'G', (byte)'I', (byte)'O', (byte)'P', 1, 1, 0, 0 }, header[..8]);
            byte[] body = ReadFully(s, BigInt(header, 8));
            // The request id sits at body offset 4, after a four-byte service context count.
            requestId = BigInt(body, 4);
            // The int at offset 40 must equal the number of bytes from 45 to the end, so the
            // request carries one length-prefixed SPDU and nothing after it.
            Assert.Equal(body.Length - 45, BigInt(body, 40));
            return body[45..];
        }

        private static void Reply(Stream s, int requestId, byte[] spdu)
        {
            // 12 header bytes plus 17 body bytes come ahead of the SPDU. For a 10-byte SPDU the
            // array is 39 bytes and the size field at offset 8 is 27.
            byte[] m = new byte[29 + spdu.Length];
            Encoding.ASCII.GetBytes("GIOP").CopyTo(m, 0);
            // Version 1.1, flags 0 for big-endian, and message type 1, which GIOP uses for Reply.
            m[4] = 1; m[5] = 1; m[7] = 1;
            PutInt(m, 8, 17 + spdu.Length);
            // Offset 12 stays 0 as an empty service context count, and offset 20 stays 0, the GIOP
            // NO_EXCEPTION status. The SPDU length at 24 is followed by one zero byte, and the
            // SPDU starts at 29.
            PutInt(m, 16, requestId);
            PutInt(m, 24, spdu.Length);
            spdu.CopyTo(m, 29);
            s.Write(m, 0, m.Length);
        }

        private static byte[] Accept(int ssp, string charset)
        {
            MemoryStream payload = new MemoryStream();
            WireWriter w = new WireWriter(ServerEncoding.AsciiEncoding);
            w.SetStream(payload);
            // The payload is the preamble, a packet count and then the packets; the count of 5
            // must match the packets written below.
            w.WritePreamble();
            w.WriteInt(5);
            new IntegerPacket(SspAttribute.kSSP_ATTR_INFO_SERVERTYPE, 1).WriteTo(w);
            new IntegerPacket(SspAttribute.kSSP_ATTR_INFO_SERVERVERSION, 0x05040000).WriteTo(w);
            new IntegerPacket(SspAttribute.kSSP_ATTR_SELECTED_SSP, ssp).WriteTo(w);
            new IntegerPacket(SspAttribute.kSSP_ATTR_SELECTED_TYPES, 0x7FF).WriteTo(w);
            new StringPacket(SspAttribute.kSSP_ATTR_INFO_CHARSET, charset).WriteTo(w);
            byte[] p = payload.ToArray();
            // After its length byte the head carries the two-byte session key 0xAB 0xCD, which
            // later tests expect the client to put ahead of its requests. The last two bytes give
            // the payload length high byte first, so only its low 16 bits are kept.
            byte[] head = { 2, 0xAB, 0xCD, 14, 5, 1, 1, 2, 1, 6, 3, 2, 0, 0x35, 4, 8, 0x7F, 0xFF, 0xFF, 0xFF, 0x7F, 0xFF, 0xFF, 0xFF,
                7, 6, 127, 0, 0, 1, 0, 1, 8, 6, 127, 0, 0, 1, 0, 1, 9, (byte)(p.Length >> 8), (byte)p.Length };
            return head.Concat(p).ToArray();
        }

        // Runs the client connect while the test answers the CONNECT with reply(connectData).
        private static Task<ProviderBase> Connect(TcpListener server, IiopSession session, out TcpClient tcp, Func<byte[], byte[]> reply)
        {
            // Started on a pool thread because CreateProvider blocks on the CONNECT reply that
            // this thread has to write.
            Task<ProviderBase> client = Task.Run(() => SspConnector.CreateProvider(session, null));
            // Blocks until the client task has opened its socket.
            tcp = server.AcceptTcpClient();
            NetworkStream s = tcp.GetStream();
            // If the client stalls, Read throws after 10 seconds instead of hanging the test.
            s.ReadTimeout = 10000;
            byte[] connect = ReadRequest(s, out int id);
            // The CONNECT is the first request on a new socket, so its id must be 1.
            Assert.Equal(1, id);
            Reply(s, id, reply(connect));
            return client;
        }

        [Fact]
        public void ConnectCarriesSpduParametersAndAttributesAndAcceptKeepsVersionAndCharset()
        {
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            IiopSession session = NewSession(server);
            byte[] connect = null;
            Task<ProviderBase> client = Connect(server, session, out TcpClient tcp, c => { connect = c; return Accept(9, "UTF-8"); });
            Assert.True(client.Wait(10000));
            // keyLen 0, CONNECT, version, options 0x0E, units 0x0035, TDU sizes, calling selector 127.0.0.1:port, empty called.
            byte[] expected = { 0, 13, 5, 1, 1, 2, 1, 0x0E, 3, 2, 0, 0x35, 4, 8, 0x7F, 0xFF, 0xFF, 0xFF, 0x7F, 0xFF, 0xFF, 0xFF, 7, 6, 127, 0, 0, 1 };
            Assert.Equal(expected, connect[..28]);
            // The calling selector ends with the client's own local port, which the server sees as
            // the remote end of the accepted socket.
            Assert.Equal(((IPEndPoint)tcp.Client.RemoteEndPoint).Port, (connect[28] << 8) | connect[29]);
            Assert.Equal(new byte[] { 8, 0, 9 }, connect[30..33]);
            // The big-endian two-byte length at 33 must cover every byte from 35 on, the attribute
            // payload parsed next.
            Assert.Equal(connect.Length - 35, (connect[33] << 8) | connect[34]);
            WireReader r = new WireReader(ServerEncoding.AsciiEncoding);
            r.SetStream(new MemoryStream(connect[35..]));
            Assert.Equal(WireWriter.Preamble, r.ReadBytes(4));
            int count = r.ReadInt();
            PacketBase[] packets = Enumerable.Range(0, count).Select(i => PacketBase.Read(r)).ToArray();
            // Reading exactly count packets must end at the payload's end, so nothing follows the
            // last packet.
            Assert.Equal(connect.Length - 35, r.GetPosition());
            // Attributes 1, 2, 4, 5, [15 product version], 8: min/max SSP 7/9, client type 16, version 1, types 0x7FF.
            Assert.Equal(new[] { "1=7", "2=9", "4=16", "5=1", "8=2047" }, packets.OfType<IntegerPacket>().Select(p => (int)p.id + "=" + p.data));
            // Together with the five integer packets asserted above, this requires every remaining
            // packet to be a client product version string.
            Assert.Equal(count - 5, packets.OfType<StringPacket>().Count(p => p.id == SspAttribute.kSSP_ATTR_INFO_CLIENTPRODVERSION));
            ProviderBase provider = client.Result;
            // Selected SSP 9 in the ACCEPT is expected to choose the version 9 factory.
            Assert.IsType<AbortSpdu.Version9Factory>(provider);
            Assert.Equal(0x05040000, provider.GetServerVersion());
            // The charset sent as "UTF-8" must resolve to a .NET encoding, whose WebName is lower
            // case.
            Assert.Equal("utf-8", provider.ResolveEncoding(null).realEncoding.WebName);
            server.Stop();
        }

        [Theory]
        [InlineData(new byte[] { 0, 12, 6, 1, 40 }, (int)ErrorCode.SESMGR_REFUSE_LOADLIMIT)]
        [InlineData(new byte[] { 0, 25, 1, 1, 0, 6, 1, 3 }, (int)ErrorCode.SESSION_PABORT)]
        public void RefuseAndAbortBecomeErrorsAndCloseTheSession(byte[] answer, int error)
        {
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            IiopSession session = NewSession(server);
            Task<ProviderBase> client = Connect(server, session, out TcpClient tcp, c => answer);
            // Because the test uses Wait, the client task's OpenAccessException arrives wrapped in
            // an AggregateException.
            AggregateException ex = Assert.Throws<AggregateException>(() => client.Wait(10000));
            Assert.Equal(error, Assert.IsType<OpenAccessException>(ex.InnerException).Number);
            Assert.False(session.IsConnected());
            // A zero-byte read on the server side means the client closed its socket after the
            // refusal or abort.
            Assert.Equal(0, tcp.GetStream().Read(new byte[1], 0, 1));
            server.Stop();
        }

        [Fact]
        public void CancelOpensSecondConnectionAndSendsExpeditedDataWithPendingRequestId()
        {
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            IiopSession session = NewSession(server);
            // SSP 8 with an ASCII charset; for the rest of the test only the session key from this
            // ACCEPT matters.
            Assert.True(Connect(server, session, out TcpClient tcp, c => Accept(8, "ASCII")).Wait(10000));
            NetworkStream s = tcp.GetStream();
            RequestStream request = session.CreateRequest();
            WireWriter w = new WireWriter(ServerEncoding.AsciiEncoding);
            w.SetStream(request);
            // The payload is a single int 7, so the server sees the key, one more byte and then 0
            // 0 0 7.
            w.WriteInt(7);
            session.Send(request);
            // The data request (id 2) and the cancel both carry the session key from the ACCEPT.
            Assert.Equal(new byte[] { 2, 0xAB, 0xCD, 247, 0, 0, 0, 7 }, ReadRequest(s, out int pending));
            // Id 2 because the CONNECT used id 1 on this socket.
            Assert.Equal(2, pending);
            // Cancel runs on a task because it waits for the answer on the second connection, and
            // this thread has to send that answer.
            Task<bool> cancel = Task.Run(() => session.Cancel());
            NetworkStream c2 = server.AcceptTcpClient().GetStream();
            c2.ReadTimeout = 10000;
            byte[] exp = ReadRequest(c2, out int id);
            // The second socket numbers its own requests, so the cancel's GIOP id is 1.
            Assert.Equal(1, id);
            // The last four bytes are the pending request id 2, big-endian.
            byte[] expedited = { 2, 0xAB, 0xCD, 5, 5, 1, 0, 0, 0, 2 };
            Assert.Equal(expedited, exp);
            // Echoing the same bytes back is the answer under which Cancel is expected to return
            // true.
            Reply(c2, 1, expedited);
            Assert.True(cancel.Wait(10000));
            Assert.True(cancel.Result);
            server.Stop();
        }

        private static byte[] ReadFully(Stream s, int n)
        {
            byte[] b = new byte[n];
            // Stream.Read may return fewer bytes than asked, so the loop goes on until n bytes are
            // in. A return of 0 means the peer closed early and fails the assert instead of
            // looping forever.
            for (int at = 0, got; at < n; at += got)
            {
                Assert.True((got = s.Read(b, at, n - at)) > 0);
            }
            return b;
        }

        private static int BigInt(byte[] b, int at)
        {
            // Big-endian: {0, 0, 1, 2} gives 258.
            return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
        }

        private static void PutInt(byte[] b, int at, int v)
        {
            // Inverse of BigInt: 258 is written as 0, 0, 1, 2.
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }
    }
}
