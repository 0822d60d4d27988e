/*
 * Sends connection property values and reads the server's values back within the same request,
 * using mode 3. Each parameter is written with its id, type and value. The reply must hold as many
 * entries as were sent, and each parameter then takes its reply value in enumeration order,
 * replacing the value that was sent.
 */
using System;
using System.Collections;
using BriveNia.SuiteAnalyticsConnect;
using App.Core;
using App.Resources;

namespace App.Security {

    
    internal class ProvideSetGetCall : MessageBase {
    
        private ICollection provides_;

        private int nrProvides;
        
        internal ProvideSetGetCall(ICollection provides, RequestBase context) : base(SspFunction.kSSP_FUNC_PROVIDE, context) {
            provides_ = provides;
        }
        
        protected override void WriteContext() {
            sos.WriteReference(context.Reference);
            sos.WriteCompact((int)context.RequestType);
            sos.WriteCompact(3); // SET and GET
            // Tell how many provides there are.
            int total = this.provides_.Count;
            sos.WriteCompactInt(total);
            foreach (ProtocolParameter item in this.provides_) {
                item.writeObject(sos, InfoAccessMode.kSSP_INFO_SETGET);
            }
        }

        protected override void ReadPayload() {
            nrProvides = sis.ReadStatus();
            // The server must answer every provide that was sent.
            if (nrProvides != provides_.Count) {
                throw OpenAccessException.FromCode(ErrorCode.SSP_UNEXPECTED_VALUE);
            }
            foreach (ProtocolParameter item in provides_) {
                // readObject keeps each parameter's type, so each reply value is decoded as the
                // type that was sent.
                item.readObject(sis);
            }
        }
    }
}
