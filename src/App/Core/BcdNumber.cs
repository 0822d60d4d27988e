/*
 * Converts between decimal text and a packed decimal byte layout. Byte 0 holds the digit count and
 * byte 1 the number of fraction digits; the digits follow two per byte, with a sign nibble last
 * (0xD negative, 0xC written for positive). toString and toDecimal take the sign and separator
 * from the culture in LocaleSettings.
 */
using System.Text;
using System.Net.Sockets;


using BriveNia.SuiteAnalyticsConnect;

using ConnectionPooling;
using App.Connections;
using App.Encryption;
using App.Resources;

namespace App.Core
{
	internal class BcdNumber
	{
		private byte[] bcd_;

		public BcdNumber(byte[] bcd)
		{
			this.bcd_ = bcd;
		}

		public string toString()
		{
			return toString(bcd_);
		}

		public static decimal toDecimal(byte[] bcd_)
		{
			return decimal.Parse(toString(bcd_), LocaleSettings.culture);
		}

		/// <summary>Packs "-123.45" style text ('.' or ',' separator) into the layout toString reads.</summary>
		public static byte[] FromString(string text)
		{
			bool negative = text.StartsWith("-");
			string[] parts = text.TrimStart('-', '+').Replace(',', '.').Split('.');
			string fraction = parts.Length > 1 ? parts[1] : "";
			string digits = parts[0].TrimStart('0') + fraction;
			if (digits.Length == 0)
			{
				digits = "0";
			}
			int ln = digits.Length;
			// "-123.45" gives digits "12345", count 5, scale 2 and bytes {5, 2, 0x12, 0x34, 0x5D}.
			// An even count starts at nibble 1, leaving the first high nibble 0, so the sign
			// always lands in the low nibble of the last byte.
			byte[] bcd = new byte[2 + ln / 2 + 1];
			bcd[0] = (byte)ln;
			bcd[1] = (byte)fraction.Length;
			int nibble = (ln % 2 == 0) ? 1 : 0;
			foreach (char c in digits + (char)('0' + (negative ? 0xD : 0xC)))
			{
				int value = c - '0';
				bcd[2 + nibble / 2] |= (byte)(nibble % 2 == 0 ? value << 4 : value);
				nibble++;
			}
			return bcd;
		}

		public static string toString(byte[] bcd_)
		{
			string decimalSep = LocaleSettings.culture.NumberFormat.NumberDecimalSeparator;
			string negSign = LocaleSettings.culture.NumberFormat.NegativeSign;

			int ln = bcd_[0];
			// Read as signed. A negative scale appends that many zeros after the digits, and a
			// scale at least as large as the digit count prints "0", the separator and leading
			// zeros first.
			int bl = (sbyte)bcd_[1];

			// Get sign nibble 
			int digit = (bcd_[2 + ln / 2] & 0xF); // get the last digit

			bool decimalWritten = false;

			System.Text.StringBuilder result = new System.Text.StringBuilder();

			if (digit == 0xD)
			{
				result.Append(negSign);
			}

			if (ln <= bl)
			{
				result.Append("0" + decimalSep);
				decimalWritten = true;
				for (int i = 0; i < (bl - ln); i++)
				{
					result.Append("0");
				}
			}

			int odd = ((ln % 2 == 0) ? 1 : 0);
			while (ln > 0)
			{
				if ((ln == bl) && (decimalWritten != true))
				{
					result.Append(decimalSep);
				}

				int nibble = ((odd % 2 == 0) ? ((bcd_[2 + odd / 2] & 0xF0) >> 4) : (bcd_[2 + odd / 2] & 0x0F));
				result.Append((char)(0x30 + nibble));
				ln--;
				odd++;
			}

			while (bl++ < 0)
			{
				result.Append('0');
			}
			return result.ToString();
		}
	}
}
