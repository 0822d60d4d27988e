/*
 * Serves as the base for calls that carry statement parameters. It keeps the parameter array and
 * gives subclasses one method to write input values into the request and another to read output
 * values from the reply.
 */
using BriveNia.SuiteAnalyticsConnect;
using App.Core;
using App.Resources;

namespace App.Security {
    internal class SspCall : MessageBase {
    
        private OpenAccessParameter[] parameters_;

        public SspCall(SspFunction sspCall, RequestBase context, OpenAccessParameter[] parameters) : 
                base(sspCall, context) {
            this.parameters_ = parameters;
        }

        internal void SendParameters() {
            if (parameters_ == null) {
                return;
            }
            // Passes index -1 where ExecuteArrayCall passes a parameter set number.
            OpenAccessParameterCollection.WriteInputValues(parameters_, this.sos, -1);
        }
        
        internal void ReadOutputParameters() {
            // Is there any data to read?
            if (sis.ReadStatus() == 1) {
                // The status value is consumed in every case, but only a status of 1 is followed
                // by output values; any other status leaves the parameters untouched.
                OpenAccessParameterCollection.ReadOutputValues(this.parameters_, sis);
            }
        }
        
        internal OpenAccessParameter[] GetParameters() {
            return this.parameters_;
        }
    }
}
