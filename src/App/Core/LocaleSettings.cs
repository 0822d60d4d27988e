namespace App.Core
{
	using System.Globalization;

	/// <summary>
	/// The culture decimal text is written and parsed with (BCD text, decimal parameters). It
	/// follows the calling thread, as decimal.Parse does.
	/// </summary>
	internal static class LocaleSettings
	{
		internal static CultureInfo culture
		{
			get { return CultureInfo.CurrentCulture; }
		}
	}
}
