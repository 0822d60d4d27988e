using System.Collections;
using ConnectionPooling;
using NodeSearch;

namespace Connections
{
	/// <summary>
	/// Replaces each escape left in the tree (format 2) by the translator's text. Escapes are taken
	/// innermost first, so an outer escape sees its inner ones translated. The translation is parsed
	/// as pass-through text, so parameter markers in it stay nodes the collectors find. The escape
	/// node keeps its type, which SqlStatement.IsCallStatement reads.
	/// </summary>
	internal class EscapeRewriter : NodeVisitor
	{
		internal const string footprint = "$Revision$";

		private DatabaseVendor m_dialect;

		private ArrayList m_escapes = new ArrayList();

		internal EscapeRewriter(DatabaseVendor dialect)
		{
			m_dialect = dialect;
		}

		internal void RewriteEscapes(SqlNode root, SqlTranslator translator)
		{
			TreeWalker walker = new TreeWalker();
			walker.SetVisitor(this);
			walker.Traverse(root);
			SqlGenerator generator = new SqlGenerator();
			foreach (SqlNode escape in m_escapes)
			{
				// An outer join passes the WHERE clause of its query, which the translator extends.
				SqlNode where = (escape.NodeType == SqlNode.NODE_OUTER_JOIN_ESCAPE) ? FindWhereClause(escape) : null;
				string currentWhere = (where != null && where.FirstChild() != null) ? generator.GenerateSql(where) : null;
				translator.Translate(escape, currentWhere);
				string text = translator.GetTranslation();
				string newWhere = translator.GetNewWhere();
				SqlNode close = escape.FirstChild();
				while (close.NextSibling() != null)
				{
					close = close.NextSibling();
				}
				if (text == null || (newWhere != null && where == null))
				{
					// No translation: the braces and the keyword become spaces, as at level 1
					// (UNADORN).
					Unadorn(escape.FirstChild());
					if (escape.NodeType != SqlNode.NODE_CALL_PROCEDURE_ESCAPE && escape.NodeType != SqlNode.NODE_CALL_FUNCTION_ESCAPE && escape.NodeType != SqlNode.NODE_ESCAPE_ESCAPE)
					{
						Unadorn(escape.FirstChild().NextSibling());
					}
					Unadorn(close);
					continue;
				}
				if (newWhere != null)
				{
					where.RemoveChildren();
					where.AppendChild(new SqlNode(SqlNode.NODE_WHITESPACE, " "));
					where.AppendChild(this.Parse(newWhere + " "));
				}
				// The whitespace after "}" stays after the translated text.
				SqlNode trailing = close.FirstChild();
				escape.RemoveChildren();
				escape.AppendChild(this.Parse(text));
				escape.AppendChild(trailing);
			}
		}

		internal override bool Visit(SqlNode node, int level)
		{
			int type = node.NodeType;
			if (type > SqlNode.NODE_ESCAPE_ROOT && type <= SqlNode.NODE_EXTENSION_ESCAPE)
			{
				m_escapes.Add(node);
			}
			return true;
		}

		private static void Unadorn(SqlNode node)
		{
			node.NodeValue = " ";
			node.NodeType = SqlNode.NODE_WHITESPACE;
		}

		// The WHERE node (1009) of the nearest enclosing query, or null.
		private static SqlNode FindWhereClause(SqlNode node)
		{
			while (node != null && node.NodeType != SqlNode.NODE_QUERY_EXP)
			{
				node = node.GetParent();
			}
			for (node = (node == null) ? null : node.FirstChild(); node != null; node = node.NextSibling())
			{
				if (node.NodeType == SqlNode.NODE_WHERE_CLAUSE)
				{
					return node;
				}
			}
			return null;
		}

		// Parses text as pass-through with markers (level 1) and returns the chain of its nodes.
		private SqlNode Parse(string text)
		{
			JdbcSqlParser parser = new JdbcSqlParser(null, 1, false, m_dialect);
			return parser.ParseSql(text, '"').FirstChild().FirstChild();
		}
	}
}
