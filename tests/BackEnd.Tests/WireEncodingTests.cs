/*
 * Checks the binary encodings used on the wire. A WireWriter writes a fixed sequence of values to
 * a memory stream, and the result is compared byte for byte with the settled layout. The stream is
 * then rewound and read back in the same order by a WireReader. Two smaller tests check that an
 * empty ProtectedString encodes to nothing and that an encoded RequestMessage, read back through
 * MessageReader, keeps its header length.
 */
using System;
using System.IO;
using System.Text;
using App.Connections;
using App.Core;
using ConnectionPooling;
using Xunit;

namespace BackEnd.Tests
{
    public class WireEncodingTests
    {
        // Big-endian int32-counted strings (-1 null), int32 indicators, int16 date/time parts,
        // uint32 nanoseconds, self-delimiting BCD (ndigits, scale, packed digits + sign nibble).
        [Fact]
        public void WireWriterAndReaderRoundTripThePrimitivesInTheSettledLayout()
        {
            MemoryStream stream = new MemoryStream();
            WireWriter writer = new WireWriter(ServerEncoding.AsciiEncoding);
            writer.SetStream(stream);
            // The added ticks give the timestamp a sub-second part. The date and time writes drop
            // it, so the time read back equals a whole-second TimeSpan, while ReadTimestamp must
            // restore the full value.
            DateTime stamp = new DateTime(2024, 2, 29, 23, 59, 58).AddTicks(1234567);
            writer.WriteString("abc");
            writer.WriteString(null);
            writer.WriteIndicator(SspIndicator.kSSP_INDICATOR_NULL);
            writer.WriteIndicator(SspIndicator.FromValue(5));
            writer.WriteDate(stamp);
            writer.WriteTimeSpan(stamp.TimeOfDay);
            writer.WriteTimestamp(stamp);
            writer.WriteDecimal(-123.45m);
            // The long overload is paired with ReadBigInt on the read side.
            writer.WriteDecimal(7L);
            Assert.Equal(new byte[] {
                0, 0, 0, 3, (byte)'a', (byte)'b', (byte)'c', 0xFF, 0xFF, 0xFF, 0xFF,
                0xFF, 0xFF, 0xFF, 0xFF, 0, 0, 0, 5,
                0x07, 0xE8, 0, 2, 0, 29, 0, 23, 0, 59, 0, 58,
                0x07, 0xE8, 0, 2, 0, 29, 0, 23, 0, 59, 0, 58, 0x07, 0x5B, 0xCC, 0xBC,
                5, 2, 0x12, 0x34, 0x5D, 1, 0, 0x7C }, stream.ToArray());
            // The writer leaves the position at the end, so without the rewind the first read
            // would start past the data.
            stream.Position = 0;
            WireReader reader = new WireReader(ServerEncoding.AsciiEncoding);
            reader.SetStream(stream);
            Assert.Equal("abc", reader.ReadString());
            Assert.Null(reader.ReadString());
            // Same, not Equal: the null indicator must come back as the shared static instance.
            Assert.Same(SspIndicator.kSSP_INDICATOR_NULL, reader.ReadIndicator());
            SspIndicator data = reader.ReadIndicator();
            Assert.True(data.isData());
            Assert.Equal(5, data.IndicatorValue());
            Assert.Equal(stamp.Date, reader.ReadDate());
            Assert.Equal(new TimeSpan(23, 59, 58), reader.ReadTime());
            Assert.Equal(stamp, reader.ReadTimestamp());
            Assert.Equal(-123.45m, reader.ReadDecimal());
            Assert.Equal(7L, reader.ReadBigInt());
            // Position equal to length shows every written byte was consumed, with nothing left
            // unread.
            Assert.Equal(stream.Length, reader.GetPosition());
        }

        [Fact]
        public void EmptyProtectedStringEncodesAsNoBytes()
        {
            Assert.Empty(new ProtectedString("").GetEncodedByteArray(Encoding.UTF8));
        }

        // The request header read back holds the body length that the writer put in the message header.
        [Fact]
        public void RequestMessageReadBackKeepsItsMessageLength()
        {
            MemoryStream stream = new MemoryStream();
            new RequestMessage(7, 5, new byte[] { 1, 2, 3 }, Encoding.ASCII.GetBytes("op")).encode(stream);
            // Appends five zero bytes after the encoded message, so the stream extends past it
            // before being read back.
            stream.Write(new byte[5]);
            stream.Position = 0;
            // The first reader parses the header from the start of the stream. The second is built
            // on the same stream with that header's IIOP part and must report the same message
            // length, with a data length of 5.
            MessageHeader header = new MessageReader(stream).getIIOPFormat();
            MessageReader request = new MessageReader(stream, header.GetIiop());
            Assert.Equal(header.GetMsgLength(), request.getIIOPFormat().GetMsgLength());
            Assert.Equal(5, request.getIIOP().GetDataLength());
        }
    }
}
