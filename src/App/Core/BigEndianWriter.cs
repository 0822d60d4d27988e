/*
 * Writes integers and floating-point values in network (big-endian) byte order by swapping them
 * before handing them to BinaryWriter, the counterpart of BigEndianReader. It can also report how
 * many bytes it has written.
 */
using System;
using System.IO;
using System.Net;

namespace App.Core
{
    internal class BigEndianWriter : BinaryWriter
    {
        private long start_;

        public BigEndianWriter(Stream istream)
            : base(istream)
        {
            // Requires a stream that reports Position; BytesWritten measures from here.
            start_ = istream.Position;
        }

        public override void Write(ushort i)
        {
            base.Write(IPAddress.HostToNetworkOrder((short)i));
        }

        public override void Write(short i)
        {
            base.Write(IPAddress.HostToNetworkOrder(i));
        }

        public override void Write(uint i)
        {
            base.Write(IPAddress.HostToNetworkOrder((int)i));
        }

        public override void Write(int i)
        {
            base.Write(IPAddress.HostToNetworkOrder(i));
        }

        public override void Write(ulong i)
        {
            base.Write(IPAddress.HostToNetworkOrder((long)i));
        }

        public override void Write(long i)
        {
            base.Write(IPAddress.HostToNetworkOrder(i));
        }

        public override void Write(float f)
        {
            // Reverses the four bytes of the float by hand; on big-endian hosts the value is
            // already in network order.
            if (BitConverter.IsLittleEndian)
            {
                byte[] value = BitConverter.GetBytes(f);
                byte temp = value[0];
                value[0] = value[3];
                value[3] = temp;
                temp = value[1];
                value[1] = value[2];
                value[2] = temp;
                base.Write(value);
                return;
            }
            base.Write(f);
        }

        public override void Write(double d)
        {
            long bits = BitConverter.DoubleToInt64Bits(d);
            base.Write(IPAddress.HostToNetworkOrder(bits));
        }

        public override void Write(decimal value)
        {
            // Decimals have no big-endian form here, so writing one always throws.
            throw new NotSupportedException();
        }

        public long BytesWritten()
        {
            // For example, a writer created at position 10 that then writes one int and one float
            // leaves position 18 and returns 8.
            return BaseStream.Position - start_;
        }
    }
}
