/*
 * Logs on by sending the serialized logon attributes. The server replies with a reference that
 * becomes context.Reference, which the calls that follow on this context write first in their
 * requests.
 */
using BriveNia.SuiteAnalyticsConnect;
using App.Core;
using App.Resources;

namespace App.Security {
    internal class LogonCall : MessageBase {

        protected AttributeMap logonParameters_;
        
        internal LogonCall(AttributeMap logonParameters, RequestBase context) : 
                base(SspFunction.kSSP_FUNC_LOGON, context) {
            this.logonParameters_ = logonParameters;
        }
        
        protected override void WriteContext() {
            logonParameters_.Serialize(sos);
        }

        protected override void ReadPayload() {
            context.Reference = sis.ReadReference();
        }
    }
}
