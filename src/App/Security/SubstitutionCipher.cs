using System;

using App.Core;

namespace App.Security
{
    internal class SubstitutionCipher : ByteTransform
    {
        private const int Multiplier = 205;
        private const int Increment = 29573;
        private const int Modulus = 139968;

        private int[] sqlnk3_ = new int[256];
        private int[] sqlnk4_ = new int[256];

        internal SubstitutionCipher(byte[] key)
        {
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
                    bytes[i] = (byte)sqlnk3_[bytes[i]];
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
                    bytes[i] = (byte)sqlnk4_[bytes[i]];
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
                value = (Multiplier * value + Increment) % Modulus;
                randoms[i] = value;
                sqlnk3_[i] = i;
            }

            // shuffle the forward table
            for (int i = 0; i <= 255; i++)
            {
                int j = randoms[i] % 256;
                int temp = sqlnk3_[i];
                sqlnk3_[i] = sqlnk3_[j];
                sqlnk3_[j] = temp;
            }

            // build the inverse table
            for (int i = 0; i <= 255; i++)
            {
                sqlnk4_[sqlnk3_[i]] = i;
            }
        }
    }
}
