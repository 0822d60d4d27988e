/*
 * Walks a node tree depth first, recursing into each child's subtree before visiting that child,
 * so the node passed in is never visited itself.
 */
namespace NodeSearch
{
	internal class TreeWalker : global::Connections.TreeWalkerBase
	{
		internal const string footprint = "$Revision$";

		internal TreeWalker()
		{
		}

		internal bool Traverse(global::Connections.SqlNode node)
		{
			bool keepWalking = true;
			this.level = this.level + 1;
			if (node != null && keepWalking)
			{
				node = node.FirstChild();
				while (node != null && keepWalking)
				{
					keepWalking = this.Traverse(node);
					keepWalking = this.VisitNode(node, this.level);
					node = node.NextSibling();
				}
			}
			// Restores the depth so that all siblings share one level.
			this.level--;
			return keepWalking;
		}
	}
}
