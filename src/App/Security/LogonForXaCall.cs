/*
 * Logs on like LogonCall but appends an empty string and two zero values after the logon
 * attributes. It then reads back the reference that replaces context.Reference, and an XA return
 * code that GetXaRetCode exposes.
 */
using BriveNia.SuiteAnalyticsConnect;
using App.Core;
using App.Resources;

namespace App.Security {
    internal class LogonForXaCall : MessageBase {

        private AttributeMap logonParameters_;

        private int xaRetCode_;
        
        internal LogonForXaCall(AttributeMap logonParameters, RequestBase context) : 
                base(SspFunction.kSSP_FUNC_LOGONFORXA, context) {
            this.logonParameters_ = logonParameters;
        }
        
        protected override void WriteContext() {
            logonParameters_.Serialize(sos);
            sos.WriteString("");
            sos.WriteCompactInt(0);
            sos.WriteCompactInt(0);
        }

        protected override void ReadPayload() {
            context.Reference = sis.ReadReference();
            xaRetCode_ = sis.ReadCompactInt();
        }
        
        internal int GetXaRetCode() {
            return this.xaRetCode_;
        }
    }
}
