/*
 * Performs the per-node step of a tree walk. VisitNode either hands the node and its depth to a
 * NodeVisitor set through SetVisitor or, when none is set, writes one trace line for the node.
 * That trace line holds the indentation, the name of the node's type code and its value, so a walk
 * with no visitor dumps the tree as an indented outline. level is the depth counter that
 * subclasses such as DepthFirstWalker change while they call VisitNode.
 */
using System;

namespace Connections
{
    internal class TreeWalkerBase
    {
        internal const string footprint = "$Revision$";

        /// <summary>
        /// This stays null until SetVisitor is called, and SetVisitor(null) brings back the trace
        /// output.
        /// </summary>
        private NodeVisitor visitor;

        internal void SetVisitor(NodeVisitor nodeVisitor)
        {
            visitor = nodeVisitor;
        }

        /// <summary>
        /// The value is -1 before any walk. DepthFirstWalker sets it to 0 at the root and moves it
        /// up and down as the walk proceeds.
        /// </summary>
        protected int level = -1;

        internal TreeWalkerBase()
        {
        }

        /// <summary>
        /// The return value tells the caller whether to go on. It is the visitor's answer when a
        /// visitor is set and true for trace output, so trace output never stops a walk.
        /// </summary>
        internal bool VisitNode(SqlNode node, int depth)
        {
            bool result = true;
            if (visitor != null)
            {
                // The depth is passed through unchanged, and the visitor decides what to do with
                // it.
                result = visitor.Visit(node, depth);
            }
            else
            {
                // Each depth step adds five spaces, so a node at depth 2 is indented by ten
                // spaces.
                for (int i = 0; i < depth; i++)
                {
                    global::ConnectionPooling.TraceLog.WriteRaw("     ");
                }
                // Each listed type code writes its constant's name through WriteRaw, and WriteLine
                // then writes the value.
                switch (node.NodeType)
                {
                    case SqlNode.NODE_ROOT:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_ROOT - ");
                        break;
                    case SqlNode.NODE_STATEMENT_ROOT:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_STATEMENT_ROOT - ");
                        break;
                    case SqlNode.NODE_SELECT_STATEMENT:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_SELECT_STATEMENT - ");
                        break;
                    case SqlNode.NODE_UNKNOWN_STATEMENT:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_UNKNOWN_STATEMENT - ");
                        break;
                    case SqlNode.NODE_PAREN_ROOT:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_PAREN_ROOT - ");
                        break;
                    case SqlNode.NODE_FROM_CLAUSE:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_FROM_CLAUSE - ");
                        break;
                    case SqlNode.NODE_WHERE_CLAUSE:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_WHERE_CLAUSE - ");
                        break;
                    case SqlNode.NODE_GROUPBY_CLAUSE:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_GROUPBY_CLAUSE - ");
                        break;
                    case SqlNode.NODE_SETOP_ROOT:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_SETOP_ROOT - ");
                        break;
                    case SqlNode.NODE_ORDERBY_CLAUSE:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_ORDERBY_CLAUSE - ");
                        break;
                    case SqlNode.NODE_HAVING_CLAUSE:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_HAVING_CLAUSE - ");
                        break;
                    case SqlNode.NODE_LIST_PART:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_LIST_PART - ");
                        break;
                    case SqlNode.NODE_UNKNOWN:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_UNKNOWN - ");
                        break;
                    case SqlNode.NODE_ANSI_PARAM:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_ANSI_PARAM - ");
                        break;
                    case SqlNode.NODE_AT_PARAM:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_AT_PARAM - ");
                        break;
                    case SqlNode.NODE_COLON_PARAM:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_COLON_PARAM - ");
                        break;
                    case SqlNode.NODE_COMMA:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_COMMA - ");
                        break;
                    case SqlNode.NODE_WHITESPACE:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_WHITESPACE - ");
                        break;
                    case SqlNode.NODE_STATEMENT_SEPARATOR:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_STATEMENT_SEPARATOR - ");
                        break;
                    case SqlNode.NODE_QUERY_EXP:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_QUERY_EXP - ");
                        break;
                    case SqlNode.NODE_TIME_ESCAPE:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_TIME_ESCAPE - ");
                        break;
                    case SqlNode.NODE_DATE_ESCAPE:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_DATE_ESCAPE - ");
                        break;
                    case SqlNode.NODE_TIMESTAMP_ESCAPE:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_TIMESTAMP_ESCAPE - ");
                        break;
                    case SqlNode.NODE_FUNCTION_ESCAPE:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_FUNCTION_ESCAPE - ");
                        break;
                    case SqlNode.NODE_OUTER_JOIN_ESCAPE:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_OUTER_JOIN_ESCAPE - ");
                        break;
                    case SqlNode.NODE_CALL_PROCEDURE_ESCAPE:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_CALL_PROCEDURE_ESCAPE - ");
                        break;
                    case SqlNode.NODE_CALL_FUNCTION_ESCAPE:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_CALL_FUNCTION_ESCAPE - ");
                        break;
                    case SqlNode.NODE_ESCAPE_ESCAPE:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_ESCAPE_ESCAPE - ");
                        break;
                    case SqlNode.NODE_TABLE_REFERENCE:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_TABLE_REFERENCE - ");
                        break;
                    case SqlNode.NODE_ESCAPE_PARAMETER:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_ESCAPE_PARAMETER - ");
                        break;
                    case SqlNode.NODE_LEFT_OUTER_JOIN_OP:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_LEFT_OUTER_JOIN_OP - ");
                        break;
                    case SqlNode.NODE_RIGHT_OUTER_JOIN_OP:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_RIGHT_OUTER_JOIN_OP - ");
                        break;
                    case SqlNode.NODE_FULL_OUTER_JOIN_OP:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_FULL_OUTER_JOIN_OP - ");
                        break;
                    case SqlNode.NODE_SEARCH_CONDITION:
                        global::ConnectionPooling.TraceLog.WriteRaw("NODE_SEARCH_CONDITION - ");
                        break;
                    // Codes without a case share this label, among them NODE_INSERT_STATEMENT,
                    // NODE_UPDATE_STATEMENT, NODE_DELETE_STATEMENT, NODE_COMMENT and the predicate
                    // codes. The trace cannot tell these apart by type.
                    default:
                        global::ConnectionPooling.TraceLog.WriteRaw("*** Uknown Node *** - ");
                        break;
                }
                // A null value is written as the text NULL, so an empty string value and a missing
                // value look different in the trace.
                if (node.NodeValue != null)
                {
                    global::ConnectionPooling.TraceLog.WriteLine(node.NodeValue, Array.Empty<object>());
                }
                else
                {
                    global::ConnectionPooling.TraceLog.WriteLine("NULL", Array.Empty<object>());
                }
            }
            return result;
        }
    };
}
