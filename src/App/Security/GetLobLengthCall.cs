/*
 * Asks the server for the length of a large object and writes it into the caller's LobLocator. The
 * request sends the context reference, the object type and the locator. A NULL indicator in the
 * reply sets the length to 0; otherwise the length read is narrowed to int and then stored as
 * uint.
 */
using BriveNia.SuiteAnalyticsConnect;
using App.Core;
using App.Resources;

namespace App.Security {
    internal class GetLobLengthCall : MessageBase {
        protected LobLocator lob_;

        internal GetLobLengthCall(RequestBase context, LobLocator lob) : 
                base(SspFunction.kSSP_FUNC_GETLOBLENGTH, context) {
            lob_ = lob;
        }
        
        protected override void WriteContext() {
            sos.WriteReference(context.Reference);
            sos.WriteCompact((int)lob_.lobType);
            sos.WriteLob(lob_.locator);

        }

        protected override void ReadPayload() {
            SspIndicator indicator = sis.ReadIndicator();
            lob_.lobLength = (uint)(indicator != SspIndicator.kSSP_INDICATOR_NULL ? (int)sis.ReadLobLength() : 0);
        }
    }
}
