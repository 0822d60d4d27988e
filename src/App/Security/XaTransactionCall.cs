/*
 * Sends one XA transaction operation, chosen by the function code the caller passes: the context
 * reference, the identifier, a zero and the flags. The reply holds only an integer return code,
 * which GetResultCode casts to XaReturnCode.
 */
using BriveNia.SuiteAnalyticsConnect;
using BriveNia.SuiteAnalyticsConnect.ssp;
using App.Core;
using App.Resources;

namespace App.Security {
    internal class XaTransactionCall : MessageBase {

        private XaIdentifier xid;
        private int flags;

        private int xaRetCode;
        
        public XaTransactionCall(SspFunction sspCall, RequestBase context, XaIdentifier xid, int flags) : 
                base(sspCall, context) {
            this.xid = xid;
            this.flags = flags;
        }

        protected override void WriteContext() {
            sos.WriteReference(context.Reference);
            sos.WriteXid(xid);
            // return the ignore flags for now.
            sos.WriteCompactInt(0);
            sos.WriteCompactInt(flags);
        }
        
        protected override void ReadHeader() {
            xaRetCode = sis.ReadCompactInt();
        }
        
        internal XaReturnCode GetResultCode() {
            // A code with no named XaReturnCode member still casts and is returned as it is.
            return ((XaReturnCode)(xaRetCode));
        }
    }
}
