using App.Core;
using App.Resources;

namespace App.Security
{
	internal class CharArrayAttribute : DescriptorAttribute
	{
		public CharArrayAttribute(ColumnDescriptorId id, int length)
			: base(SspDataType.kSSP_TYPE_CHAR, id, length)
		{
		}

		public override object Clone()
		{
			CharArrayAttribute clone = new CharArrayAttribute(GetId(), GetLength());
			clone.SetValue(GetValue());
			return clone;
		}

		internal override void ReadFrom(PacketReader reader)
		{
			SetValue(reader.ReadCharArray());
		}
	}
}
