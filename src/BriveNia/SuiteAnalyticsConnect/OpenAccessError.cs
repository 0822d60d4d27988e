using System;
using App.Resources;
using App.Security;

namespace BriveNia.SuiteAnalyticsConnect
{
    /// <summary>
    /// One error or warning: number, message, SQLSTATE and severity.
    /// </summary>
    public sealed class OpenAccessError
    {
        public enum ErrorSeverity
        {
            ERROR,
            WARNING
        }

        private int number_;
        private string message_;
        private string sqlState_;
        private ErrorSeverity severity_;

        /// <summary>
        /// Set for a diagnostic the server reported; the driver's own errors leave it false.
        /// </summary>
        internal bool FromServer;

        /// <summary>
        /// An informational message; the text is set afterwards through Message.
        /// </summary>
        internal OpenAccessError() : this(0, null, null, ErrorSeverity.WARNING)
        {
        }

        /// <summary>
        /// An error whose text is the err.msg.&lt;number&gt; resource.
        /// </summary>
        internal OpenAccessError(int number) : this(number, null)
        {
        }

        /// <summary>
        /// As above, the args filling the message's {0}, {1} ... placeholders.
        /// </summary>
        internal OpenAccessError(int number, string[] args) : this(number, ExceptionFactory.GetCodeMessage(number, args), null, ErrorSeverity.ERROR)
        {
        }

        /// <summary>
        /// A null SQLSTATE becomes the generic one for the severity (HY000 or 01000).
        /// </summary>
        internal OpenAccessError(int number, string message, string sqlState, ErrorSeverity severity)
        {
            number_ = number;
            message_ = message;
            severity_ = severity;
            sqlState_ = sqlState ?? (severity == ErrorSeverity.ERROR ? DiagnosticRecord.STATE_GEN_ERROR : DiagnosticRecord.STATE_GEN_WARNING);
        }

        public int Number
        {
            get { return number_; }
        }

        public string Message
        {
            get { return message_; }
            internal set { message_ = value; }
        }

        public string SQLState
        {
            get { return sqlState_; }
        }

        public ErrorSeverity Severity
        {
            get { return severity_; }
        }

        public override string ToString()
        {
            return message_;
        }
    }
}
