/*
 * Sends SQL text for immediate execution together with a cursor name and any input parameters. It
 * then reads the affected row count, the kind of result produced and a transaction kind from the
 * reply header, followed by any output parameter values in the payload. Each Read consumes the
 * next value of the reply, so ReadHeader must keep its read order.
 */
using BriveNia.SuiteAnalyticsConnect;
using App.Core;
using App.Security;

namespace App.Encryption {
    internal class ExecuteDirectCall : SspCall {
    
        private string statement_;
    
        private string cursorName_;
    
        private int rowCount_;

        private SspResultKind resultAvailable_;

        private int transaction_;
        
        public ExecuteDirectCall(string statement, string cursorName, RequestBase context, OpenAccessParameter[] parameters) : 
                base(SspFunction.kSSP_FUNC_EXECDIRECT, context, parameters) {
            this.statement_ = statement;
            this.cursorName_ = cursorName;
        }
        
        protected override void WriteContext() {
            sos.WriteReference(context.Reference);
            // // Tell the server what statement to execute.
            this.sos.WriteString(statement_);
            // // Tell the server what cursor name to use
            this.sos.WriteString(cursorName_);
            // Input parameter values follow the statement and the cursor name; nothing more is
            // written when the call has no parameters.
            SendParameters();
        }
        
        protected override void ReadHeader() {
            this.rowCount_ = this.sis.ReadRowCount(true);
            this.resultAvailable_ = ((SspResultKind)(sis.ReadKind()));
            this.transaction_ = sis.ReadKind();
        }
        
        protected override void ReadPayload() {
            // Output parameter values are read only when the reply's status marks them as present,
            // as handled in SspCall.ReadOutputParameters.
            ReadOutputParameters();
        }
        
        public virtual int getRowCount() {
            return this.rowCount_;
        }
        
        public virtual SspResultKind getResultAvailable() {
            return this.resultAvailable_;
        }
    }
}
