/*
 * Holds the three parts of an XA transaction identifier: the format id, the global transaction id
 * and the branch qualifier. The constructor stores the arrays by reference, so later changes to
 * the caller's arrays show through these fields.
 */
namespace BriveNia.SuiteAnalyticsConnect.ssp {

    public class XaIdentifier {

        public int formatId;

        public byte[] globalTransactionId;

        public byte[] branchQualifier;

        public XaIdentifier(int formatId, byte[] globalTransactionId, byte[] branchQualifier) {
            this.formatId = formatId;
            this.globalTransactionId = globalTransactionId;
            this.branchQualifier = branchQualifier;
        }
    }
}
