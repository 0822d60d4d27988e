/*
 * Requests column descriptions for the statement named by the context reference and turns the
 * reply into one ColumnDescriptorCollection per description. describeDef_ is a list of template
 * elements. For each description the server sends, every template is cloned, added to the
 * collection and then deserialized from the reply, so the order of the templates fixes the order
 * in which fields are read.
 */
using System.Collections;
using System.Collections.Generic;
using BriveNia.SuiteAnalyticsConnect;
using App.Resources;
using App.Core;

namespace App.Security {
    internal class DescribeCall : MessageBase {
    
        private int nrDescribes_;

        private ColumnDescriptorCollection[] descriptors_;
    
        private ICollection describeDef_;

        public DescribeCall(SspFunction func, ICollection describeDef, RequestBase context) : 
                base(func, context) {
            this.describeDef_ = describeDef;
        }
        
        protected override void WriteContext() {
            this.sos.WriteReference(context.Reference);
            // If there was a component, tell it.
            if (sspCall == SspFunction.kSSP_FUNC_GETDESCRIBE) {
                // Only the GETDESCRIBE function adds this extra value after the reference; other
                // functions send the reference alone.
                sos.WriteCompact(1);
            }
        }
        
        protected override void ReadPayload() {
            this.nrDescribes_ = sis.ReadCompactInt();
            this.descriptors_ = new ColumnDescriptorCollection[nrDescribes_];
            for (int i = 0; i < this.nrDescribes_; i = i + 1) {
                this.descriptors_[i] = new ColumnDescriptorCollection();
                foreach (SspElement desTmp in describeDef_) {
                        // Cloning leaves the template in describeDef_ for the next description;
                        // with 2 descriptions and 3 templates, 2 collections of 3 elements are
                        // built and 6 elements are read.
                        SspElement des = ((SspElement)(desTmp.Clone()));
                        this.descriptors_[i].Add(des);
                        des.Deserialize(this.sis);
                }
            }
        }
        
        public virtual ColumnDescriptorCollection[] getDescribe() {
            return this.descriptors_;
        }
    }
}
