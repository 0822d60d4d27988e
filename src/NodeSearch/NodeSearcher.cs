/*
 * Checks whether a given node occurs in the tree below a root by walking it with TreeWalker and
 * comparing each visited node by reference, not by content.
 */
namespace NodeSearch
{
	internal class NodeSearcher : global::Connections.NodeVisitor
	{
		internal const string footprint = "$Revision$";

		private global::Connections.SqlNode searchNode;

		private bool searchNodeFound;

		internal bool SearchFor(global::Connections.SqlNode root, global::Connections.SqlNode target)
		{
			global::NodeSearch.TreeWalker walker = new global::NodeSearch.TreeWalker();
			this.searchNode = target;
			this.searchNodeFound = false;
			walker.SetVisitor(this);
			walker.Traverse(root);
			return this.searchNodeFound;
		}

		internal override bool Visit(global::Connections.SqlNode node, int level)
		{
			bool keepVisiting = true;
			if (object.ReferenceEquals(node, this.searchNode))
			{
				this.searchNodeFound = true;
				// Returning false asks the walker to stop once the target is found.
				keepVisiting = false;
			}
			return keepVisiting;
		}
	}
}
