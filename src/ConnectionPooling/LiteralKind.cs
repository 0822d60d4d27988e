using Connections;

namespace ConnectionPooling
{
	/// <summary>
	/// Base of the escape wrappers handed to SqlTranslator. The escape node's children start with
	/// "{" and the keyword and end with "}".
	/// </summary>
	internal class LiteralKind
	{
		internal const string footprint = "$Revision$";

		internal SqlNode escapeRoot;

		internal SqlGenerator generator = new SqlGenerator();

		internal LiteralKind(SqlNode escapeRoot)
		{
			this.escapeRoot = escapeRoot;
		}

		/// <summary>
		/// The escape's node type, for example 8193 time, 8194 date or 8196 timestamp.
		/// </summary>
		internal int GetEscapeType()
		{
			return escapeRoot.NodeType;
		}

		// The child at the given position (0 is "{"), or null.
		internal SqlNode GetChild(int index)
		{
			SqlNode node = escapeRoot.FirstChild();
			for (int i = 0; i < index && node != null; i++)
			{
				node = node.NextSibling();
			}
			return node;
		}

		// The text of a node without the whitespace around it; "" for null.
		internal string GetText(SqlNode node)
		{
			return (node == null) ? "" : generator.GenerateSql(node).Trim();
		}
	}
}
