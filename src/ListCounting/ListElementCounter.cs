/*
 * Counts the comma-separated elements inside the first parenthesised list a walk reaches, and
 * through the Visit callback records each element's nodes in base.listElements as index and node
 * pairs. CountListElements resets the counters, runs a DepthFirstWalker with this object as
 * visitor, then returns the count.
 */
using Connections;
using NodeSearch;

namespace ListCounting
{
    internal class ListElementCounter : SelectListManipulator
    {
        internal const string footprint = "$Revision$";

        private int parenNestingLevel;

        private int listElementCount;

        internal ListElementCounter(DatabaseVendor vendor) : base(vendor)
        {
        }

        internal int CountListElements(SqlNode root)
        {
            DepthFirstWalker walker = new DepthFirstWalker();
            // -1 means no '(' has been seen yet; the first '(' raises it to 0, the level at which
            // commas separate elements.
            this.parenNestingLevel = -1;
            this.listElementCount = 0;
            walker.SetVisitor(this);
            walker.Traverse(root);
            // A list such as "()" counts 1 at its '(' but records no nodes, so it reports 0.
            if (this.listElementCount == 1 && base.listElements.Count == 0)
            {
                this.listElementCount = 0;
            }
            return this.listElementCount;
        }

        internal override bool Visit(SqlNode node, int level)
        {
            bool continueWalk = true;
            bool recordElement = true;
            if (node.NodeValue != null)
            {
                char first = node.NodeValue[0];
                if (first == '(')
                {
                    this.parenNestingLevel++;
                    if (this.listElementCount == 0)
                    {
                        recordElement = false;
                        this.listElementCount = 1;
                    }
                }
                else if (first == ')')
                {
                    this.parenNestingLevel--;
                    if (this.parenNestingLevel == -1)
                    {
                        recordElement = false;
                        continueWalk = false;
                    }
                }
                else if (this.parenNestingLevel == 0 && first == ',')
                {
                    recordElement = false;
                    this.listElementCount++;
                }
                // For nodes visited as (, a, ',', b, ): a is stored as 0 and a, the comma raises
                // the count to 2, b is stored as 1 and b, and the closing ')' returns false with
                // the count at 2.
                if (this.listElementCount > 0 & recordElement)
                {
                    base.listElements.Add(this.listElementCount - 1);
                    base.listElements.Add(node);
                }
            }
            return continueWalk;
        }
    }
}
