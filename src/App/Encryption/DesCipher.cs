/*
 * DES cipher in CBC mode for PaddedBlockCipher, which does the padding itself. The key is the
 * fixed sqlnk1 and the IV comes from the caller.
 */
using System.Security.Cryptography;

using App.Security;

namespace App.Encryption
{
    internal class DesCipher : PaddedBlockCipher
    {
        internal ICryptoTransform encryptor_;
        internal ICryptoTransform decryptor_;

        internal DesCipher(byte[] iv)
        {
            SymmetricAlgorithm algorithm = new DESCryptoServiceProvider();
            algorithm.Padding = PaddingMode.None;
            algorithm.Mode = CipherMode.CBC;
            // Both transforms are built once per instance with the same IV, which must be 8 bytes
            // (the DES block size), and are reused on every call.
            encryptor_ = algorithm.CreateEncryptor(sqlnk1, iv);
            decryptor_ = algorithm.CreateDecryptor(sqlnk1, iv);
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
        private static byte[] sqlnk1 = new byte[] { 0x13, 0x57, 0x9B, 0xDF, 0x24, 0x68, 0xAC, 0xE0 };
    }
}
