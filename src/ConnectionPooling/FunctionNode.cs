using System.Text;
using Connections;

namespace ConnectionPooling
{
	/// <summary>
	/// An escape with a parenthesised argument list ({fn}, {call}, {?=call}). The list is the last
	/// 1007 child of the escape; each argument is a 1024 node.
	/// </summary>
	internal class FunctionNode : LiteralKind
	{
		internal const string footprint = "$Revision$";

		internal FunctionNode(SqlNode escapeRoot) : base(escapeRoot)
		{
		}

		internal SqlNode GetArgumentList()
		{
			SqlNode list = null;
			for (SqlNode node = escapeRoot.FirstChild(); node != null; node = node.NextSibling())
			{
				if (node.NodeType == SqlNode.NODE_PAREN_ROOT)
				{
					list = node;
				}
			}
			return list;
		}

		internal int GetParameterCount()
		{
			int count = 0;
			SqlNode list = GetArgumentList();
			for (SqlNode node = (list == null) ? null : list.FirstChild(); node != null; node = node.NextSibling())
			{
				if (node.NodeType == SqlNode.NODE_ESCAPE_PARAMETER)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// The text of the argument at a 1-based index, or null when there is none.
		/// </summary>
		internal object getParameter(int index)
		{
			SqlNode list = GetArgumentList();
			for (SqlNode node = (list == null) ? null : list.FirstChild(); node != null; node = node.NextSibling())
			{
				if (node.NodeType == SqlNode.NODE_ESCAPE_PARAMETER && --index == 0)
				{
					return GetText(node);
				}
			}
			return null;
		}

		/// <summary>
		/// The text between the parentheses, for example "a, ?".
		/// </summary>
		internal string getAllParameters()
		{
			StringBuilder builder = new StringBuilder();
			SqlNode list = GetArgumentList();
			for (SqlNode node = (list == null) ? null : list.FirstChild(); node != null; node = node.NextSibling())
			{
				if (!(node == list.FirstChild() && node.NodeValue == "(") && !(node.NextSibling() == null && node.NodeValue == ")"))
				{
					builder.Append(generator.GenerateSql(node));
				}
			}
			return builder.ToString().Trim();
		}
	}
}
