/*
 * Builds SQL parse trees out of linked nodes, where each node holds a type code, an optional text
 * value, its parent, its first child and its next sibling. A node's children therefore form a
 * singly linked chain. The append methods walk to the end of a chain before linking and keep
 * parent links in step. PreviousSibling and ReplaceChild find left neighbours by rescanning the
 * parent's chain from its first child. Escape node codes sit at or above NODE_ESCAPE_ROOT, and the
 * other codes lie between NODE_ROOT and NODE_COLON_PARAM.
 */
using System;

namespace Connections
{
    internal class SqlNode
    {
        internal const string footprint = "$Revision$";

        internal const int NODE_ESCAPE_ROOT = 8192;
        internal const int NODE_TIME_ESCAPE = 8193;
        internal const int NODE_DATE_ESCAPE = 8194;
        internal const int NODE_TIMESTAMP_ESCAPE = 8196;
        internal const int NODE_FUNCTION_ESCAPE = 8200;
        internal const int NODE_OUTER_JOIN_ESCAPE = 8208;
        internal const int NODE_CALL_PROCEDURE_ESCAPE = 8209;
        internal const int NODE_CALL_FUNCTION_ESCAPE = 8210;
        internal const int NODE_ESCAPE_ESCAPE = 8212;
        internal const int NODE_EXTENSION_ESCAPE = 8214;

        internal const int NODE_ROOT = 1001;
        internal const int NODE_STATEMENT_ROOT = 1002;
        internal const int NODE_SELECT_STATEMENT = 1003;
        internal const int NODE_INSERT_STATEMENT = 1004;
        internal const int NODE_UPDATE_STATEMENT = 1005;
        internal const int NODE_UNKNOWN_STATEMENT = 1006;
        internal const int NODE_PAREN_ROOT = 1007;
        internal const int NODE_FROM_CLAUSE = 1008;
        internal const int NODE_WHERE_CLAUSE = 1009;
        internal const int NODE_GROUPBY_CLAUSE = 1010;
        internal const int NODE_SETOP_ROOT = 1011;
        internal const int NODE_ORDERBY_CLAUSE = 1012;
        internal const int NODE_HAVING_CLAUSE = 1013;
        internal const int NODE_LIST_PART = 1014;
        internal const int NODE_STATEMENT_SEPARATOR = 1015;
        internal const int NODE_UNKNOWN = 1016;
        internal const int NODE_ANSI_PARAM = 1018;
        internal const int NODE_COMMA = 1019;
        internal const int NODE_WHITESPACE = 1020;
        internal const int NODE_COMMENT = 1021;
        internal const int NODE_QUERY_EXP = 1022;
        internal const int NODE_TABLE_REFERENCE = 1023;
        internal const int NODE_ESCAPE_PARAMETER = 1024;
        internal const int NODE_LEFT_OUTER_JOIN_OP = 1035;
        internal const int NODE_RIGHT_OUTER_JOIN_OP = 1036;
        internal const int NODE_FULL_OUTER_JOIN_OP = 1037;
        internal const int NODE_SEARCH_CONDITION = 1038;
        internal const int NODE_CREATE_TABLE_STATEMENT = 1039;
        internal const int NODE_FOR_CLAUSE = 1040;
        internal const int NODE_PREDICATE_ROOT = 1041;
        internal const int NODE_PREDICATE_TYPE_ROOT = 1042;
        internal const int NODE_COMPARISON_PREDICATE_ROOT = 1043;
        internal const int NODE_BETWEEN_PREDICATE_ROOT = 1044;
        internal const int NODE_IN_PREDICATE_ROOT = 1045;
        internal const int NODE_LIKE_PREDICATE_ROOT = 1046;
        internal const int NODE_VALUE_EXPRESSION_ROOT = 1047;
        internal const int NODE_DELETE_STATEMENT = 1048;
        internal const int NODE_AT_PARAM = 1049;
        internal const int NODE_COLON_PARAM = 1050;

        /// <summary>
        /// Type codes are plain ints and are not checked against the constants above, so any value
        /// can be stored.
        /// </summary>
        private int m_type;
        private String m_value;
        /// <summary>
        /// Parent, first child and next sibling are the only links; no node points to its left
        /// neighbour or to its last child.
        /// </summary>
        private SqlNode m_parent;
        private SqlNode m_rightSibling;
        private SqlNode m_leftMostChild;

        internal SqlNode(int type)
        {
            this.m_type = type;
        }
        internal SqlNode(int type, string value)
        {
            this.m_type = type;
            this.m_value = value;
        }
        internal int NodeType
        {
            get { return m_type; }
            set { m_type = value; }
        }

        internal string NodeValue
        {
            get { return m_value; }
            set { m_value = value; }
        }

        internal SqlNode Parent
        {
            get { return m_parent; }
            set { m_parent = value; }
        }

        internal SqlNode RightSibling
        {
            get { return m_rightSibling; }
            set { m_rightSibling = value; }
        }

        internal SqlNode LeftMostChild
        {
            get { return m_leftMostChild; }
            set { m_leftMostChild = value; }
        }

