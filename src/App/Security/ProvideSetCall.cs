/*
 * Sends new values for several connection properties in one request: the context reference, the
 * request type, mode 1, a count, and then each parameter's id, type and value. The call defines no
 * reply handling of its own.
 */
using System.Collections;
using BriveNia.SuiteAnalyticsConnect;
using App.Core;
using App.Resources;

namespace App.Security {
    internal class ProvideSetCall : MessageBase {
    
        private ICollection provides_;
        
        internal ProvideSetCall(ICollection provides, RequestBase context) : base(SspFunction.kSSP_FUNC_PROVIDE, context) {
            this.provides_ = provides;
        }
        
        protected override void WriteContext() {
            sos.WriteReference(context.Reference);
            sos.WriteCompact((int)context.RequestType);
            sos.WriteCompact(1); // SET
            // Tell how many provides there are.
            int count = this.provides_.Count;
            sos.WriteCompactInt(count);
            foreach (ProtocolParameter provide in this.provides_) {
                provide.writeObject(sos, InfoAccessMode.kSSP_INFO_SET);
            }
        }
    }
}
