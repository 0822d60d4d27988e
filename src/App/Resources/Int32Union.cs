namespace App.Resources
{
	using System.Runtime.InteropServices;

	/// <summary>An int32 overlaid with its four bytes; B0 is the least significant on little-endian hosts.</summary>
	[StructLayout(LayoutKind.Explicit)]
	internal struct Int32Union
	{
		[FieldOffset(0)]
		internal int Int32;

		[FieldOffset(0)]
		internal byte B0;

		[FieldOffset(1)]
		internal byte B1;

		[FieldOffset(2)]
		internal byte B2;

		[FieldOffset(3)]
		internal byte B3;
	}
}
