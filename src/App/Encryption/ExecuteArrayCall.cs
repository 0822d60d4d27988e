/*
 * Executes one statement against several parameter sets in a single request and collects the
 * per-set update counts from the reply. WriteContext sends the statement reference, the number of
 * sets and then each set's input values. ReadHeader fills the overall count and the count-prefixed
 * array that the two getters return.
 */
using App.Core;
using App.Security;
using BriveNia.SuiteAnalyticsConnect;

namespace App.Encryption {
    internal class ExecuteArrayCall : SspCall {
        
        private int numParamSets_;

        private int consolidatedUpdateCount_;

        private int[] updateCounts_;
        
        internal ExecuteArrayCall(RequestBase context, int numParamSets, OpenAccessParameter[] parameters) : 
                base(SspFunction.kSSP_FUNC_EXECARRAY, context, parameters) {
            this.numParamSets_ = numParamSets;
        }

        internal int GetConsolidatedUpdateCount() {
            return this.consolidatedUpdateCount_;
        }

        internal int[] GetUpdateCounts() {
            return this.updateCounts_;
        }

        protected override void WriteContext() {
            this.sos.WriteReference(this.context.Reference);
            // The set count comes first so the server knows how many WriteInputValues blocks
            // follow; set i is written with index i, from 0 to numParamSets_ - 1.
            this.sos.WriteCompactInt(this.numParamSets_);
            // Add sets of parameters.
            for (int i = 0; i < this.numParamSets_; i++) {
                OpenAccessParameterCollection.WriteInputValues(this.GetParameters(), this.sos, i);
            }
        }
        protected override void ReadHeader() {
            this.consolidatedUpdateCount_ = this.sis.ReadRowCount(true);
            // The array length comes from the reply, not from numParamSets_. A count of 0 gives an
            // empty array, and a negative count makes the allocation throw OverflowException.
            int count = this.sis.ReadCompactInt();
            this.updateCounts_ = new int[count];
            for (int i = 0; i < count; i++) {
                this.updateCounts_[i] = this.sis.ReadCompactInt();
            }
        }
    }
}
