namespace App.Core
{
	/// <summary>Connect-phase attribute: int32 id, int32 value length, value.</summary>
	internal abstract class PacketBase
	{
		internal SspAttribute id;
		internal int length;

		/// <summary>Writes id, length and value.</summary>
		internal abstract void WriteTo(WireWriter ostream);

		/// <summary>Reads the value (id and length already read).</summary>
		internal abstract void ReadFrom(WireReader istream);

		/// <summary>Reads one attribute; unknown ids are skipped and give null.</summary>
		internal static PacketBase Read(WireReader istream)
		{
			SspAttribute id = (SspAttribute)istream.ReadInt();
			int length = istream.ReadInt();
			PacketBase packet;
			switch (id)
			{
			case SspAttribute.kSSP_ATTR_INFO_CHARSET:
			case SspAttribute.kSSP_ATTR_INFO_CLIENTPRODVERSION:
				packet = new StringPacket(id, null);
				break;
			case SspAttribute.kSSP_ATTR_INFO_ENC_INITVECT:
				packet = new App.Security.Packet(id, new byte[0]);
				break;
			default:
				if (id < SspAttribute.kSSP_ATTR_REQUESTED_MINSSP || id > SspAttribute.kSSP_ATTR_INFO_ENCRYPTION)
				{
					istream.Skip(length);
					return null;
				}
				packet = new IntegerPacket(id, 0);
				break;
			}
			packet.length = length;
			packet.ReadFrom(istream);
			return packet;
		}
	}
}
