using System.IO;
using App.Core;
using Xunit;

namespace BackEnd.Tests
{
    public class WireEncodingTests
    {
        [Fact]
        public void BigEndianWriterAndReaderRoundTripMostSignificantByteFirst()
        {
            var stream = new MemoryStream();
            var writer = new BigEndianWriter(stream);
            writer.Write((short)-2);
            writer.Write(0x01020304);
            writer.Write(1.5d);
            writer.Flush();
            Assert.Equal(new byte[] { 0xFF, 0xFE, 1, 2, 3, 4 }, stream.ToArray()[..6]);
            stream.Position = 0;
            var reader = new BigEndianReader(stream, true);
            Assert.Equal(-2, reader.ReadInt16());
            Assert.Equal(0x01020304, reader.ReadInt32());
            Assert.Equal(1.5d, reader.ReadDouble());
        }
    }
}
