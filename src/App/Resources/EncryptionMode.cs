/*
 * Two-value enumeration for encryption mode, where NoEncryption is the zero default.
 */
namespace App.Resources
{
	internal enum EncryptionMode
	{
		NoEncryption,
		SSL
	}
}
