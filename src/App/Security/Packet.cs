/*
 * Attribute packet holding raw bytes: WriteTo emits the id, the length and the data, and ReadFrom
 * refills the data.
 */
using App.Core;

namespace App.Security
{
    internal class Packet : PacketBase
    {
        internal byte[] data;

        internal Packet(SspAttribute id, byte[] data)
        {
            this.id = id;
            this.data = data;
            // Length counts the data plus 4, so 10 data bytes give 14.
            this.length = data.Length + 4;
        }

        override internal void WriteTo(WireWriter ostream)
        {
            ostream.WriteInt((int)id);
            ostream.WriteInt(length);
            ostream.WriteBytes(data);
        }

        override internal void ReadFrom(WireReader istream)
        {
            // Only the data is read; id keeps whatever value it already had.
            data = istream.ReadBytes();
            length = data.Length + 4;
        }
    }
}
