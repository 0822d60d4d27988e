/*
 * Declares to the server the variables used by the statement named by the context reference: the
 * parameters and the cursor's normal variables. It writes their total count as an int, then the
 * descriptors, with parameters first. Either source may be null and is then left out of both the
 * count and the descriptors.
 */
using BriveNia.SuiteAnalyticsConnect;
using App.Core;
using App.Resources;

namespace App.Security {
    internal class ExtendedDefineCall : MessageBase {
    
        private OpenAccessParameter[] parameters_;
    
        private ColumnCollection cursorVars_;

        public ExtendedDefineCall(OpenAccessParameter[] parameters, ColumnCollection cursorVars, RequestBase context) : 
                base(SspFunction.kSSP_FUNC_EXTENDEDDEFINE, context) {
            this.parameters_ = parameters;
            this.cursorVars_ = cursorVars;
        }
        
        protected override void WriteContext() {
            sos.WriteReference(context.Reference);
            // Count how many variables there are.
            int numVars = 0;
            if (this.parameters_ != null) {
                // The count must match the descriptors written below; with 2 from
                // CountFixedLengthParameters and 3 from countNormalVariables, 5 is written.
                numVars += OpenAccessParameterCollection.CountFixedLengthParameters(this.parameters_);
            }
            if (this.cursorVars_ != null) {
                numVars += this.cursorVars_.countNormalVariables();
            }
            // Tell the server how many variables we're defining.
            this.sos.WriteInt(numVars);
            // Define the normal variables.
            if (this.parameters_ != null) {
                OpenAccessParameterCollection.WriteTypeDescriptors(parameters_, sos);
            }
            if (cursorVars_ != null) {
                cursorVars_.defineNormalVariables(sos);
            }
        }
    }
}
