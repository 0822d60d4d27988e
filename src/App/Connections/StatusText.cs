using System;
using System.ComponentModel;
using System.Globalization;

namespace App.Connections
{
  /// <summary>
  /// Text for an SSPI status code, for error messages.
  /// </summary>
  internal static class StatusText
  {
    /// <summary>
    /// The system's text for the status followed by its hex value, e.g. "... (0x8009030E)".
    /// </summary>
    internal static string Format(int status)
    {
      return new Win32Exception(status).Message + " (0x" + status.ToString("X8", CultureInfo.InvariantCulture) + ")";
    }
  }
}
