/*
 * Asks the server for the values of several connection properties in one request. Each
 * ProtocolParameter is written with only its id and type. The reply must hold exactly as many
 * entries, and each parameter then reads its value in the same enumeration order, so the
 * collection must not change between writing and reading.
 */
using System;
using System.Collections;
using BriveNia.SuiteAnalyticsConnect;
using App.Core;
using App.Resources;

namespace App.Security {

    
    internal class ProvideGetCall : MessageBase {
    
        private ICollection provides_;

        private int nrProvides;
        
        internal ProvideGetCall(ICollection provides, RequestBase context) : base(SspFunction.kSSP_FUNC_PROVIDE, context) {
            provides_ = provides;
        }
        
        protected override void WriteContext() {
            sos.WriteReference(context.Reference);
            sos.WriteCompact((int)context.RequestType);
            sos.WriteCompact(2); // GET
            // Tell how many provides there are.
            int count = this.provides_.Count;
            sos.WriteCompactInt(count);
            foreach (ProtocolParameter provide in this.provides_) {
                provide.writeObject(sos, InfoAccessMode.kSSP_INFO_GET);
            }
        }

        protected override void ReadPayload() {
            nrProvides = sis.ReadStatus();
            // Make sure that this is the same number we expected to receive.
            if (nrProvides != provides_.Count) {
                throw OpenAccessException.FromCode(ErrorCode.SSP_UNEXPECTED_VALUE);
            }
            foreach (ProtocolParameter provide in provides_) {
                provide.readObject(sis);
            }
        }
    }
}
