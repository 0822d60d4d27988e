/*
 * Carries informational messages from the driver to event handlers as an error collection, a
 * message and a source name. One constructor takes an existing collection and uses its first
 * error's text as Message. The other wraps a plain string in a new one-error collection, so both
 * forms expose Errors the same way. All three values are set only by the private setters called
 * from the constructors, so they do not change after construction.
 */
using System;
using System.Data.Common;
using App.Resources;

namespace BriveNia.SuiteAnalyticsConnect
{
    public sealed class OpenAccessInfoMessageEventArgs : EventArgs
    {
        internal const string footprint ="$Revision$";

        internal OpenAccessInfoMessageEventArgs(OpenAccessErrorCollection o)
        {
            SetErrors(o);
            // Indexes element 0, so the collection passed in must hold at least one error.
            SetMessage(o[0].Message);
            SetSource(ResourceStrings.SourceName);
        }

        internal OpenAccessInfoMessageEventArgs(string message)
        {
            // A one-error collection is built so that Errors is never null, even for a bare
            // message.
            var e = new OpenAccessErrorCollection();
            var err = new OpenAccessError();
            err.Message = message;
            e.AddError(err);
            SetErrors(e);
            SetMessage(err.Message);
            SetSource(ResourceStrings.SourceName);
        }

        OpenAccessErrorCollection errors;

        void SetErrors(OpenAccessErrorCollection oec)
        {
            this.errors = oec;
        }

        public OpenAccessErrorCollection Errors
        {
            get { return errors; }
        }

        String message;

        void SetMessage(String message)
        {
            this.message = message;
        }

        public String Message
        {
            get { return message; }
        }

        String source;

        void SetSource(String source)
        {
            this.source = source;
        }

        public String Source
        {
            get { return source; }
        }
    }
}
