/*
 * Encrypts and decrypts in place with block transforms, adding its own padding in which every
 * padding byte holds the padding length.
 */
using System.Security.Cryptography;

using App.Core;

namespace App.Security
{
    internal abstract class PaddedBlockCipher : ByteTransform
    {
        internal abstract ICryptoTransform GetEncryptor();

        internal abstract ICryptoTransform GetDecryptor();

        internal override int Encrypt(byte[] bytes, int offset, int length)
        {
            // There is always at least one byte of padding. With 8-byte blocks, 20 bytes encrypt
            // whole blocks at 0 and 8, pad bytes 20 to 23 with 4 and return 24, while 16 bytes add
            // a full block of 8s and also return 24. The buffer needs room for that padding past
            // offset plus length.
            int outputLength = (length / GetEncryptor().OutputBlockSize + 1) * GetEncryptor().OutputBlockSize;
            if (bytes != null)
            {
                int blockSize = GetEncryptor().InputBlockSize;
                int pos = offset;
                while (pos <= offset + length - blockSize)
                {
                    GetEncryptor().TransformBlock(bytes, pos, blockSize, bytes, pos);
                    pos += blockSize;
                }

                // pad the last block with the number of padding bytes
                int remaining = offset + length - pos;
                int padding = blockSize - remaining;
                for (int i = remaining; i < blockSize; i++)
                {
                    bytes[pos + i] = (byte)padding;
                }
                GetEncryptor().TransformBlock(bytes, pos, blockSize, bytes, pos);
            }
            return outputLength;
        }

        internal override int Decrypt(byte[] bytes, int offset, int length)
        {
            if (bytes != null)
            {
                int blockSize = GetDecryptor().InputBlockSize;
                // Transforms whole blocks in place and leaves the padding bytes in the buffer; the
                // returned 0 does not report a length.
                for (int pos = offset; pos < offset + length; pos += blockSize)
                {
                    GetDecryptor().TransformBlock(bytes, pos, blockSize, bytes, pos);
                }
            }
            return 0;
        }
    }
}
