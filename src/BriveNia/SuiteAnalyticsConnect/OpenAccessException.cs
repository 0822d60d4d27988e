using System;
using System.Data.Common;
using System.Text;
using App.Resources;
using App.Security;

namespace BriveNia.SuiteAnalyticsConnect
{
    /// <summary>
    /// The exception the provider throws for client and server errors. Number and SQLSTATE are
    /// those of the first error; the SQLSTATE is also kept in Data["BriveNia.SQLState"].
    /// </summary>
    public sealed class OpenAccessException : DbException
    {
        private OpenAccessErrorCollection errors_;

        /// <summary>
        /// A single error. errorClass and lineNumber are accepted for the factory's signature only.
        /// </summary>
        internal OpenAccessException(string message, int number, int errorClass, int lineNumber, string sqlState, Exception inner) : base(message, inner)
        {
            errors_ = new OpenAccessErrorCollection();
            errors_.AddError(new OpenAccessError(number, message, sqlState, OpenAccessError.ErrorSeverity.ERROR));
            Data["BriveNia.SQLState"] = errors_[0].SQLState;
        }

        /// <summary>
        /// The message is the errors' messages, one per line; the collection must not be empty.
        /// </summary>
        internal OpenAccessException(OpenAccessErrorCollection errors) : base(JoinMessages(errors))
        {
            errors_ = errors;
            Data["BriveNia.SQLState"] = errors_[0].SQLState;
        }

        public OpenAccessErrorCollection Errors
        {
            get { return errors_; }
        }

        public int Number
        {
            get { return errors_[0].Number; }
        }

        public override string SqlState
        {
            get { return errors_[0].SQLState; }
        }

        /// <summary>
        /// True when an error leaves the session unusable: one the driver raised itself (session,
        /// transport or protocol failure), or a server error of SQLSTATE class 08 (connection
        /// exception). A statement's own error and warnings are not fatal.
        /// </summary>
        internal bool HasFatalError()
        {
            foreach (OpenAccessError error in errors_)
            {
                if (error.Severity == OpenAccessError.ErrorSeverity.ERROR && (!error.FromServer || error.SQLState.StartsWith("08")))
                {
                    return true;
                }
            }
            return false;
        }

        private static string JoinMessages(OpenAccessErrorCollection errors)
        {
            StringBuilder text = new StringBuilder();
            foreach (OpenAccessError error in errors)
            {
                if (text.Length > 0)
                {
                    text.Append(Environment.NewLine);
                }
                text.Append(error.Message);
            }
            return text.ToString();
        }

        internal static OpenAccessException FromCode(App.Resources.ErrorCode code)
        {
            return ExceptionFactory.CreateExceptionFromCode((int)code, null);
        }

        internal static OpenAccessException FromCodeWithInner(App.Resources.ErrorCode code, Exception inner)
        {
            return ExceptionFactory.CreateExceptionFromCode((int)code, inner);
        }

        internal static OpenAccessException FromCodeWithArgs(App.Resources.ErrorCode code, string[] args)
        {
            return FromError(new OpenAccessError((int)code, args));
        }

        internal static OpenAccessException FromError(OpenAccessError error)
        {
            return FromErrorWithInner(error, null);
        }

        internal static OpenAccessException FromErrorWithInner(OpenAccessError error, Exception inner)
        {
            return ExceptionFactory.CreateException(error.Message, error.Number, 0, 0, error.SQLState, inner);
        }

        internal static OpenAccessException FromErrors(OpenAccessErrorCollection errors)
        {
            return ExceptionFactory.CreateExceptionFromErrors(errors);
        }
    }
}
