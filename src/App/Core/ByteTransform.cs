/*
 * Base for in-place byte ciphers whose Encrypt and Decrypt return a length.
 */
namespace App.Core
{
    internal abstract class ByteTransform
    {
        internal abstract int Encrypt(byte[] bytes, int offset, int length);
        internal abstract int Decrypt(byte[] bytes, int offset, int length);
    }
}
