/*
 * Reads multi-byte numbers in network (big-endian) order from a stream. BinaryReader reads its
 * usual little-endian value and the bytes are then reversed, so it suits data written by
 * BigEndianWriter. Single bytes and byte arrays pass through unchanged.
 */
namespace App.Core
{
    using System;

    internal class BigEndianReader : System.IO.BinaryReader
    {
        public BigEndianReader(System.IO.Stream istream, bool bigEndian)
            : base(istream)
        {
        }

        public override short ReadInt16()
        {
            short d = base.ReadInt16();
            // NetworkToHostOrder swaps bytes on little-endian hosts and leaves them alone on
            // big-endian ones.
            return System.Net.IPAddress.NetworkToHostOrder(d);
        }

        public override int ReadInt32()
        {
            int d = base.ReadInt32();
            return System.Net.IPAddress.NetworkToHostOrder(d);
        }

        public override long ReadInt64()
        {
            long d = base.ReadInt64();
            return System.Net.IPAddress.NetworkToHostOrder(d);
        }

        public override ushort ReadUInt16()
        {
            return (ushort)System.Net.IPAddress.NetworkToHostOrder((short)base.ReadUInt16());
        }

        public override uint ReadUInt32()
        {
            return (uint)System.Net.IPAddress.NetworkToHostOrder((int)base.ReadUInt32());
        }

        public override ulong ReadUInt64()
        {
            return (ulong)System.Net.IPAddress.NetworkToHostOrder((long)base.ReadUInt64());
        }

        public override float ReadSingle()
        {
            // Floats have no NetworkToHostOrder overload, so the four bytes are reversed by hand;
            // on big-endian hosts they are used as read.
            byte[] value = base.ReadBytes(4);
            // Need to convert result from little endian to proper
            // host and to get this we need to "swap" the byte order
            if (BitConverter.IsLittleEndian)
            {
                byte temp = value[0];
                value[0] = value[3];
                value[3] = temp;
                temp = value[1];
                value[1] = value[2];
                value[2] = temp;
            }
            return System.BitConverter.ToSingle(value, 0); 
        }

        public override double ReadDouble()
        {
            // Doubles are swapped as a 64-bit integer and then reinterpreted as bits, which avoids
            // a manual eight-byte reversal.
            long l = System.Net.IPAddress.NetworkToHostOrder(base.ReadInt64());
            return System.BitConverter.Int64BitsToDouble(l);
        }

    }
}
