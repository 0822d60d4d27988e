/*
 * Opens a session under the reference number the caller supplies and stores the reference the
 * server answers with in context.Reference. Once the trailer has been read, it reports the outcome
 * through the optional OpenFinishedHandler.
 */
using BriveNia.SuiteAnalyticsConnect;
using App.Core;
using App.Resources;

namespace App.Security {
    internal class OpenSessionCall : MessageBase {
    
        private int sesRefNum_;

        private OpenSessionCall.OpenFinishedHandler openFinished_;
        
        public OpenSessionCall(int sesRefNum, RequestBase context, OpenSessionCall.OpenFinishedHandler openFinished) : 
                base(SspFunction.kSSP_FUNC_OPEN, context) {
            this.sesRefNum_ = sesRefNum;
            this.openFinished_ = openFinished;
        }
        
        protected override void WriteContext() {
            sos.WriteReference(this.sesRefNum_);
        }

        protected override void ReadPayload() {
            context.Reference = sis.ReadReference();
        }

        protected override void ReadTrailer() {
            bool succeeded = false;
            // Every return code except kSSP_RC_ERROR counts as success, so the handler receives
            // true for any other code.
            if (this.sspError != SspReturnCode.kSSP_RC_ERROR) {
                succeeded = true;
            }
            // With no handler set, the outcome is not reported.
            if (openFinished_ != null) {
                this.openFinished_(succeeded);
            }
        }

        // used by Open call as its completion handler.
        public delegate void OpenFinishedHandler(bool succeeded);
    }
}
