using App.Core;
using App.Resources;
using App.Security;

namespace App.Encryption
{
    internal class ClobEncodingHandler : GetLobLengthCall
    {
        internal ClobEncodingHandler(RequestBase request, LobLocator callContext) : base(request, callContext)
        {
        }

        protected override void WriteContext()
        {
            // Base fields are written first, so the encoding name follows them in the request.
            base.WriteContext();

            // Reference encoding for single-byte CLOBs, which is ASCII.
            // The server converts data from UTF-16 on output to column
            // single-byte encoding, which for server CLOBs is always ASCII,
            // not to be confused with client CLOB encoding.
            //
            if (lob_.lobType == LobType.kSSP_LOBTYPE_CLOB)
            {
                sos.WriteStringWithEncoding(lob_.encoding.serverName, ServerEncoding.AsciiEncoding);
            }
        }
    }

    internal class AsciiUserContextHandler : LogonCall
    {
        internal AsciiUserContextHandler(AttributeMap attributes, RequestBase request) : base(attributes, request)
        {
        }

        protected override void ReadPayload()
        {
            // The base payload must be consumed first so the stream is positioned at the trailing
            // string.
            base.ReadPayload();

            // Decoded as ASCII, unlike UserNameHandler, which reads its string with the default
            // getString.
            string propValue = sis.ReadString(ServerEncoding.AsciiEncoding);
            context.Ssp().SetCursorName(propValue);
        }
    }

    internal class UserNameHandler : LogonForXaCall
    {
        internal UserNameHandler(AttributeMap attributes, RequestBase request) : base(attributes, request)
        {
        }

        protected override void ReadPayload()
        {
            base.ReadPayload();

            ProviderBase provider = context.Ssp();
            string paramName = sis.ReadString();
            provider.SetCursorName(paramName);
        }
    }
}
