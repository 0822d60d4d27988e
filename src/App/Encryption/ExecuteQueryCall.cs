/*
 * Executes the statement named by the context reference. Instead of SQL text it sends an empty
 * cursor name and the input parameter values. The reply gives a row count, a result kind and a
 * transaction kind in its header, and output parameters in its payload.
 */
using BriveNia.SuiteAnalyticsConnect;
using App.Core;
using App.Security;

namespace App.Encryption {
    internal class ExecuteQueryCall : SspCall {
    
        private int rowCount;
    
        private SspResultKind resultAvailable;
    
        private bool successfullyProcessed;
    
        private int transaction;

        
        public ExecuteQueryCall(RequestBase context, OpenAccessParameter[] parameters) : base(SspFunction.kSSP_FUNC_EXEC, context, parameters) {
        }
        
        protected override void WriteContext() {
            sos.WriteReference(context.Reference);
            // Tell the server what cursor name to use.
            this.sos.WriteString("");
            // Let parent add parameters.
            SendParameters();
        }
        
        protected override void ReadHeader() {
            rowCount = this.sis.ReadRowCount(true);
            this.resultAvailable = ((SspResultKind)(sis.ReadKind()));
            this.transaction = sis.ReadKind();
        }
        
        protected override void ReadPayload() {
            // The flag is set only when the payload stage runs, so isSuccessfullyProcessed stays
            // false for a call whose payload was never read.
            this.successfullyProcessed = true;
            this.ReadOutputParameters();
        }
        
        public virtual int getRowCount() {
            return this.rowCount;
        }
        
        public virtual SspResultKind getResultAvailable() {
            return this.resultAvailable;
        }
        
        public virtual bool isSuccessfullyProcessed() {
            return this.successfullyProcessed;
        }
    }
}
