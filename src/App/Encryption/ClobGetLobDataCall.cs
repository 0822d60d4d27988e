/*
 * Builds the request to read a slice of a large object, adding the server's character encoding
 * name when the object is a CLOB; other object types use the GetLobDataCall layout, and
 * GetLobDataCall also reads the reply.
 */
using App.Core;
using App.Security;

namespace App.Encryption {
    internal class ClobGetLobDataCall : GetLobDataCall {
        
        internal ClobGetLobDataCall(RequestBase context, LobLocator lob, byte[] buffer, int bufferOffset, uint lobOffset, int lengthToRead) : 
                base(context, lob, buffer, bufferOffset, lobOffset, lengthToRead) {
        }

        protected override void WriteContext() {      
            if (lob_.lobType == LobType.kSSP_LOBTYPE_CLOB) {
                this.sos.WriteReference(context.Reference);
                sos.WriteCompact((int)lob_.lobType);
                sos.WriteLob(lob_.locator);
                // The encoding name sits between the locator and the offset, and this is the only
                // difference from the base request layout.
                sos.WriteStringWithEncoding(lob_.encoding.serverName, ServerEncoding.AsciiEncoding);
                sos.WritePackedInt((int)lobOffset_);
                sos.WriteCompactInt(lengthToRead_);
            } else {
                base.WriteContext();
            }
        }
    }
}
