/*
 * PacketBase.Read builds this with value 0 for ids in the integer range, then fills data through
 * ReadFrom.
 */
namespace App.Core
{
	/// <summary>Attribute holding an int32 value.</summary>
	internal class IntegerPacket : PacketBase
	{
		internal int data;

		internal IntegerPacket(SspAttribute id, int data)
		{
			this.id = id;
			this.data = data;
			// Four is the byte size of the int32 value.
			this.length = 4;
		}

		internal override void WriteTo(WireWriter ostream)
		{
			ostream.WriteInt((int)id);
			ostream.WriteInt(length);
			ostream.WriteInt(data);
		}

		internal override void ReadFrom(WireReader istream)
		{
			data = istream.ReadInt();
		}
	}
}
