/*
 * Counts SELECT statement nodes while walking an entire parsed SQL tree, and reports whether there
 * is more than one.
 */
using Connections;
using NodeSearch;

namespace ConnectionPooling
{
	internal class SelectCounter : NodeVisitor
	{
		/// <summary>
		/// The count adds up across calls on the same instance, because HasMultipleSelects never
		/// clears it.
		/// </summary>
		internal int nrSelect;

		internal bool HasMultipleSelects(SqlNode root)
		{
			TreeWalker walker = new TreeWalker();
			walker.SetVisitor(this);
			walker.Traverse(root);
			return nrSelect > 1;
		}

		internal override bool Visit(SqlNode node, int level)
		{
			if (node.NodeType == SqlNode.NODE_SELECT_STATEMENT)
			{
				nrSelect++;
			}
			return true;
		}
	}
}
