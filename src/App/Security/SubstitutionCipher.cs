/*
 * Byte-for-byte substitution whose table is a permutation of 0 to 255, shuffled from a seed taken
 * from the first two key bytes. Decrypt applies the inverse table, so decrypting encrypted bytes
 * restores them, and both methods return the length unchanged.
 */
using System;

using App.Core;

namespace App.Security
{
    internal class SubstitutionCipher : ByteTransform
    {
        private const int Multiplier = 205;
        private const int Increment = 29573;
        private const int Modulus = 139968;

        private int[] encryptTable_ = new int[256];
        private int[] decryptTable_ = new int[256];

        internal SubstitutionCipher(byte[] key)
        {
            // ToInt16 reads the first two key bytes in the machine's byte order.
            int seed = BitConverter.ToInt16(key, 0);
            BuildTables(seed);
        }

        internal override int Encrypt(byte[] bytes, int offset, int length)
        {
            if (bytes != null)
            {
                int end = offset + length;
                for (int i = offset; i < end; i++)
                {
                    bytes[i] = (byte)encryptTable_[bytes[i]];
                }
            }
            return length;
        }

        internal override int Decrypt(byte[] bytes, int offset, int length)
        {
            if (bytes != null)
            {
                int end = offset + length;
                for (int i = offset; i < end; i++)
                {
                    bytes[i] = (byte)decryptTable_[bytes[i]];
                }
            }
            return length;
        }

        private void BuildTables(int seed)
        {
            int[] randoms = new int[256];
            int value = seed;
            for (int i = 0; i <= 255; i++)
            {
                // Linear congruential sequence: seed 1 gives 205 * 1 + 29573 = 29778 first.
                value = (Multiplier * value + Increment) % Modulus;
                randoms[i] = value;
                encryptTable_[i] = i;
            }

            // shuffle the forward table
            for (int i = 0; i <= 255; i++)
            {
                // Swapping only permutes, so each byte value still appears exactly once. With seed
                // 1, 29778 % 256 = 82, so entry 0 swaps with entry 82.
                int j = randoms[i] % 256;
                int temp = encryptTable_[i];
                encryptTable_[i] = encryptTable_[j];
                encryptTable_[j] = temp;
            }

            // build the inverse table
            for (int i = 0; i <= 255; i++)
            {
                // Inverse: if encryptTable_[5] is 200, then decryptTable_[200] is 5.
                decryptTable_[encryptTable_[i]] = i;
            }
        }
    }
}
