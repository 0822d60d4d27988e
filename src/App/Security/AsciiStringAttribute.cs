using App.Core;
using App.Resources;

namespace App.Security
{
	internal class AsciiStringAttribute : DescriptorAttribute
	{
		public AsciiStringAttribute(ColumnDescriptorId id, int length)
			: base(SspDataType.kSSP_TYPE_CHAR, id, length)
		{
		}

		public override object Clone()
		{
			AsciiStringAttribute clone = new AsciiStringAttribute(GetId(), GetLength());
			clone.SetValue(GetValue());
			return clone;
		}

		internal override void ReadFrom(PacketReader reader)
		{
			SetValue(reader.ReadString(ServerEncoding.AsciiEncoding));
		}
	}
}
