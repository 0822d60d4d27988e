/*
 * Writes a slice of the caller's buffer into a large object on the server. The request names the
 * object by its type and locator and gives the target offset. It then sends either a NULL
 * indicator, or an OK indicator followed by the counted bytes. The locator in the reply replaces
 * the one in the caller's LobLocator.
 */
using BriveNia.SuiteAnalyticsConnect;
using App.Core;
using App.Resources;

namespace App.Security {
    internal class SetLobDataCall : MessageBase {
    
        private LobLocator lob;
    
        private byte[] buffer;
    
        private int bufferOffset;
    
        private long lobOffset;
    
        private int lengthToWrite;
    
        private int lengthWritten;

        public SetLobDataCall(RequestBase context, LobLocator lob, byte[] buffer, int bufferOffset, uint lobOffset, int lengthToWrite) : 
                base(SspFunction.kSSP_FUNC_SETLOBDATA, context) {
            this.lob = lob;
            this.buffer = buffer;
            this.bufferOffset = bufferOffset;
            this.lobOffset = lobOffset;
            this.lengthToWrite = lengthToWrite;
        }
        
        protected override void WriteContext() {
            this.sos.WriteReference(context.Reference);
            sos.WriteCompact((int)lob.lobType);
            sos.WriteLob(lob.locator);
            sos.WritePackedInt((int)(lobOffset));
            // A null buffer sends a NULL indicator and no data, and lengthWritten stays 0.
            if (buffer == null) {
                sos.WriteIndicator(SspIndicator.kSSP_INDICATOR_NULL);
            } else {
                sos.WriteIndicator(SspIndicator.kSSP_INDICATOR_OK);
                // If its a CLOB, write it as a CString.
                if (lob.lobType == LobType.kSSP_LOBTYPE_CLOB) {
                    // CLOB data is written with WriteCountedBytesCompact and other types with
                    // WriteCountedBytes; both take lengthToWrite bytes starting at bufferOffset.
                    sos.WriteCountedBytesCompact(buffer, bufferOffset,lengthToWrite);
                }
                else {
                    sos.WriteCountedBytes(buffer, bufferOffset, lengthToWrite);
                }
                // We know that we wrote out the entire buffer.
                lengthWritten = lengthToWrite;
            }

        }

        protected override void ReadPayload() {
            lob.locator = (sis.ReadLob());

        }
        
        public virtual int getLengthWritten() {
            return this.lengthWritten;
        }
    }
}
