using Connections;
using NodeSearch;

namespace ConnectionPooling
{
	internal class SelectCounter : NodeVisitor
	{
		internal int nrSelect;

		/// <summary>
		/// Returns true only when the tree holds more than one node of kind 1003. The counter is
		/// not reset, so reusing an instance adds to the earlier count.
		/// </summary>
		internal bool CountSelectsIn(SqlNode A_1)
		{
			TreeWalker walker = new TreeWalker();
			walker.SetVisitor(this);
			walker.Traverse(A_1);
			return nrSelect > 1;
		}

		internal override bool Visit(SqlNode A_1, int A_2)
		{
			if (A_1.NodeType == 1003)
			{
				nrSelect++;
			}
			// Returning true lets the walk continue into the rest of the tree.
			return true;
		}
	}
}
