/*
 * Asks the server for up to rowsRequested_ rows of the cursor named by the context reference. The
 * header gives the number of rows actually returned and a fetch status. The payload then holds
 * that many rows of cursor column values, read into cursorVariables_, followed by the output
 * parameters.
 */
using BriveNia.SuiteAnalyticsConnect;
using App.Core;
using App.Resources;
using App.Security;

namespace App.Encryption {
    internal class FetchCall : SspCall {
    
        private int rowsRequested_;
    
        private int rowCount_;
    
        private FetchStatus fetchFlag_;
    
        private ColumnCollection cursorVariables_;

        public FetchCall(int rowsRequested, ColumnCollection cursorVariables, OpenAccessParameter[] outputParameters, RequestBase context) : 
                base(SspFunction.kSSP_FUNC_FETCH, context, outputParameters) {
            this.rowsRequested_ = rowsRequested;
            this.cursorVariables_ = cursorVariables;
        }
        
        protected override void WriteContext() {
            this.sos.WriteReference(context.Reference);
            this.sos.WriteCompactInt(rowsRequested_);
        }
        
        protected override void ReadHeader() {
            rowCount_ = this.sis.ReadRowCount(false);
            fetchFlag_ = (FetchStatus)sis.ReadStatus();
        }
        
        protected override void ReadPayload() {
            // Rows must be read before output parameters, and rowCount_ from the header sets how
            // many rows readNormalVariables takes from the reply.
            cursorVariables_.readNormalVariables(sis, rowCount_);
            ReadOutputParameters();
        }
        
        public virtual int getRowCount() {
            return this.rowCount_;
        }
        
        public virtual FetchStatus getFetchFlag() {
            return this.fetchFlag_;
        }
    }
}
