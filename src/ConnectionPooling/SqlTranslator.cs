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

		internal virtual string TranslateRequest(FunctionExpression A_1)
		{
			return null;
		}

		internal virtual string TranslateRequest(FunctionCall A_1)
		{
			return null;
		}

		internal virtual string TranslateRequest(DateTimeLiteral A_1)
		{
			return null;
		}

		internal virtual string TranslateRequest(EscapeClause A_1)
		{
			return null;
		}

		/// <summary>
		/// The base version asks for full translation of every escape kind; subclasses may return a
		/// lower level.
		/// </summary>
		internal virtual int GetTranslationLevel(int A_1)
		{
			return 2;
		}

		internal virtual string BuildSelectList(OuterJoinReader A_1)
		{
			bool flag = true;
			StringBuilder stringBuilder = new StringBuilder("");
			while (A_1.NextTableReference())
			{
				string text = A_1.GetTableName();
				string text2 = A_1.GetTableAlias();
				if (flag)
				{
					flag = false;
				}
				else
				{
					stringBuilder.Append(", ");
				}
				stringBuilder.Append(text);
				if (text2 != null)
				{
					stringBuilder.Append(" ");
					stringBuilder.Append(text2);
				}
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// This hook does nothing here. Subclasses add the outer-join operator to each search
		/// condition.
		/// </summary>
		internal virtual void AppendClause(StringBuilder A_1, int A_2)
		{
		}

		/// <summary>
		/// Joins each outer-join condition with AND and wraps the earlier terms in brackets. With
		/// no existing clause and three joins you get "WHERE ( (c1 ) AND c2 ) AND c3". The insert
		/// at offset 6 only lands just after "WHERE " when the method builds that prefix itself.
		/// </summary>
		private string BuildWhereClause(OuterJoinReader A_1, string A_2)
		{
			StringBuilder where;
			bool flag = true;
			int num = 0;
			if (A_2 == null)
			{
				where = new StringBuilder("WHERE ");
				flag = true;
			}
			else
			{
				where = new StringBuilder(A_2);
				flag = false;
			}
			while (A_1.MoveToNextOuterJoin())
			{
				StringBuilder stringBuilder = new StringBuilder(A_1.GetSearchCondition());
				int joinOperator = A_1.GetJoinOperator();
				AppendClause(stringBuilder, joinOperator);
				if (flag)
				{
					flag = false;
				}
				else
				{
					where.Append(" ) AND ");
					num++;
				}
				where.Append(stringBuilder.ToString());
			}
			while (num != 0)
			{
				where.Insert(6, " (");
				num--;
			}
			return where.ToString();
		}

		/// <summary>
		/// Each call overwrites the previous translation. Node kinds not listed here leave the
		/// earlier result in place, so call Reset between statements.
		/// </summary>
		internal void Translate(SqlNode A_1, string A_2)
		{
			int num = A_1.NodeType;
			if (num == 8193 || num == 8194 || num == 8196)
			{
				DateTimeLiteral o = new DateTimeLiteral(A_1);
				m_translation = TranslateRequest(o);
				m_newWhere = null;
				return;
			}
			if (num == 8200)
			{
				FunctionCall val = new FunctionCall(A_1);
				m_translation = TranslateRequest(val);
				m_newWhere = null;
				return;
			}
			if (num == 8208)
			{
				OuterJoinReader val2 = new OuterJoinReader(A_1);
				m_translation = BuildSelectList(val2);
				m_newWhere = BuildWhereClause(val2, A_2);
				return;
			}
			if (num == 8209 || num == 8210)
			{
				FunctionExpression val3 = new FunctionExpression(A_1);
				m_translation = TranslateRequest(val3);
				m_newWhere = null;
				return;
			}
			if (num == 8212)
			{
				EscapeClause val4 = new EscapeClause(A_1);
				m_translation = TranslateRequest(val4);
				m_newWhere = null;
				return;
			}
			if (num == 8214)
			{
				RowsetNode val5 = new RowsetNode(A_1);
				m_translation = TranslateRequest(val5);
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
		/// Only a ROWSETSIZE escape changes the rowset size. A non-integer value raises an argument
		/// error and a negative one raises out-of-range. The escape itself turns into empty text.
		/// </summary>
		internal virtual string TranslateRequest(RowsetNode A_1)
		{
			string text = A_1.EscapeName;
			string value = A_1.AltEscapeName;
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
