namespace NodeSearch
{
	internal class NodeSearcher : global::Connections.NodeVisitor
	{
		internal const string footprint = "$Revision$";

		private global::Connections.SqlNode searchNode;

		private bool searchNodeFound;

		internal bool SearchFor(global::Connections.SqlNode A_1, global::Connections.SqlNode A_2)
		{
			global::NodeSearch.TreeWalker l_3 = new global::NodeSearch.TreeWalker();
			// Both fields are reset on each call, so one searcher can be reused for several
			// searches.
			this.searchNode = A_2;
			this.searchNodeFound = false;
			l_3.SetVisitor(this);
			l_3.Traverse(A_1);
			return this.searchNodeFound;
		}

		internal override bool Visit(global::Connections.SqlNode A_1, int A_2)
		{
			bool l_3 = true;
			// The match is by reference identity, so an equal but distinct node does not count.
			if (object.ReferenceEquals(A_1, this.searchNode))
			{
				this.searchNodeFound = true;
				// Returning false reports the match to the caller.
				l_3 = false;
			}
			return l_3;
		}
	}
}
