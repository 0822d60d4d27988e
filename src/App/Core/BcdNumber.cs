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
			return decimal.Parse(toString(bcd_));
		}

		public static string toString(byte[] bcd_)
		{
			string decimalSep = LocaleSettings.culture.NumberFormat.NumberDecimalSeparator;
			string negSign = LocaleSettings.culture.NumberFormat.NegativeSign;

			int ln = bcd_[0];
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
