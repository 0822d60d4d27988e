using System.Text;

namespace Connections
{
	/// <summary>
	/// Turns a parse tree back into SQL text: the values of a node and its descendants in
	/// pre-order. A node's right siblings are not part of its text.
	/// </summary>
	internal class SqlGenerator
	{
		internal const string footprint = "$Revision$";

		internal string GenerateSql(SqlNode node)
		{
			return this.GenerateSql(node, false);
		}

		/// <summary>
		/// With verbOnly, only the leading word is returned, and for CREATE the word after it
		/// as well ("create table"), which is what SqlStatement.ClassifyStatement compares.
		/// </summary>
		internal string GenerateSql(SqlNode node, bool verbOnly)
		{
			StringBuilder builder = new StringBuilder();
			Append(builder, node);
			string text = builder.ToString();
			if (!verbOnly)
			{
				return text;
			}
			int position = 0;
			string verb = NextWord(text, ref position);
			if (string.Compare(verb, "create", true) == 0)
			{
				verb = verb + " " + NextWord(text, ref position);
			}
			return verb;
		}

		internal void generateSQL(SqlNode node, IOutputWriter writer, Encoding encoding)
		{
			byte[] bytes = encoding.GetBytes(this.GenerateSql(node, false));
			writer.Write(bytes, 0, bytes.Length);
		}

		private static void Append(StringBuilder builder, SqlNode node)
		{
			if (node.NodeValue != null)
			{
				builder.Append(node.NodeValue);
			}
			for (SqlNode child = node.FirstChild(); child != null; child = child.NextSibling())
			{
				Append(builder, child);
			}
		}

		private static string NextWord(string text, ref int position)
		{
			while (position < text.Length && char.IsWhiteSpace(text[position]))
			{
				position++;
			}
			int start = position;
			while (position < text.Length && (char.IsLetterOrDigit(text[position]) || text[position] == '_'))
			{
				position++;
			}
			return text.Substring(start, position - start);
		}
	}
}
