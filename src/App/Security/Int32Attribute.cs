/*
 * SSP element of fixed length 4 whose payload is read as a single int; Clone gives a new instance
 * the same id and payload.
 */
using App.Core;
using App.Resources;

namespace App.Security
{
	internal class Int32Attribute : SspElement
	{
		internal Int32Attribute(ColumnDescriptorId id)
			: base(SspDataType.kSSP_TYPE_INT32, id, 4)
		{
		}

		public override object Clone()
		{
			Int32Attribute clone = new Int32Attribute(GetElementId());
			clone.SetPayload(GetPayload());
			return clone;
		}

		internal override void Deserialize(WireReader reader)
		{
			SetPayload(reader.ReadInt());
		}
	}
}
