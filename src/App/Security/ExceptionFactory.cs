/*
 * Builds the exceptions the provider reports and returns them without throwing. Provider errors
 * become OpenAccessException objects, and each such path ends in the full CreateException or in
 * CreateExceptionFromErrors. Both log the exception through TraceLog.TraceThrow before returning
 * it, so a caller only has to throw the result. Argument, invalid-operation and not-supported
 * errors go to the inherited ADP helpers with a message taken from the resource strings.
 * GetCodeMessage turns a numeric code into text for CreateExceptionFromCode.
 */
using ConnectionPooling;
using BriveNia.SuiteAnalyticsConnect;
using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.Text;
using ADP = ConnectionPooling.ExceptionFactory;

namespace App.Security
{
  /// <summary>
  /// Specifies exceptions thrown by the .NET Data Provider for OpenAccess.
  /// </summary>
  internal class ExceptionFactory : ADP
  {
    /// <summary>
    /// Shared by both CreateCommunicationLinkFailure overloads and paired there with SQLSTATE
    /// 08S01; its value also becomes the "[10054] " message prefix.
    /// </summary>
    internal const int CommunicationLinkFailureNumber = 10054;

    /// <summary>
    /// Private constructor, so no instances are created outside this class; every member is static.
    /// </summary>
    private ExceptionFactory()
    {
    }

    /// <summary>
    /// Example: number 1013 and message "Canceled" give "[1013] Canceled", while number 0 leaves
    /// the message unchanged. The exception is traced as soon as it is built, whether or not the
    /// caller throws it.
    /// </summary>
    internal static OpenAccessException CreateException(string message, int number, int errorClass, int lineNumber, string sqlState, Exception inner)
    {
      if (number != 0)
        message = string.Format(CultureInfo.InvariantCulture, "[{0}] {1}", number, message);
      OpenAccessException exception = new OpenAccessException(message, number, errorClass, lineNumber, sqlState, inner);
      TraceLog.TraceThrow(exception);
      return exception;
    }

    /// <summary>
    /// The short overloads fix errorClass at 0 and lineNumber at -1, and pass null for any sqlState
    /// or inner they do not take.
    /// </summary>
    private static OpenAccessException CreateException(string message, int number)
    {
      return CreateException(message, number, 0, -1, null, null);
    }

    private static OpenAccessException CreateException(string message, int number, string sqlState)
    {
      return CreateException(message, number, 0, -1, sqlState, null);
    }

    /// <summary>
    /// Number 0 here, so the message gets no bracketed prefix and only the SQLSTATE identifies the
    /// error.
    /// </summary>
    private static OpenAccessException CreateException(string message, string sqlState)
    {
      return CreateException(message, 0, 0, -1, sqlState, null);
    }

    private static OpenAccessException CreateException(string message, int number, string sqlState, Exception inner)
    {
      return CreateException(message, number, 0, -1, sqlState, inner);
    }

    internal static OpenAccessException CreateExceptionFromErrors(OpenAccessErrorCollection errors)
    {
      // No prefix formatting happens on this path; the exception is built from the collection as
      // it is and then traced.
      OpenAccessException exception = new OpenAccessException(errors);
      TraceLog.TraceThrow(exception);
      return exception;
    }

    internal static InvalidOperationException CreateEncryptionMethodMismatch(int value)
    {
      // The value is turned into text and fills {0} of the resource format; this format call
      // passes no culture argument.
      return ADP.CreateInvalidOperationMessage(string.Format(global::App.Resources.ResourceStrings.EncryptionMethodMismatch, value.ToString()));
    }

    internal static InvalidOperationException CreateBadIsolationLevel()
    {
      return ADP.CreateInvalidOperationMessage(global::App.Resources.ResourceStrings.BadIsolationLevel);
    }

    internal static InvalidOperationException CreateParameterCountMismatch()
    {
      return ADP.CreateInvalidOperationMessage(global::App.Resources.ResourceStrings.ParameterCountMismatch);
    }

    internal static InvalidOperationException CreateParameterMissing()
    {
      return ADP.CreateInvalidOperationMessage(global::App.Resources.ResourceStrings.ParameterMissing);
    }

    internal static InvalidOperationException CreateSpParameterCountMismatch()
    {
      return ADP.CreateInvalidOperationMessage(global::App.Resources.ResourceStrings.SpParameterCountMismatch);
    }

    internal static InvalidOperationException CreateBadParameterDirection()
    {
      return ADP.CreateInvalidOperationMessage(global::App.Resources.ResourceStrings.BadParameterDirection);
    }

    internal static InvalidOperationException CreateCommandTextNotSp()
    {
      return ADP.CreateInvalidOperationMessage(global::App.Resources.ResourceStrings.CommandTextNotSp);
    }

    internal static InvalidOperationException CreateCommandTypeNotSp()
    {
      return ADP.CreateInvalidOperationMessage(global::App.Resources.ResourceStrings.CommandTypeNotSp);
    }

    internal static ArgumentOutOfRangeException CreateBadDataType()
    {
      // nameof gives the text "OpenAccessDbType" as the parameter name of the out-of-range
      // exception.
      return ADP.CreateArgumentOutOfRangeFormat(nameof (OpenAccessDbType), global::App.Resources.ResourceStrings.BadDataType);
    }

    internal static OpenAccessException CreateUserCanceledOperation()
    {
      // Code 1013 goes through the number path, so the message starts with "[1013] " and carries
      // no SQLSTATE.
      return CreateException(global::App.Resources.ResourceStrings.UserCanceledOperation, 1013);
    }

