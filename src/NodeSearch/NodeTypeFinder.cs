/*
 * Searches a tree for a node of a given NodeType: FindNodeOfType clears foundNode, stores the
 * wanted type, walks the tree, and returns the match, or null when none is visited.
 */
using Connections;

namespace NodeSearch
{
    internal class NodeTypeFinder : NodeVisitor
    {
        internal const string footprint = "$Revision$";

        internal int searchNodeType;

        internal SqlNode foundNode;

        internal SqlNode FindNodeOfType(SqlNode root, int nodeType)
        {
            TreeWalker walker = new TreeWalker();
            this.foundNode = null;
            this.searchNodeType = nodeType;
            walker.SetVisitor(this);
            walker.Traverse(root);
            return this.foundNode;
        }

        internal override bool Visit(SqlNode node, int level)
        {
            bool result = true;
            // A match returns false to the walker; foundNode holds the last match that gets
            // visited.
            if (node.NodeType == this.searchNodeType)
            {
                result = false;
                this.foundNode = node;
            }
            return result;
        }
    }
}
