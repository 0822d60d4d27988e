/*
 * CHAR-typed SSP element whose payload is read from the wire as an ASCII string; Clone gives a new
 * element the same id, length and payload.
 */
using App.Core;
using App.Resources;

namespace App.Security
{
	internal class AsciiStringAttribute : SspElement
	{
		public AsciiStringAttribute(ColumnDescriptorId id, int length)
			: base(SspDataType.kSSP_TYPE_CHAR, id, length)
		{
		}

		public override object Clone()
		{
			AsciiStringAttribute clone = new AsciiStringAttribute(GetElementId(), GetLength());
			clone.SetPayload(GetPayload());
			return clone;
		}

		internal override void Deserialize(WireReader reader)
		{
			SetPayload(reader.ReadString(ServerEncoding.AsciiEncoding));
		}
	}
}