    internal static OpenAccessException CreateCommunicationLinkFailure()
    {
      return CreateException(global::App.Resources.ResourceStrings.CommunicationLinkFailure, CommunicationLinkFailureNumber, "08S01");
    }

    internal static OpenAccessException CreateCommunicationLinkFailure(Exception inner)
    {
      // Same number and SQLSTATE as the parameterless overload, but the underlying exception is
      // kept as the inner exception.
      return CreateException(global::App.Resources.ResourceStrings.CommunicationLinkFailure, CommunicationLinkFailureNumber, "08S01", inner);
    }

    internal static InvalidOperationException CreateUnableToParseTnsnamesFile(Exception inner)
    {
      // The underlying parse failure is kept as the inner exception, and the second argument
      // passed to the helper is null.
      return ADP.CreateInvalidOperationWithInner(global::App.Resources.ResourceStrings.UnableToParseTnsnamesFile, null, inner);
    }

    internal static InvalidOperationException CreateCannotUseOutParmsWithArrayBind()
    {
      return ADP.CreateInvalidOperationMessage(global::App.Resources.ResourceStrings.CannotUseOutParmsWithArrayBind);
    }

    internal static InvalidOperationException CreateProcedureNotFound()
    {
      return ADP.CreateInvalidOperationMessage(global::App.Resources.ResourceStrings.ProcedureNotFound);
    }

    internal static InvalidOperationException CreateCantConvert()
    {
      return ADP.CreateInvalidOperationMessage(global::App.Resources.ResourceStrings.CantConvert);
    }

    internal static ArgumentException CreateUnsupportedCommitBehavior()
    {
      return ADP.CreateArgumentMessage(global::App.Resources.ResourceStrings.UnsupportedCommitBehavior);
    }

    internal static ArgumentException CreateUnsupportedUserIdPrivilege()
    {
      return ADP.CreateArgumentMessage(global::App.Resources.ResourceStrings.UnsupportedUserIdPrivilege);
    }

    internal static ArgumentException CreateUnsupportedAuthenticationMethod()
    {
      return ADP.CreateArgumentMessage(global::App.Resources.ResourceStrings.UnsupportedAuthenticationMethod);
    }

    internal static ArgumentException CreateUnsupportedEncryptionMethod()
    {
      return ADP.CreateArgumentMessage(global::App.Resources.ResourceStrings.UnsupportedEncryptionMethod);
    }

    internal static ArgumentException CreateUnsupportedServiceSslEnable()
    {
      return ADP.CreateArgumentMessage(global::App.Resources.ResourceStrings.UnsupportedServiceSslEnable);
    }

    internal static ArgumentException CreateUnsupportedCertificateStoreLocation()
    {
      return ADP.CreateArgumentMessage(global::App.Resources.ResourceStrings.UnsupportedCertificateStoreLocation);
    }

    internal static ArgumentException CreateUnsupportedBatchUpdateBehavior()
    {
      return ADP.CreateArgumentMessage(global::App.Resources.ResourceStrings.UnsupportedBatchUpdateBehavior);
    }

    internal static ArgumentException CreateUnsupportedCryptoProtocolVersion()
    {
      return ADP.CreateArgumentMessage(global::App.Resources.ResourceStrings.UnsupportedCryptoProtocolVersion);
    }

    internal static ArgumentException CreateUidAndPwdRequired()
    {
      return ADP.CreateArgumentMessage(global::App.Resources.ResourceStrings.UidAndPwdRequired);
    }

    internal static NotSupportedException CreateDataTypeNotSupported()
    {
      return ADP.CreateNotSupportedMessage(global::App.Resources.ResourceStrings.DataTypeNotSupported);
    }

    /// <summary>
    /// Unlike the short overloads, lineNumber is 0 here, and a nonzero code still gets the
    /// "[code] " prefix.
    /// </summary>
    internal static OpenAccessException CreateExceptionFromCode(int code, Exception inner)
    {
      // The same code serves as both the message lookup key and the exception number.
      return CreateException(GetCodeMessage(code, null), code, 0, 0, null, inner);
    }

    /// <summary>
    /// The resource key is "err.msg." and the code's decimal text; args, when given, fill its
    /// placeholders. When no such resource exists, the GENERIC format is used with the code
    /// filling {0}, so that resource must exist.
    /// </summary>
    internal static string GetCodeMessage(int code, string[] args)
    {
      // Example: code 42 looks up the key "err.msg.42".
      string key = "err.msg." + code.ToString();
      string message = global::App.Resources.ResourceStrings.Resources.GetString(key);
      // A null lookup result selects the GENERIC fallback; on that path args are ignored and only
      // the code fills the format.
      if (message == null)
      {
        message = global::App.Resources.ResourceStrings.Resources.GetString("GENERIC");
        message = string.Format(CultureInfo.InvariantCulture, message, code);
      }
      else if (args != null)
      {
        // The string[] is passed as the params object[] array itself, so args[0] fills {0} and
        // args[1] fills {1}. A found message with null args is returned unformatted, braces
        // included.
        message = string.Format(CultureInfo.InvariantCulture, message, args);
      }
      return message;
    }

    internal static ArgumentException CreateUnsupportedScaleValue()
    {
      // The scale and precision errors pass only a message to the argument helper, with no
      // parameter name.
      return ADP.CreateArgumentMessage(global::App.Resources.ResourceStrings.UnsupportedScaleValue);
    }

    internal static ArgumentException CreateUnsupportedPrecisionValue()
    {
      return ADP.CreateArgumentMessage(global::App.Resources.ResourceStrings.UnsupportedPrecisionValue);
    }
  }
}
