/*
 * Walks an outer-join subtree with two independent cursors. One cursor climbs outward through
 * nested join operators, yielding each join's search condition, and the other steps through the
 * table references in order. After each successful step, the getters turn the current node back
 * into SQL text with the inherited generator and return null if generation throws. Both walks
 * write the shared joinOperator field, so GetJoinOperator reports whichever walk moved last.
 */
namespace NodeSearch {
    using System;
    using Connections;
    using ConnectionPooling;

    internal class OuterJoinReader : LiteralKind {
        internal const string footprint = "$Revision$";
        private SqlNode ojRoot;
        private SqlNode ojCursor;
        private SqlNode trCursor;
        private int joinOperator;
        internal const int NODE_RIGHT_OUTER_JOIN_OP = 1036;
        internal const int NODE_FULL_OUTER_JOIN_OP = 1037;
        internal const int NODE_LEFT_OUTER_JOIN_OP = 1035;
        private SqlNode currentSearchConditionNode;
        private SqlNode currentTableNameNode;
        private bool firstOuterJoinRequest = true;
        private bool firstTableReferenceRequest = true;

        /// <summary>
        /// Takes the third child of the given node as the join root, so the node must have at least
        /// three children.
        /// </summary>
        internal OuterJoinReader(SqlNode node) : base(node) {
            this.ojRoot = node.FirstChild();
            this.ojRoot = this.ojRoot.NextSibling();
            this.ojRoot = this.ojRoot.NextSibling();
        }

        internal bool MoveToNextOuterJoin() {
            bool found = true;
            // Only on the first call, descends through nested outer-join operators by taking each
            // one's third child and stops at the innermost non-join node.
            if (this.firstOuterJoinRequest) {
                this.ojCursor = this.ojRoot;
                while (this.IsOuterJoinOperator(this.ojCursor.NodeType)) {
                    this.ojCursor = this.ojCursor.FirstChild();
                    this.ojCursor = this.ojCursor.NextSibling();
                    this.ojCursor = this.ojCursor.NextSibling();
                }
                this.firstOuterJoinRequest = false;
            }
            // If the next node is the closing brace, the walk ends. Otherwise the sibling after it
            // becomes the current search condition.
            this.ojCursor = this.ojCursor.NextSibling();
            if (this.ojCursor.NodeValue.Equals("}")) {
                found = false;
            }
            if (found) {
                this.currentSearchConditionNode = this.ojCursor.NextSibling();
                // Moving to the parent makes the next call step past this join node and climb one
                // level outward; the parent's node type becomes the reported operator.
                this.ojCursor = this.ojCursor.GetParent();
                this.joinOperator = this.ojCursor.NodeType;
            } else {
                this.currentSearchConditionNode = null;
                // At the end the condition is cleared and joinOperator is set to a fixed value.
                this.joinOperator = 1016;
                found = false;
            }
            return found;
        }

        internal bool NextTableReference() {
            bool found = true;
            // The first call reads the root's operator and its first child; later calls advance
            // two siblings at a time.
            if (this.firstTableReferenceRequest) {
                this.trCursor = this.ojRoot;
                this.joinOperator = this.trCursor.NodeType;
                this.trCursor = this.trCursor.FirstChild();
                this.currentTableNameNode = this.trCursor;
                this.firstTableReferenceRequest = false;
            } else {
                this.trCursor = this.trCursor.NextSibling();
                this.trCursor = this.trCursor.NextSibling();
                if (this.trCursor.NodeType == SqlNode.NODE_TABLE_REFERENCE) {
                    this.currentTableNameNode = this.trCursor;
                } else if (this.IsOuterJoinOperator(this.trCursor.NodeType)) {
                    // A nested join operator is entered through its first child, which becomes the
                    // current table node.
                    this.trCursor = this.trCursor.FirstChild();
                    this.currentTableNameNode = this.trCursor;
                } else if (this.trCursor.NodeType == SqlNode.NODE_SEARCH_CONDITION) {
                    // Reaching the search condition ends the walk and clears the table node, so
                    // GetTableName and GetTableAlias must not be called afterwards.
                    found = false;
                    this.currentTableNameNode = null;
                }
            }
            return found;
        }

        private bool IsOuterJoinOperator(int nodeType) {
            return NODE_LEFT_OUTER_JOIN_OP == nodeType || NODE_RIGHT_OUTER_JOIN_OP == nodeType || NODE_FULL_OUTER_JOIN_OP == nodeType;
        }

        internal string GetSearchCondition() {
            if (this.currentSearchConditionNode == null) {
                return null;
            }
            try {
                return this.generator.GenerateSql(this.currentSearchConditionNode, false);
            } catch (Exception) {
                return null;
            }
        }

        internal int GetJoinOperator() {
            return this.joinOperator;
        }

        internal string GetTableName() {
            SqlNode nameNode = this.currentTableNameNode.FirstChild();
            try {
                return this.generator.GenerateSql(nameNode, false);
            } catch (Exception) {
                return null;
            }
        }

        internal string GetTableAlias() {
            SqlNode aliasNode = this.currentTableNameNode.FirstChild();
            // The alias is the sibling after the name; if it is absent, null is returned without
            // calling the generator.
            aliasNode = aliasNode.NextSibling();
            if (aliasNode == null) {
                return null;
            }
            try {
                return this.generator.GenerateSql(aliasNode, false);
            } catch (Exception) {
                return null;
            }
        }
    }
}
