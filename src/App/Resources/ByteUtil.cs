namespace App.Resources
{
	/// <summary>
	/// This class defines a set of static utility methods that
	/// are often called throughout the driver core classes.
	/// </summary>
	internal class ByteUtil
	{
		/// <summary>
		/// This method converts a byte array into a signed byte array. </summary>
		/// <param name="byteArray"> byte array </param>
		/// <returns> C# signed byte array </returns>
		public static sbyte[] ToSByteArray(byte[] byteArray)
		{
			// Each element is cast without a range check, so values above 127 wrap to negative,
			// e.g. 200 becomes -56. A null array throws when its Length is read.
			sbyte[] sbyteArray = new sbyte[byteArray.Length];
			for (int index = 0; index < byteArray.Length; index++)
			{
				sbyteArray[index] = (sbyte) byteArray[index];
			}
			return (sbyteArray);
		}

		/// <summary>
		/// This method converts a signed byte array into a byte array. </summary>
		/// <param name="sbyteArray"> C# signed byte array </param>
		/// <returns> byte array </returns>
		public static byte[] ToByteArray(sbyte[] sbyteArray)
		{
			byte[] byteArray = new byte[sbyteArray.Length];
			for (int index = 0;index < sbyteArray.Length;index++)
			{
				// The cast wraps negative values back into 128..255, e.g. -56 becomes 200, so the
				// two conversions are exact inverses.
				byteArray[index] = (byte) sbyteArray[index];
			}
			return (byteArray);
		}

		/// <summary>Uppercase hex of the first length bytes, no separators (e.g. {0x1F, 0x90} gives "1F90").</summary>
		public static string ToHexString(byte[] data, int length)
		{
			return System.Convert.ToHexString(data, 0, length);
		}

		/// <summary>
		/// This method mimics the Java >>> operator for integers. </summary>
		/// <param name="number"> an integer number </param>
		/// <param name="bits"> the number of bits to unsigned right shift </param>
		/// <returns> the result of number >>> bits. </returns>
		public static int URShift(int number, int bits)
		{
			// For negatives the term adds 2^(32-bits), since ~bits masks to 31-bits. With -8 and
			// 1: -4 + 2^31 wraps to 2147483644. This relies on unchecked int arithmetic.
			if (number >= 0)
				return number >> bits;
			else
				return (number >> bits) + (2 << ~bits);
		}

		/// <summary>
		/// This method mimics the Java >>> operator for integers. </summary>
		/// <param name="number"> an integer number </param>
		/// <param name="bits"> the number of bits to unsigned right shift </param>
		/// <returns> the result of number >>> bits. </returns>
		public static int URShift(int number, long bits)
		{
			// Bits above the low 32 are dropped by the cast.
			return URShift(number, (int) bits);
		}

		/// <summary>
		/// This method mimics the Java >>> operator for longs. </summary>
		/// <param name="number"> a long number </param>
		/// <param name="bits"> the number of bits to unsigned right shift </param>
		/// <returns> the result of number >>> bits. </returns>
		public static long URShift(long number, int bits)
		{
			// Here ~bits masks to 63-bits, so the added term is 2^(64-bits). This relies on
			// unchecked long wraparound.
			if (number >= 0)
				return number >> bits;
			else
				return (number >> bits) + (2L << ~bits);
		}

		/// <summary>
		/// This method mimics the Java >>> operator for longs. </summary>
		/// <param name="number"> a long number </param>
		/// <param name="bits"> the number of bits to unsigned right shift </param>
		/// <returns> the result of number >>> bits. </returns>
		public static long URShift(long number, long bits)
		{
			// Bits above the low 32 are dropped by the cast.
			return URShift(number, (int) bits);
		}
	}

}
