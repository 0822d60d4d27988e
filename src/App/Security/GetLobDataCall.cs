/*
 * Reads a slice of a large object straight into a buffer the caller supplies. The request names
 * the object by its type and locator and gives the start offset and the amount wanted. The reply
 * carries an indicator, a locator, a more-to-come status and the data. The locator and status are
 * written back into the LobLocator the caller passed in, and GetLengthRead reports how much
 * arrived.
 */
using BriveNia.SuiteAnalyticsConnect;
using App.Core;
using App.Resources;

namespace App.Security {
    internal class GetLobDataCall : MessageBase {
        /// <summary>
        /// These fields are protected so that ClobGetLobDataCall can build its own request layout
        /// from them.
        /// </summary>
        protected LobLocator lob_;

        protected byte[] buffer_;

        protected int bufferOffset_;

        protected long lobOffset_;

        protected int lengthToRead_;

        protected int lengthRead_;
        
        internal GetLobDataCall(RequestBase context, LobLocator lob, byte[] buffer, int bufferOffset, uint lobOffset, int lengthToRead) : base(SspFunction.kSSP_FUNC_GETLOBDATA, context) {
            this.lob_ = lob;
            this.buffer_ = buffer;
            this.bufferOffset_ = bufferOffset;
            this.lobOffset_ = lobOffset;
            this.lengthToRead_ = lengthToRead;
        }
        
        protected override void WriteContext() {
            this.sos.WriteReference(context.Reference);

            sos.WriteCompact((int)lob_.lobType);
            sos.WriteLob(lob_.locator);
            sos.WritePackedInt((int)lobOffset_);
            sos.WriteCompactInt(lengthToRead_);            
        }

        protected override void ReadPayload() {
            SspIndicator indicator = sis.ReadIndicator();
            // The locator follows the indicator whether or not the value is NULL, and it replaces
            // the stored locator.
            lob_.locator = sis.ReadLob();
            if (indicator != SspIndicator.kSSP_INDICATOR_NULL) {
                this.lob_.moreToCome = (FetchStatus)sis.ReadCompactInt();

                // If its a CLOB, read as a CString.
                if (this.lob_.lobType == LobType.kSSP_LOBTYPE_CLOB) {
                    // CLOB data is read with ReadCharChunk and every other type with ReadChunk;
                    // both fill buffer_ from bufferOffset_ with lengthToRead_ as the limit, and
                    // their result becomes lengthRead_.
                    lengthRead_ = sis.ReadCharChunk(buffer_, bufferOffset_, lengthToRead_);
                } else {
                    lengthRead_ = sis.ReadChunk(buffer_, bufferOffset_, lengthToRead_);
                }
            } else {
                // A NULL value counts as the end of the data, with nothing read.
                this.lob_.moreToCome = FetchStatus.kSSPP_FETCH_END; 
                this.lengthRead_ = 0;
            }

        }
        
        internal int GetLengthRead() {
            return this.lengthRead_;
        }
    }
}
