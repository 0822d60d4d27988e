using System;
using System.Resources;

namespace Connections
{

  /// GSS exceptions.
  internal class GssException : System.Exception
  {
    internal const string footprint = "$Revision$";
    /// <summary>
    /// Messages come from the BriveNia.Utility.UtilityStrings resources, keyed by the name of the
    /// reason value.
    /// </summary>
    private static System.Resources.ResourceManager m_resourceManager = new System.Resources.ResourceManager("BriveNia.Utility.UtilityStrings", typeof(GssException).Assembly);

    private InternalErrorCode m_eReason;

    /// Constructs a GSSException with the specified reason.
    /// <param name="reason">The GSSException reason.
    /// </param>
    internal GssException(InternalErrorCode reason) : base(LookupMessage(reason))
    {
      m_eReason = reason;
    }

    /// Constructs a GSSException with the specified reason and
    /// a cause.
    /// <param name="reason">The GSSException reason.
    /// </param>
    /// <param name="cause">The cause.
    /// </param>
    internal GssException(InternalErrorCode reason, Exception cause) : base(LookupMessage(reason), cause)
    {
      m_eReason = reason;
    }

    /// Constructs a GSSException with the specified reason and
    /// a detail message.
    /// <param name="reason">The reason.
    /// </param>
    /// <param name="detail">The detail message.
    /// </param>
    internal GssException(InternalErrorCode reason, string detail) : base(FormatMessage(reason, detail))
    {
      m_eReason = reason;
    }

    internal InternalErrorCode Reason()
    {
      return m_eReason;
    }

    private static string FormatMessage(InternalErrorCode reason, string detail)
    {
      // The resource text is a format string that receives detail as {0}. For example, a text
      // "Cannot open {0}" with detail "x" gives "Cannot open x".
      return string.Format(LookupMessage(reason), detail);
    }

    internal static string LookupMessage(InternalErrorCode reason)
    {
      // ToString gives the member name, or digits for an undefined value, so renaming a member
      // needs a matching resource key. GetString returns null when no key matches.
      string id = reason.ToString();
      return m_resourceManager.GetString(id);
    }
  }
}
