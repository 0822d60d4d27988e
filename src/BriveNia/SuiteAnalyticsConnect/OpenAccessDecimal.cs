using System;
using System.Globalization;
using System.Numerics;
using App.Core;

namespace BriveNia.SuiteAnalyticsConnect
{
	/// <summary>
	/// An exact decimal of any precision, as NUMERIC/DECIMAL columns carry it. It keeps the digits
	/// and scale of the server's text, so ToString gives that text back. The default value is null.
	/// </summary>
	public struct OpenAccessDecimal
	{
		private readonly BigInteger unscaled_;

		private readonly int scale_;

		private readonly bool hasValue_;

		public OpenAccessDecimal(int value) : this(value, 0)
		{
		}

		private OpenAccessDecimal(BigInteger unscaled, int scale)
		{
			unscaled_ = unscaled;
			scale_ = scale;
			hasValue_ = true;
		}

		public bool IsNull
		{
			get { return !hasValue_; }
		}

		public static implicit operator OpenAccessDecimal(int value)
		{
			return new OpenAccessDecimal(value);
		}

		/// <summary>Text as BcdNumber writes it: optional sign, digits, culture decimal separator.</summary>
		public static OpenAccessDecimal Parse(string text)
		{
			NumberFormatInfo format = LocaleSettings.culture.NumberFormat;
			bool negative = text.StartsWith(format.NegativeSign, StringComparison.Ordinal);
			string body = negative ? text.Substring(format.NegativeSign.Length) : text;
			int point = body.IndexOf(format.NumberDecimalSeparator, StringComparison.Ordinal);
			int scale = point < 0 ? 0 : body.Length - point - format.NumberDecimalSeparator.Length;
			BigInteger unscaled = BigInteger.Parse(point < 0 ? body : body.Remove(point, format.NumberDecimalSeparator.Length), NumberStyles.None, CultureInfo.InvariantCulture);
			return new OpenAccessDecimal(negative ? -unscaled : unscaled, scale);
		}

		public override string ToString()
		{
			if (IsNull)
			{
				return "Null";
			}
			NumberFormatInfo format = LocaleSettings.culture.NumberFormat;
			string digits = BigInteger.Abs(unscaled_).ToString(CultureInfo.InvariantCulture).PadLeft(scale_ + 1, '0');
			string text = scale_ > 0 ? digits.Substring(0, digits.Length - scale_) + format.NumberDecimalSeparator + digits.Substring(digits.Length - scale_) : digits;
			return unscaled_.Sign < 0 ? format.NegativeSign + text : text;
		}
	}
}
