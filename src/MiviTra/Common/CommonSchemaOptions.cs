using System;

namespace MiviTra.Common
{
	/// <summary>
	/// Each named option takes one bit, so options can be combined with bitwise OR.
	/// </summary>
	[Flags]
	internal enum CommonSchemaOptions
	{
		ShowDescriptions = 0x1,
		IncludeSynonyms = 0x2,
		ShowColumnDefaults = 0x4,
		ShowParameterDefaults = 0x8,
		FixParameterDirections = 0x10,
		ShowProcedureDefinitions = 0x20,
		ShowViewDefinitions = 0x40,
		IgnoreUserPermissions = 0x80,
		/// <summary>
		/// Casting 0xFFFFFFFF to int gives -1, which sets all 32 bits, including bits that no named
		/// option uses.
		/// </summary>
		ShowAll = unchecked((int)0xFFFFFFFF)
	}
}
