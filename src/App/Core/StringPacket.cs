/*
 * PacketBase.Read builds this for the charset and client version attributes; it is written as id,
 * length, then a counted string.
 */
namespace App.Core
{
	/// <summary>Attribute holding a string (int32 byte count + bytes).</summary>
	internal class StringPacket : PacketBase
	{
		internal string data;

		internal StringPacket(SspAttribute id, string data)
		{
			this.id = id;
			this.data = data;
		}

		internal override void WriteTo(WireWriter ostream)
		{
			// Counts the string's bytes in the session charset plus the 4-byte count prefix, e.g.
			// "abc" in ASCII gives 7.
			length = ostream.GetEncoding().realEncoding.GetByteCount(data) + 4;
			ostream.WriteInt((int)id);
			ostream.WriteInt(length);
			ostream.WriteString(data);
		}

		internal override void ReadFrom(WireReader istream)
		{
			data = istream.ReadString();
		}
	}
}
