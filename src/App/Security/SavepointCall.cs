/*
 * Sends a savepoint name along with the context reference. The function code comes from the
 * caller, so the same layout is used under different function codes, and no reply data is read.
 */
using BriveNia.SuiteAnalyticsConnect;
using App.Core;
using App.Resources;

namespace App.Security {
    internal class SavepointCall : MessageBase {
    
        protected string savepoint;
    
        public SavepointCall(SspFunction func, string savepoint, RequestBase context) : 
                base(func, context) {
            this.savepoint = savepoint;
        }
        
        protected override void WriteContext() {
            sos.WriteReference(context.Reference);
            this.sos.WriteString(this.savepoint);
        }
    }
}
