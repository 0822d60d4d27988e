/*
 * Gathers the NodeValue text of nodes that sit below the first FROM node of a tree, so callers can
 * read them back by index. CollectSpecificationObjects walks the tree with this object as visitor,
 * and ObjectCount and GetObjectAt then read the list that Visit built.
 */
using System.Collections;
using Connections;

namespace NodeSearch
{
    internal class FromClauseCollector : NodeVisitor
    {
        internal const string footprint = "$Revision$";

        private int fromLevel;

        private ArrayList objectsInSpecification;

        internal void CollectSpecificationObjects(SqlNode root)
        {
            TreeWalker walker = new TreeWalker();
            // Only fromLevel is reset here; a list left by an earlier call on this instance is
            // kept, and a FROM met in a later call then clears it.
            this.fromLevel = 0;
            walker.SetVisitor(this);
            walker.Traverse(root);
        }

        internal int ObjectCount()
        {
            int num = 0;
            if (this.objectsInSpecification != null)
            {
                num = this.objectsInSpecification.Count;
            }
            return num;
        }

        /// <summary>
        /// Throws when no list exists; ObjectCount returns 0 in that case, so the index must be
        /// below ObjectCount.
        /// </summary>
        internal string GetObjectAt(int index)
        {
            return (string) this.objectsInSpecification[index];
        }

        internal override bool Visit(SqlNode node, int level)
        {
            bool result = true;
            if (node.NodeValue != null && node.NodeType != SqlNode.NODE_WHITESPACE && node.NodeValue[0] != ';')
            {
                if (node.MatchesValue("FROM"))
                {
                    if (this.objectsInSpecification == null)
                    {
                        this.objectsInSpecification = new ArrayList();
                        this.fromLevel = level;
                    }
                    else
                    {
                        this.objectsInSpecification = null;
                        result = false;
                    }
                }
                else if (this.objectsInSpecification != null)
                {
                    // Collection ends at the first node whose level is not deeper than the FROM
                    // node: with FROM at level 2, level 3 nodes are kept and the next level 2 node
                    // returns false.
                    if (level <= this.fromLevel)
                    {
                        result = false;
                    }
                    else
                    {
                        this.objectsInSpecification.Add(node.NodeValue);
                    }
                }
            }
            return result;
        }
    }
}
