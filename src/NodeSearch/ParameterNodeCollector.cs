/*
 * Collects every parameter marker node of one vendor-chosen kind from a SQL tree: the constructor
 * picks the kind, CollectParameterNodes walks the tree with this object as visitor, and Visit
 * appends each matching node in visit order.
 */
using System.Collections;
using Connections;
using ListCounting;

namespace NodeSearch
{
    internal sealed class ParameterNodeCollector : NodeVisitor
    {
        internal const string footprint = "$Revision$";

        private int m_paramNodeToSearch;
        private ArrayList m_paramNodes = new ArrayList();

        internal ParameterNodeCollector(DatabaseVendor vendor)
        {
            // At-sign markers take precedence over colon markers; a vendor matching neither gets
            // 1018, which Visit pairs with NODE_ANSI_PARAM.
            if (SqlStatement.UsesAtMarkers(vendor))
            {
                m_paramNodeToSearch = 1049;
                return;
            }
            if (SqlStatement.UsesColonMarkers(vendor))
            {
                m_paramNodeToSearch = 1050;
                return;
            }
            m_paramNodeToSearch = 1018;
        }

        internal ArrayList CollectParameterNodes(SqlNode root)
        {
            TreeWalker walker = new TreeWalker();
            walker.SetVisitor(this);
            walker.Traverse(root);
            // Returns the internal list itself, which still holds the nodes from earlier calls on
            // this instance.
            return m_paramNodes;
        }

        internal override bool Visit(SqlNode node, int level)
        {
            if (node.NodeType == SqlNode.NODE_ANSI_PARAM && m_paramNodeToSearch == 1018)
            {
                m_paramNodes.Add(node);
            }
            else if (node.NodeType == SqlNode.NODE_AT_PARAM && m_paramNodeToSearch == 1049)
            {
                m_paramNodes.Add(node);
            }
            else if (node.NodeType == SqlNode.NODE_COLON_PARAM && m_paramNodeToSearch == 1050)
            {
                m_paramNodes.Add(node);
            }
            return true;
        }
    }
}
