/*
 * Executes a request chosen by a MetadataReason value, sending the context reference and input
 * parameters and then reading output parameters; the call reads no header fields of its own.
 */
using App.Core;
using App.Security;

namespace App.Encryption {
    internal class ExecuteRsnCall : SspCall {
    
        private MetadataReason rsn_;
        
        public ExecuteRsnCall(RequestBase context, MetadataReason rsn, BriveNia.SuiteAnalyticsConnect.OpenAccessParameter[] parameters) : 
                base(SspFunction.kSSP_FUNC_EXECRSN, context, parameters) {
            this.rsn_ = rsn;
        }
        
        protected override void WriteContext() {
            // Unlike the other calls, this one writes the reason code before the statement
            // reference.
            sos.WriteCompact((int)rsn_);
            sos.WriteReference(context.Reference);
            SendParameters();
        }

        protected override void ReadPayload() {
            this.ReadOutputParameters();
        }
    }
}
