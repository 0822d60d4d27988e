/*
 * Three large-object kinds numbered 0 to 2, with unknown as 0, the default.
 */
namespace App.Core
{
	internal enum LobType
	{
		kSSP_LOBTYPE_UNKNOWN,
		kSSP_LOBTYPE_BLOB,
		kSSP_LOBTYPE_CLOB
	}
}
