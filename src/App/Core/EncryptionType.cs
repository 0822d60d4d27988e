/*
 * Four encryption choices numbered 0 to 3, with none as 0, the default.
 */
namespace App.Core
{
	internal enum EncryptionType
	{
		kSSP_ATTR_ENCRYPTION_NONE,
		kSSP_ATTR_ENCRYPTION_DES,
		kSSP_ATTR_ENCRYPTION_3DES,
		kSSP_ATTR_ENCRYPTION_BYTESWAP
	}
}
