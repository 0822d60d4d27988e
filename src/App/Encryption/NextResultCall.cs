/*
 * Moves the statement named by the context reference on to its next result. It reads the new
 * result's row count and status from the header, then any output parameters from the payload.
 */
using App.Core;
using App.Security;
using BriveNia.SuiteAnalyticsConnect;

namespace App.Encryption {
    internal class NextResultCall : SspCall {
    
        private int rowCount_;

        private SspResultStatus resultAvailable_;
        
        public NextResultCall(RequestBase context, OpenAccessParameter[] outputParameters) : 
                base(SspFunction.kSSP_FUNC_NEXTRESULT, context, outputParameters) {
        }
        
        protected override void WriteContext() {
            this.sos.WriteReference(context.Reference);
        }
        
        protected override void ReadHeader() {
            this.rowCount_ = this.sis.ReadRowCount(true);
            this.resultAvailable_ = ((SspResultStatus)(sis.ReadKind()));
        }
        
        protected override void ReadPayload() {
            // Output parameters follow the header, and they are read only when the reply's status
            // value is 1.
            ReadOutputParameters();
        }
        
        public virtual int getRowCount() {
            return this.rowCount_;
        }
        
        public virtual SspResultStatus getResultAvailable() {
            return this.resultAvailable_;
        }
    }
}