        internal void SetParent(SqlNode parent)
        {
            this.m_parent = parent;
        }

        internal SqlNode GetParent()
        {
            return m_parent;
        }

        internal bool MatchesValue(String s)
        {
            // The comparison ignores case and uses the current culture. A null argument matches
            // only a null value, because string.Compare orders null before every string and treats
            // two nulls as equal.
            return (string.Compare(s, m_value, true) == 0);
        }

        // Majority of the cases where we take a list of nodes and make the
        // parent of each of them the "this" node

        internal void AppendChild(SqlNode node)
        {
            // A null node is ignored. Otherwise node goes after the last existing child, and any
            // siblings already chained after node come with it and are re-parented. For example,
            // children A and B plus C with sibling D gives A, B, C, D, all with this node as
            // parent.
            if (node != null)
            {
                node.m_parent = this;
                if (m_leftMostChild == null)
                {
                    m_leftMostChild = node;
                }
                else
                {
                    SqlNode temp = m_leftMostChild;
                    while (temp.m_rightSibling != null)
                    {
                        temp = temp.m_rightSibling;
                    }
                    temp.m_rightSibling = node;
                }
                while (node.m_rightSibling != null)
                {
                    node.m_rightSibling.m_parent = this;
                    node = node.m_rightSibling;
                }
            }
        }

        // set the right sibling to the node passed in

        internal void SetNextSibling(SqlNode node)
        {
            // Only the sibling link changes; node's parent is left as it is.
            this.m_rightSibling = node;
        }

        // add a right sibling and parent

        internal void AppendSibling(SqlNode node)
        {
            // Appends node at the end of this node's sibling chain and gives it this node's
            // parent. Siblings already chained after node keep their own parent links.
            if (node != null)
            {
                SqlNode temp = this;
                while (temp.m_rightSibling != null)
                {
                    temp = temp.m_rightSibling;
                }
                temp.m_rightSibling = node;
                node.m_parent = m_parent;
            }
        }

        // get the current left child of this node

        internal SqlNode FirstChild()
        {
            return m_leftMostChild;
        }

        // get the current right sibling of this node

        internal SqlNode NextSibling()
        {
            return m_rightSibling;
        }

        // when we get to a terminal node find its sibling to the left
        // or if no left sibling is found the parent

        internal SqlNode PreviousSibling()
        {
            // Scans the parent's chain from its first child up to this node. With children A, B,
            // C, calling this on C gives B, and calling it on A gives the parent; a node with no
            // parent gives null. This node must be in its parent's chain for the scan to stop.
            SqlNode temp = null;

            if (m_parent != null)
            {
                for (SqlNode t = m_parent.m_leftMostChild; t != this; t = t.m_rightSibling)
                {
                    temp = t;
                }
                if (temp == null)
                    temp = m_parent;
            }

            return temp;
        }

        internal void RemoveChildren()
        {

            // The first-child link is cleared and each former child loses its parent, but their
            // sibling links stay. The detached chain can therefore be re-attached as a whole with
            // AppendChild.
            if (m_leftMostChild != null)
            {
                SqlNode t = m_leftMostChild;
                m_leftMostChild = null;
                while (t != null)
                {
                    t.m_parent = null;
                    t = t.m_rightSibling;
                }
            }
        }

        internal void SetFirstChild(SqlNode node)
        {
            // The previous children are not detached, and only node itself is re-parented. A null
            // node throws NullReferenceException when its parent is set.
            this.m_leftMostChild = node;
            node.m_parent = this;
        }

        internal void ReplaceChild(SqlNode node1, SqlNode node2, SqlNode node3)
        {
            // The parent comes from node1, not from this node, so node1 must have a parent. node3
            // first takes node1's place in the chain, either as the first child or after node1's
            // left neighbour.
            SqlNode node1Parent = node1.GetParent();
            if (node1Parent.m_leftMostChild == node1)
            {
                node1Parent.m_leftMostChild = node3;
                node3.m_parent = node1Parent;
            }
            else
            {
                SqlNode t = node1Parent.m_leftMostChild;
                while (t.m_rightSibling != node1)
                {
                    t = t.m_rightSibling;
                }
                t.m_rightSibling = node3;
                node3.m_parent = t.m_parent;
            }
            SqlNode tmp = node1;
            // Walks right from node1 to the first node for which atOrAfter is true, then links
            // node3 to that node's right sibling, replacing any sibling node3 had. When node1 and
            // node2 are the same node C in A, B, C, D, the loop stops at once and the chain
            // becomes A, B, node3, D.
            while (!atOrAfter(tmp, node2))
            {
                tmp = tmp.m_rightSibling;
            }
            node3.m_rightSibling = tmp.m_rightSibling;
        }
        // is the 2nd node the same as or to the right of the first node

        private bool atOrAfter(SqlNode node1, SqlNode node2)
        {
            if (node1 == node2)
            {
                return true;
            }
            // Any case other than identity is decided by NodeSearcher.SearchFor, with node1 as the
            // start and node2 as the target.
            NodeSearch.NodeSearcher tw = new NodeSearch.NodeSearcher();
            return tw.SearchFor(node1, node2);
        }
    };
}
