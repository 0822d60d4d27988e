namespace NodeSearch
{
	internal class TreeWalker : global::Connections.TreeWalkerBase
	{
		internal const string footprint = "$Revision$";

		internal TreeWalker()
		{
		}

		internal bool Traverse(global::Connections.SqlNode A_1)
		{
			bool l_2 = true;
			// The depth rises on entry and falls before return, so it is restored on every path
			// and each call sees its own nesting level.
			this.level = this.level + 1;
			if (A_1 != null && l_2)
			{
				A_1 = A_1.FirstChild();
				while (A_1 != null && l_2)
				{
					l_2 = this.Traverse(A_1);
					// The depth passed here is the current call's level, not the child's.
					l_2 = this.VisitNode(A_1, this.level);
					A_1 = A_1.NextSibling();
				}
			}
			this.level--;
			return l_2;
		}
	}
}
