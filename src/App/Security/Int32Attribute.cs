using App.Core;
using App.Resources;

namespace App.Security
{
	internal class Int32Attribute : DescriptorAttribute
	{
		internal Int32Attribute(ColumnDescriptorId id)
			: base(SspDataType.kSSP_TYPE_INT32, id, 4)
		{
		}

		public override object Clone()
		{
			Int32Attribute clone = new Int32Attribute(GetId());
			clone.SetValue(GetValue());
			return clone;
		}

		internal override void ReadFrom(PacketReader reader)
		{
			SetValue(reader.ReadInt());
		}
	}
}
