/*
 * Asks the server for XA transaction identifiers to recover, sending a batch size of 64 and the
 * caller's flags. The first value in the reply is the XA return code, and when it is not negative
 * it is also the number of identifiers that follow.
 */
using BriveNia.SuiteAnalyticsConnect;
using App.Core;
using App.Resources;

namespace App.Security {
    internal class XaRecoverCall : MessageBase {

        private int flags_;

        private int xaRetCode_;

        private BriveNia.SuiteAnalyticsConnect.ssp.XaIdentifier[] xids_;
        
        private int batchSize_;
        
        internal XaRecoverCall(SspFunction sspCall, RequestBase context, int flags) : base(sspCall, context) {
            this.flags_ = flags;
            // The batch size is fixed, and GetBatchSize exposes it.
            this.batchSize_ = 64;
        }

        protected override void WriteContext() {
            this.sos.WriteReference(context.Reference);
            this.sos.WriteCompactInt(this.batchSize_);
            this.sos.WriteCompactInt(0);
            this.sos.WriteCompactInt(this.flags_);
        }

        protected override void ReadHeader() {
            xaRetCode_ = sis.ReadCompactInt();
            // A return code of 3 causes three identifiers to be read; a negative code reads none
            // and leaves xids_ null, so GetXids can return null.
            if (xaRetCode_ >= 0) {
                xids_ = new BriveNia.SuiteAnalyticsConnect.ssp.XaIdentifier[xaRetCode_];
                for (int i = 0; xaRetCode_>i; i = i+1) {
                    xids_[i] = sis.ReadXid();
                }
            }
        }
        
        internal int GetXaRetCode() {
            return this.xaRetCode_;
        }
        
        internal BriveNia.SuiteAnalyticsConnect.ssp.XaIdentifier[] GetXids() {
            return this.xids_;
        }
        
        internal int GetBatchSize() {
            return this.batchSize_;
        }
    }
}
