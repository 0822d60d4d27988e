/*
 * Walks a SqlNode tree in preorder. It goes down first children until it reaches a leaf, then
 * climbs through Parent links to the nearest node with a right sibling. VisitNode is called on
 * each node with its depth in level, and a visit that returns false ends the walk at once.
 */
using BriveNia.SuiteAnalyticsConnect;

namespace NodeSearch
{
    internal class DepthFirstWalker : Connections.TreeWalkerBase
    {
        internal const string footprint = "$Revision$";
        private bool m_notDoneTraversingLeft;

        internal bool Traverse(Connections.SqlNode node)
        {
            if (node == null)
            {
                return false;
            }
            // The walk stays below the root: once level is back at 0 the loop ends, so the root's
            // own siblings are never visited.
            level = 0;
            do
            {
                m_notDoneTraversingLeft = true;
                do
                {
                    if (this.VisitNode(node, level))
                    {
                        if (node.LeftMostChild == null)
                        {
                            m_notDoneTraversingLeft = false;
                        }
                        else
                        {
                            node = node.LeftMostChild;
                            ++level;
                        }
                    }
                    else
                    {
                        return false;
                    }
                } while (m_notDoneTraversingLeft);

                // Climbing relies on each Parent link matching the chain the node sits in, so that
                // level drops by one per step up.
                while (node.RightSibling == null && level != 0)
                {
                    node = node.Parent;
                    --level;
                }
                node = node.RightSibling;
            } while (level != 0);
            // Finishing the walk also returns false, the same as a null root or a visit that
            // returned false.
            return false;
        }
    }
}
