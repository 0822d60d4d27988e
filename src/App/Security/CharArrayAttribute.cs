/*
 * CHAR-typed SSP element whose payload is read as a character array; Clone gives a new instance
 * the same id, length and payload.
 */
using App.Core;
using App.Resources;

namespace App.Security
{
	internal class CharArrayAttribute : SspElement
	{
		public CharArrayAttribute(ColumnDescriptorId id, int length)
			: base(SspDataType.kSSP_TYPE_CHAR, id, length)
		{
		}

		public override object Clone()
		{
			CharArrayAttribute clone = new CharArrayAttribute(GetElementId(), GetLength());
			clone.SetPayload(GetPayload());
			return clone;
		}

		internal override void Deserialize(WireReader reader)
		{
			SetPayload(reader.ReadCharArray());
		}
	}
}
