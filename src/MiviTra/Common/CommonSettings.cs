using System;
using System.Configuration;

namespace MiviTra.Common
{
	/// <summary>
	/// Process-wide settings read from the application configuration file (appSettings).
	/// </summary>
	internal static class CommonSettings
	{
		/// <summary>
		/// "EnableSecureString": secrets are held in SecureString unless the setting is false.
		/// </summary>
		internal static bool EnableSecureString()
		{
			string value = ConfigurationManager.AppSettings["EnableSecureString"];
			return value == null || !bool.FalseString.Equals(value.Trim(), StringComparison.OrdinalIgnoreCase);
		}
	}
}
