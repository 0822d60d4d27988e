using System.Collections;
using NodeSearch;

namespace Connections
{
	/// <summary>
	/// Splits a comma-separated list into elements: the select list of the outermost query, or a
	/// given list node such as an UPDATE SET list. listElements holds pairs of element index and
	/// node, in pre-order; the commas between elements are left out. Subclasses fill listElements
	/// for other list shapes.
	/// </summary>
	internal class SelectListManipulator : NodeVisitor
	{
		internal const string footprint = "$Revision$";

		protected ArrayList listElements = new ArrayList();

		private DatabaseVendor m_dialect;

		private int m_count;

		private bool m_inComma;

		internal SelectListManipulator(DatabaseVendor dialect)
		{
			m_dialect = dialect;
		}

		/// <summary>
		/// Counts the elements of a list node (1014), or of the outermost select list when given
		/// the tree root; 0 when there is no such list.
		/// </summary>
		internal int CountColumns(SqlNode node)
		{
			SqlNode list = FindList(node);
			listElements.Clear();
			m_count = 0;
			if (list != null && list.FirstChild() != null)
			{
				m_count = 1;
				DepthFirstWalker walker = new DepthFirstWalker();
				walker.SetVisitor(this);
				walker.Traverse(list);
			}
			return m_count;
		}

		internal override bool Visit(SqlNode node, int level)
		{
			// Level 0 is the list node itself; a comma and its whitespace end the current element.
			if (level == 1)
			{
				m_inComma = node.NodeType == SqlNode.NODE_COMMA && node.NodeValue == ",";
				if (m_inComma)
				{
					m_count++;
				}
			}
			if (level > 0 && !m_inComma)
			{
				listElements.Add(m_count - 1);
				listElements.Add(node);
			}
			return true;
		}

		/// <summary>
		/// Replaces the whole select list with the given text.
		/// </summary>
		internal void ReplaceList(SqlNode root, string newList)
		{
			SqlNode list = FindList(root);
			if (list != null)
			{
				list.RemoveChildren();
				list.AppendChild(new SqlNode(SqlNode.NODE_UNKNOWN, newList + " "));
			}
		}

		/// <summary>
		/// The texts of the nodes of an element, whitespace included, or null when there is no
		/// such element.
		/// </summary>
		internal ArrayList GetElementText(int index)
		{
			ArrayList nodes = this.GetElementNodes(index);
			if (nodes == null)
			{
				return null;
			}
			ArrayList texts = new ArrayList();
			foreach (SqlNode node in nodes)
			{
				if (node.NodeValue != null)
				{
					texts.Add(node.NodeValue);
				}
			}
			return texts;
		}

		internal ArrayList GetElementNodes(int index)
		{
			ArrayList nodes = new ArrayList();
			for (int i = 0; i < listElements.Count; i += 2)
			{
				if ((int)listElements[i] == index)
				{
					nodes.Add(listElements[i + 1]);
				}
			}
			return (nodes.Count == 0) ? null : nodes;
		}

		/// <summary>
		/// The first node of the element takes the text; the others are emptied.
		/// </summary>
		internal void SetElementText(int index, string text)
		{
			ArrayList nodes = this.GetElementNodes(index);
			for (int i = 0; nodes != null && i < nodes.Count; i++)
			{
				((SqlNode)nodes[i]).NodeValue = (i == 0) ? text : null;
			}
		}

		// A list node itself, or the select list (1014) of the first query expression (1022) down
		// the first children of the root.
		private static SqlNode FindList(SqlNode node)
		{
			if (node != null && node.NodeType == SqlNode.NODE_LIST_PART)
			{
				return node;
			}
			while (node != null && node.NodeType != SqlNode.NODE_QUERY_EXP)
			{
				node = node.FirstChild();
			}
			for (node = (node == null) ? null : node.FirstChild(); node != null; node = node.NextSibling())
			{
				if (node.NodeType == SqlNode.NODE_LIST_PART)
				{
					return node;
				}
			}
			return null;
		}
	}
}
