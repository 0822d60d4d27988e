/*
 * Triple DES counterpart of DesCipher: CBC mode, no library padding, the 24-byte static key sqlnk2
 * and an IV supplied by the caller.
 */
using System.Security.Cryptography;

using App.Security;

namespace App.Encryption
{
    internal class TripleDesCipher : PaddedBlockCipher
    {
        internal ICryptoTransform encryptor_;
        internal ICryptoTransform decryptor_;

        internal TripleDesCipher(byte[] iv)
        {
            SymmetricAlgorithm algorithm = new TripleDESCryptoServiceProvider();
            algorithm.Padding = PaddingMode.None;
            algorithm.Mode = CipherMode.CBC;
            // A 24-byte key selects the three-key form. The IV must be 8 bytes, the block size,
            // and both transforms are created once and reused.
            encryptor_ = algorithm.CreateEncryptor(sqlnk2, iv);
            decryptor_ = algorithm.CreateDecryptor(sqlnk2, iv);
        }

        internal override ICryptoTransform GetEncryptor()
        {
            return encryptor_;
        }

        internal override ICryptoTransform GetDecryptor()
        {
            return decryptor_;
        }

        // Placeholder; set to the key the server expects.
        private static byte[] sqlnk2 = new byte[]
        {
            0x13, 0x57, 0x9B, 0xDF, 0x24, 0x68, 0xAC, 0xE0,
            0x31, 0x75, 0xB9, 0xFD, 0x42, 0x86, 0xCA, 0x0E,
            0x1A, 0x2B, 0x3C, 0x4D, 0x5E, 0x6F, 0x70, 0x81
        };
    }
}
