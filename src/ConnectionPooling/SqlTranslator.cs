/*
 * Turns escape nodes from a parsed SQL tree into replacement text. Translate dispatches on the
 * node type and stores a translation, plus a rewritten WHERE clause for outer joins, which callers
 * read back through GetTranslation and GetNewWhere. The base TranslateRequest overloads for
 * functions, literals, calls and escape clauses return null and are virtual, as is AppendClause,
 * so a subclass supplies that text. The rowset extension only records a row set size. Reset clears
 * all stored results.
 */
using System;
using System.Text;
using App.Encryption;
using Connections;
using ListCounting;
using NodeSearch;

namespace ConnectionPooling
{
	internal class SqlTranslator
	{
		internal const string footprint = "$Revision$";

		private string m_translation;

		private string m_newWhere;

		/// <summary>
		/// A value of -1 means no ROWSETSIZE option has been seen; Reset restores -1.
		/// </summary>
		internal int m_rowSetSize = -1;

		internal const int NO_TRANSLATION_NEEDED = 0;

		internal const int UNADORN_TRANSLATION_NEEDED = 1;

		internal const int FULL_TRANSLATION_NEEDED = 2;

		internal virtual void Reset()
		{
			m_translation = null;
			m_newWhere = null;
			m_rowSetSize = -1;
		}

		internal virtual string TranslateRequest(FunctionExpression function)
		{
			return null;
		}

		internal virtual string TranslateRequest(FunctionCall function)
		{
			return null;
		}

		internal virtual string TranslateRequest(DateTimeLiteral literal)
		{
			return null;
		}

		internal virtual string TranslateRequest(EscapeClause escape)
		{
			return null;
		}

		/// <summary>
		/// The base version returns FULL_TRANSLATION_NEEDED for every type.
		/// </summary>
		internal virtual int GetTranslationLevel(int type)
		{
			return FULL_TRANSLATION_NEEDED;
		}

		/// <summary>
		/// Joins each table name, followed by its alias when there is one, with commas. Example: t1
		/// with alias a and t2 with no alias give "t1 a, t2".
		/// </summary>
		internal virtual string BuildSelectList(OuterJoinReader outerJoin)
		{
			bool first = true;
			StringBuilder stringBuilder = new StringBuilder("");
			while (outerJoin.NextTableReference())
			{
				string tableName = outerJoin.GetTableName();
				string tableAlias = outerJoin.GetTableAlias();
				if (first)
				{
					first = false;
				}
				else
				{
					stringBuilder.Append(", ");
				}
				stringBuilder.Append(tableName);
				if (tableAlias != null)
				{
					stringBuilder.Append(" ");
					stringBuilder.Append(tableAlias);
				}
			}
			return stringBuilder.ToString();
		}

		internal virtual void AppendClause(StringBuilder searchCondition, int joinOperator)
		{
		}

		/// <summary>
		/// Joins the outer-join conditions with AND and wraps the earlier terms in brackets. The "
		/// (" openings are inserted at index 6, which assumes the clause starts with a
		/// six-character prefix such as "WHERE ". Example: with no existing clause and conditions
		/// c1, c2, c3, the result is "WHERE  ( (c1 ) AND c2 ) AND c3". With an existing "WHERE x=1"
		/// and one condition c, the result is "WHERE  (x=1 ) AND c".
		/// </summary>
		private string BuildWhereClause(OuterJoinReader outerJoin, string existingWhere)
		{
			StringBuilder where;
			bool first = true;
			int openBrackets = 0;
			if (existingWhere == null)
			{
				where = new StringBuilder("WHERE ");
				first = true;
			}
			else
			{
				where = new StringBuilder(existingWhere);
				first = false;
			}
			while (outerJoin.MoveToNextOuterJoin())
			{
				StringBuilder stringBuilder = new StringBuilder(outerJoin.GetSearchCondition());
				int joinOperator = outerJoin.GetJoinOperator();
				// Lets a subclass change the condition text according to the join operator; the
				// base version leaves it unchanged.
				AppendClause(stringBuilder, joinOperator);
				if (first)
				{
					first = false;
				}
				else
				{
					where.Append(" ) AND ");
					openBrackets++;
				}
				where.Append(stringBuilder.ToString());
			}
			while (openBrackets != 0)
			{
				where.Insert(6, " (");
				openBrackets--;
			}
			return where.ToString();
		}

		/// <summary>
		/// Only one branch runs. For any other node type the earlier translation and WHERE clause
		/// are left as they were, and only Reset clears them.
		/// </summary>
		internal void Translate(SqlNode escapeNode, string existingWhere)
		{
			int nodeType = escapeNode.NodeType;
			if (nodeType == SqlNode.NODE_TIME_ESCAPE || nodeType == SqlNode.NODE_DATE_ESCAPE || nodeType == SqlNode.NODE_TIMESTAMP_ESCAPE)
			{
				DateTimeLiteral literal = new DateTimeLiteral(escapeNode);
				m_translation = TranslateRequest(literal);
				m_newWhere = null;
				return;
			}
			if (nodeType == SqlNode.NODE_FUNCTION_ESCAPE)
			{
				FunctionCall function = new FunctionCall(escapeNode);
				m_translation = TranslateRequest(function);
				m_newWhere = null;
				return;
			}
			if (nodeType == SqlNode.NODE_OUTER_JOIN_ESCAPE)
			{
				OuterJoinReader outerJoin = new OuterJoinReader(escapeNode);
				// Both builders read the same reader, and the select list is built before the
				// WHERE clause.
				m_translation = BuildSelectList(outerJoin);
				m_newWhere = BuildWhereClause(outerJoin, existingWhere);
				return;
			}
			if (nodeType == SqlNode.NODE_CALL_PROCEDURE_ESCAPE || nodeType == SqlNode.NODE_CALL_FUNCTION_ESCAPE)
			{
				FunctionExpression call = new FunctionExpression(escapeNode);
				m_translation = TranslateRequest(call);
				m_newWhere = null;
				return;
			}
			if (nodeType == SqlNode.NODE_ESCAPE_ESCAPE)
			{
				EscapeClause escape = new EscapeClause(escapeNode);
				m_translation = TranslateRequest(escape);
				m_newWhere = null;
				return;
			}
			if (nodeType == SqlNode.NODE_EXTENSION_ESCAPE)
			{
				RowsetNode rowset = new RowsetNode(escapeNode);
				m_translation = TranslateRequest(rowset);
				m_newWhere = null;
			}
		}

		internal string GetTranslation()
		{
			return m_translation;
		}

		internal string GetNewWhere()
		{
			return m_newWhere;
		}

		/// <summary>
		/// Only a ROWSETSIZE option, matched in any case, has an effect, and any other option is
		/// ignored. Examples: "50" sets 50, "abc" throws an argument exception, and "-1" is stored
		/// and then throws out of range. The translation returned is always empty.
		/// </summary>
		internal virtual string TranslateRequest(RowsetNode rowset)
		{
			string text = rowset.OptionName;
			string value = rowset.OptionValue;
			if (string.Compare(text, "ROWSETSIZE", ignoreCase: true) == 0)
			{
				try
				{
					m_rowSetSize = int.Parse(value);
				}
				catch (Exception)
				{
					throw ExceptionFactory.CreateArgument();
				}
				if (m_rowSetSize < 0)
				{
					throw ExceptionFactory.CreateArgumentOutOfRangeNamed("ROWSETSIZE");
				}
			}
			return "";
		}

		internal int GetRowSetSize()
		{
			return m_rowSetSize;
		}
	}
}
