/*
 * Recursive-descent parser that turns SQL text into a tree of SqlNode objects. It recognizes
 * SELECT, INSERT, UPDATE, DELETE and CREATE TABLE statements, predicates, table references and
 * brace escapes, and wraps any other text as pass-through nodes. ParseSql creates a CharHelper
 * scanner, and each Parse or Match method reads tokens from it. A method that fails puts
 * scanner.scanPosition back where it began, or leaves that to its caller, which is how
 * alternatives are tried one after another. Results travel through the shared nodeSubParse field,
 * which a caller must read right after each call, before the next call overwrites it. processLevel
 * flags select what is parsed, escapeTranslator selects how each escape is parsed, and tableInfo
 * and sqlProcessor receive the tables, INSERT and UPDATE parts and FOR clause flags found on the
 * way.
 */
using System;
using System.Collections;
using System.Text;
using ConnectionPooling;

namespace Connections
{
	/// <summary>
	/// Parses SQL text into a tree of nodes.
	/// </summary>
	internal sealed class JdbcSqlParser
	{
		internal const string footprint = "$Revision$";

		/// <summary>
		/// Receives the table, column and value nodes of INSERT and UPDATE statements and the FOR
		/// UPDATE and READ ONLY flags. The INSERT and UPDATE paths check it for null, but
		/// ParseForClause calls it directly, so it must be set through SetSqlProcessor before text
		/// with a FOR clause is parsed.
		/// </summary>
		internal SqlStatement sqlProcessor = null;
		/// <summary>
		/// Token source for the current parse. ParseSql replaces it on every call, so no parse
		/// method can run before ParseSql has set it.
		/// </summary>
		internal CharHelper scanner = null;
		/// <summary>
		/// Result slot shared by all parse methods: each method stores the node or sibling chain it
		/// built here, or null when it built nothing or failed, and its caller appends that value
		/// before making another call.
		/// </summary>
		private SqlNode nodeSubParse = null;
		/// <summary>
		/// When not null, each recorded table reference adds an object[2] holding the table-name
		/// node and the alias node, which is null when there is no alias. ParseSelect creates the
		/// list, and failed attempts trim their own additions with RemoveRange.
		/// </summary>
		internal ArrayList tableInfo = null;
        /// <summary>
        /// Set only for the duration of ParseOuterJoinEscape; while it is true, IsJoinKeywordAhead
        /// reports no join keyword, so every table inside an outer join escape is recorded.
        /// </summary>
        internal bool parsingOJEscape = false;

		/// <summary>
		/// Level of parsing.
		///		0 - The text is passed through unparsed.
		///		1 - The text is parsed as pass-through text.
		///		Other values are flags that select the constructs to parse.
		/// </summary>
		private int processLevel = 0;
		/// <summary>
		/// When true, ParseInsert also accepts an INSERT with no INTO keyword.
		/// </summary>
		private bool intoIsOptional = false;
		/// <summary>
		/// Asked by GetEscapeFormat for the translation level of each escape type. When it is null,
		/// every escape except an outer join under PROCESS_TABLES gets NO_TRANSLATION_NEEDED.
		/// </summary>
		private SqlTranslator escapeTranslator = null;
		/// <summary>
		/// Handed to the scanner's Init in ParseSql; the parser does not read it anywhere else.
		/// </summary>
		private DatabaseVendor m_sqlDialect;

		/**
		 * The constructor initializes this instance.
		 */
		internal JdbcSqlParser(SqlTranslator escapeTranslator, int processLevel, bool intoIsOptional, DatabaseVendor sqlDialect)
		{
			this.escapeTranslator = escapeTranslator;
			this.processLevel = processLevel;
			this.intoIsOptional = intoIsOptional;
			this.m_sqlDialect = sqlDialect;
		}

		/**
		 * This method sets the reference to the sqlProcessor.
		 * @param <code>processor</code> - The reference to the sqlProcessor object.
		 */
		internal void SetSqlProcessor(SqlStatement processor)
		{
			this.sqlProcessor = processor;
		}

		/**
		 * This method parses an SQL query.
		 * @param <code>String sql</code> - The text to parse.
		 * @param <code>quoteChar</code> - The quote character passed to the scanner.
		 */
		internal SqlNode ParseSql (string sql, char quoteChar )
		{
			// This local shadows the field of the same name, so the field holding ParseRoot's
			// result is read below through this.
			SqlNode nodeSubParse = null;

			this.scanner = new CharHelper();
			this.scanner.Init(sql, '\'', quoteChar, this.m_sqlDialect);
			// Leading whitespace and comment tokens are read here and their nodes dropped before
			// any statement parsing begins.
			SkipLeadingWhitespace();
			if ( ParseRoot() )
			{
		    	nodeSubParse = this.nodeSubParse;
			}
			else
			{
				// Fallback when ParseRoot reports failure: one node of type 1016 that carries the
				// whole unparsed input text.
				nodeSubParse = new SqlNode( 1016, sql );
			}
			return nodeSubParse;
		}

		/**
		 * This method skips leading white space.
		 */
		private void SkipLeadingWhitespace()
		{
			ParseWhitespace();
			this.nodeSubParse = null;
		}

		/**
		 * This method invokes the appropriate parse method for the process level.
		 */
		private bool ParseRoot()
		{
			bool success = false;

			this.nodeSubParse = null;

			SqlNode node = new SqlNode(SqlNode.NODE_ROOT);

			// Level 0 does no tokenizing: the scanner's whole text goes into one NODE_UNKNOWN node
			// under a 1006 node under the root.
			if (this.processLevel == 0)
			{
				SqlNode treeNode = new SqlNode( 1006 );
				treeNode.AppendChild(new SqlNode(SqlNode.NODE_UNKNOWN, this.scanner.GetText()));
				node.AppendChild( treeNode );
				this.nodeSubParse = node;
				success = true;
			}
			else if (this.processLevel == 1)
			{
				// Level 1 parses the text as pass-through text only, so parameter markers, escapes
				// and parentheses still get their own nodes but no statement structure is built.
				if (ParsePassThrough())
				{
					node.AppendChild(this.nodeSubParse);
					this.nodeSubParse = node;
					success = true;
				}
			}
			else
			{
				// Any other level is treated as a set of PROCESS_* flags, and the text is parsed
				// statement by statement.
				ParseStatementList();
				node.AppendChild(this.nodeSubParse);
				this.nodeSubParse = node;
				success = true;
			}

			if ( !success )
			{
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method parses a single statement.
		 */
		private bool ParseStatement()
		{
			bool success = false;

			this.nodeSubParse = null;

			// The order matters. ParsePassThrough always succeeds and consumes everything up to
			// the end of the input, so it must stay last. Every earlier alternative puts the scan
			// position back when it fails, so each following alternative starts at the same token.
			if ( ParseSelectStatement() || ParseInsert() || ParseUpdate() || ParseDelete() || ParseCreateTable() || ParsePassThrough() )
			{
				SqlNode node = new SqlNode(SqlNode.NODE_STATEMENT_ROOT);

				node.AppendChild(this.nodeSubParse);
				this.nodeSubParse = node;
				success = true;
			}

			if ( !success )
			{
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method parses statements up to the end of the input.
		 */
		private void ParseStatementList()
		{
			// Builds a sibling chain with AppendSibling: statement, separator, statement, and so on, ending
			// with the end-of-input node. The first statement node is the head of the chain.
			bool success = false;

			this.nodeSubParse = null;

			SqlNode first = null;

			bool flag = true;
			while (flag)
			{
				// After a statement, the list ends only if end of input follows the optional
				// separator; otherwise the loop parses another statement. Two DELETE statements
				// joined by a type-15 token give the chain: statement, separator node, statement,
				// the second separator slot, and the end node.
				if ( ParseStatement () )
				{
					if (first == null)
					{
						first = this.nodeSubParse;
					}
					else
					{
						first.AppendSibling(this.nodeSubParse);
					}
					// ParseStatementSeparator always returns true; when no type-15 token follows,
					// its slot is null and null is what gets appended.
					if ( ParseStatementSeparator () )
					{
						first.AppendSibling(this.nodeSubParse);
						if ( MatchEndOfInput() )
						{
							first.AppendSibling(this.nodeSubParse);
							success = true;
							flag = false;
						}
					}
				}
				else if ( MatchEndOfInput () )
				{
					success = true;
					flag = false;
				}
			}

			if (success)
			{
				this.nodeSubParse = first;
				return;
			}

			this.nodeSubParse = null;
		}

		/**
		 * This method recognizes an optional statement separator.
		 */
		private bool ParseStatementSeparator()
		{
			this.nodeSubParse = null;
			// Only a type-15 token, as MatchSeparator reads it, produces a
			// NODE_STATEMENT_SEPARATOR node; that token's node and its trailing whitespace become
			// the separator's child.
			if ( MatchSeparator() )
			{
				SqlNode node = new SqlNode(SqlNode.NODE_STATEMENT_SEPARATOR);
				node.AppendChild(this.nodeSubParse);
				this.nodeSubParse = node;
			}
			return true;
		}

		/**
		 * This method parses a CREATE TABLE statement.
		 */
		private bool ParseCreateTable()
		{
			bool success = false;
			this.nodeSubParse = null;
			// Saved so that a CREATE with no TABLE after it, or nothing after CREATE TABLE, leaves
			// the scanner untouched for the next alternative.
			int position = this.scanner.scanPosition;

			if (MatchCreateTable())
			{
				SqlNode node = new SqlNode(SqlNode.NODE_CREATE_TABLE_STATEMENT);

				node.AppendChild(this.nodeSubParse);
				// Everything after CREATE TABLE is one token run with reserved words allowed, so
				// column definitions of any shape are taken; at least one token is required.
				if ( ParseTokens (true, true, null) )
				{
					node.AppendChild(this.nodeSubParse);
					this.nodeSubParse = node;
					success = true;
				}
			}

			if ( !success )
			{
				this.nodeSubParse = null;
				this.scanner.scanPosition = position;
			}
			return success;
		}

		/**
		 * This method parses a SELECT statement with its ORDER BY and FOR clauses.
		 */
		private bool ParseSelectStatement()
		{
			bool success = false;

			this.nodeSubParse = null;
			// Saved so that the whole SELECT, including a good query part, is undone when a
			// started ORDER BY or FOR clause is malformed.
			int n = this.scanner.scanPosition;

			if ( this.ParseSelect() )
			{
				SqlNode node = new SqlNode(SqlNode.NODE_SELECT_STATEMENT);
				node.AppendChild(this.nodeSubParse);
				// ORDER BY and FOR both return true when their keyword is absent, so only a clause
				// that starts and then breaks makes the SELECT statement fail.
				if (ParseOrderByClause())
				{
					node.AppendChild(this.nodeSubParse);
					if (ParseForClause())
					{
						node.AppendChild(this.nodeSubParse);
						this.nodeSubParse = node;
						success = true;
					}
				}
			}

			if (!success)
			{
				this.nodeSubParse = null;
				this.scanner.scanPosition = n;
			}
			return success;
		}

		/**
		 * This method parses a SELECT query specification.
		 */
		private bool ParseSelect()
		{
			// SELECT is parsed only with PROCESS_FULL, or with PROCESS_ESCAPES when outer join
			// escapes need full translation. Example: with PROCESS_ESCAPES and PROCESS_TABLES set
			// but PROCESS_FULL clear, GetEscapeFormat returns FULL_TRANSLATION_NEEDED for outer
			// joins, so the SELECT is still parsed and its FROM tables can be found.
			if ((this.processLevel & SqlStatement.PROCESS_FULL) == 0 && ((this.processLevel & SqlStatement.PROCESS_ESCAPES) == 0 || this.GetEscapeFormat(SqlNode.NODE_OUTER_JOIN_ESCAPE) != SqlTranslator.FULL_TRANSLATION_NEEDED))
			{
				return false;
			}
			bool flag = false;

			this.nodeSubParse = null;
			ArrayList list = null;
			if (this.MatchSelect())
			{
				// Only a SELECT that finds tableInfo null starts a new list and keeps it in list.
				// A SELECT that finds a list already set clears tableInfo, so table references met
				// while it is parsed are not recorded, and when it succeeds tableInfo is set to
				// its own list, which is null.
				if ((this.processLevel & SqlStatement.PROCESS_TABLES) != 0)
				{
					if (this.tableInfo == null)
					{
						list = (this.tableInfo = new ArrayList());
					}
					else
					{
						this.tableInfo = null;
					}
				}
				SqlNode node = new SqlNode(SqlNode.NODE_QUERY_EXP);

				node.AppendChild(this.nodeSubParse);
				// The select list is a plain token run that ends at the first token
				// MatchIdentifier(false) rejects or no alternative reads. For "a, b FROM t" it
				// takes a, the comma and b, and stops at FROM.
				if (this.ParseTokenList())
				{
					node.AppendChild(this.nodeSubParse);
					// FROM, GROUP BY, HAVING and the set operation each succeed with a null slot
					// when absent; WHERE instead yields an empty node. So only a clause that
					// starts and then fails to parse breaks the query.
					if (this.ParseFromClause())
					{
						node.AppendChild(this.nodeSubParse);
						if (this.ParseWhereClause())
						{
							node.AppendChild(this.nodeSubParse);
							if (this.ParseGroupByClause())
							{
								node.AppendChild(this.nodeSubParse);
								if (this.ParseHavingClause())
								{
									node.AppendChild(this.nodeSubParse);
									if (this.ParseSetOperation())
									{
										node.AppendChild(this.nodeSubParse);
										this.nodeSubParse = node;
										flag = true;
									}
								}
							}
						}
					}
				}
			}

			if (flag)
			{
				// On success tableInfo is set to the list this call created, or to null when this
				// SELECT was nested inside another.
				this.tableInfo = list;
			}
			else
			{
				this.nodeSubParse = null;
			}
			return flag;
		}

		/**
		 * This method parses a DELETE statement.
		 */
		private bool ParseDelete()
		{
			// DELETE, UPDATE and INSERT are parsed only with PROCESS_FULL; otherwise
			// ParseStatement moves on to the next alternative.
			if ((this.processLevel & SqlStatement.PROCESS_FULL) == 0)
			{
				return false;
			}
			bool flag = false;

			this.nodeSubParse = null;
			int n = this.scanner.scanPosition;

				if ( this.MatchDelete() )
				{
					SqlNode node = new SqlNode(SqlNode.NODE_DELETE_STATEMENT);

					node.AppendChild(this.nodeSubParse);
					// FROM is optional after DELETE; when present, its node comes before the table
					// name.
					if ( this.MatchFrom() )
					{
						node.AppendChild(this.nodeSubParse);
					}
					if ( this.ParseTableName() )
					{
						node.AppendChild(this.nodeSubParse);
						// ParseWhereClause succeeds without WHERE, so DELETE FROM t alone is a
						// complete statement.
						if ( this.ParseWhereClause() )
						{
							node.AppendChild(this.nodeSubParse);
							this.nodeSubParse = node;
							flag = true;
						}
					}
				}
			

			if (!flag)
			{
				this.nodeSubParse = null;
				this.scanner.scanPosition = n;
			}
			return flag;
		}

		/**
		 * This method parses the UPDATE SET WHERE statement.
		 */
		private bool ParseUpdate()
		{
			if ((this.processLevel & SqlStatement.PROCESS_FULL) == 0)
			{
				return false;
			}
			bool flag = false;

			this.nodeSubParse = null;
			int i = this.scanner.scanPosition;

			if ( this.MatchUpdate() )
			{
				SqlNode node = new SqlNode(SqlNode.NODE_UPDATE_STATEMENT);

				node.AppendChild(this.nodeSubParse);
				if ( this.ParseTableName() )
				{
					// The table-name node is handed to sqlProcessor as soon as it has been parsed,
					// before SET is checked.
					if (this.sqlProcessor != null)
					{
						this.sqlProcessor.SetUpdateTableNode(this.nodeSubParse);
					}
					node.AppendChild(this.nodeSubParse);
					if ( this.MatchSet() )
					{
						node.AppendChild(this.nodeSubParse);
						// The SET list is a plain token run; it ends at WHERE because
						// MatchIdentifier(false) rejects that word, and its node goes to
						// sqlProcessor as the name-value node.
						if ( this.ParseTokenList() )
						{
							if (this.sqlProcessor != null)
							{
								this.sqlProcessor.SetUpdateNameValuesNode(this.nodeSubParse);
							}
							node.AppendChild(this.nodeSubParse);
							if ( this.ParseWhereClause() )
							{
								node.AppendChild(this.nodeSubParse);
								this.nodeSubParse = node;
								flag = true;
							}
						}
					}
				}
			}

			if (!flag)
			{
				this.nodeSubParse = null;
				this.scanner.scanPosition = i;
			}
			return flag;
		}

		/**
		 * This method parses an INSERT statement with VALUES, a subquery or DEFAULT VALUES.
		 */
		private bool ParseInsert()
		{
		    if ((this.processLevel & SqlStatement.PROCESS_FULL) == 0)
			{
				return false;
			}
			bool flag = false;

			this.nodeSubParse = null;

			int n = this.scanner.scanPosition;

			if (MatchInsert() == true)
			{
				SqlNode node = new SqlNode(SqlNode.NODE_INSERT_STATEMENT);

				node.AppendChild(this.nodeSubParse);
				// INTO is consumed when present. With intoIsOptional false, an INSERT without INTO
				// fails and the scanner is rewound to INSERT.
				bool flag2 = MatchInto();
				if (flag2 || this.intoIsOptional)
				{
					if (flag2)
					{
						node.AppendChild(this.nodeSubParse);
					}
					if ( this.ParseTableName() )
					{
						if (this.sqlProcessor != null)
						{
							this.sqlProcessor.SetUpdateTableNode(this.nodeSubParse);
						}
						node.AppendChild(this.nodeSubParse);
						// ParseOptionalColumnList always returns true, so SetUpdateNamesNode is
						// also called when there is no column list and then receives null.
						if ( this.ParseOptionalColumnList() )
						{
							if (this.sqlProcessor != null)
							{
								this.sqlProcessor.SetUpdateNamesNode(this.nodeSubParse);
							}
							node.AppendChild(this.nodeSubParse);
							// Three endings are tried in order: VALUES with a parenthesized list,
							// a parenthesized SELECT, or DEFAULT followed by VALUES.
							if ( this.MatchValues() )
							{
								node.AppendChild(this.nodeSubParse);
								// The value list is parsed as generic parenthesized tokens, so its
								// items are not split into separate value nodes.
								if ( this.ParseParenthesizedTokens() )
								{
									if (this.sqlProcessor != null)
									{
										this.sqlProcessor.SetUpdateValuesNode(this.nodeSubParse);
									}
									node.AppendChild(this.nodeSubParse);
									this.nodeSubParse = node;
									flag = true;
								}
							}
							else if ( this.ParseSubquery() )
							{
								node.AppendChild(this.nodeSubParse);
								this.nodeSubParse = node;
								flag = true;
							}
							else if (MatchDefault() == true)
							{
								node.AppendChild(this.nodeSubParse);
								if ( this.MatchValues() )
								{
									node.AppendChild(this.nodeSubParse);
									this.nodeSubParse = node;
									flag = true;
								}
							}
						}
					}
				}
			}

			if (!flag)
			{
				this.nodeSubParse = null;
				this.scanner.scanPosition = n;
			}
			return flag;
		}

		/**
		 * This method parses a qualified table name.
		 */
		private bool ParseTableName()
		{
			bool success = false;

			// Reads identifiers joined by period tokens, so schema.table becomes one NODE_UNKNOWN
			// node with children schema, the period and table. This method does not restore the
			// scan position when it fails; its callers rewind.
			if ( this.MatchIdentifier(false) )
			{
				SqlNode node = new SqlNode(SqlNode.NODE_UNKNOWN);

				node.AppendChild(this.nodeSubParse);
				bool complete = true;
				while (MatchPeriod())
				{
					node.AppendChild(this.nodeSubParse);
					// A run of consecutive period tokens is accepted, so a..b is a valid name; a
					// name that ends in a period fails.
					while (MatchPeriod())
					{
						node.AppendChild(this.nodeSubParse);
					}
					if (!MatchIdentifier(false))
					{
						complete = false;
						break;
					}
					node.AppendChild(this.nodeSubParse);
				}

				if (complete)
				{
					// A type-15 token right after the name, as MatchSeparator reads it, is taken
					// into the name together with the one token after it, whatever that token's
					// type is.
					if ( this.MatchSeparator())
					{
						node.AppendChild(this.nodeSubParse);
						ConsumeToken();
						node.AppendChild(this.nodeSubParse);
						this.nodeSubParse = node;
						success = true;
					}
					else
					{
						this.nodeSubParse = node;
						success = true;
					}
				}
			}

			if (!success)
			{
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method wraps the remaining text as pass-through text.
		 */
		private bool ParsePassThrough()
		{
			this.nodeSubParse = null;
			SqlNode node = new SqlNode(SqlNode.NODE_UNKNOWN_STATEMENT);

			// ParsePassThroughText reads up to the end of the input and always leaves a chain in
			// the slot, so this method cannot fail.
			this.ParsePassThroughText();
			node.AppendChild(this.nodeSubParse);
			
			this.nodeSubParse = node;
			return true;
		}

		/**
		 * This method collects the pass-through text up to the end of the input.
		 */
		private void ParsePassThroughText()
		{
			this.nodeSubParse = null;

			bool success = false;
			SqlNode first = null;
			// first heads the sibling chain and last is its tail, so each new node is appended
			// after the previous one rather than after the head.
			SqlNode last = null;
			// Stop types are those read by MatchParameterMarker (8, 18, 19), MatchOpenBrace (10),
			// MatchOpenParen (11) and MatchComma (1). Text between them is merged into single
			// nodes, so only these tokens end up as nodes of their own.
			int[] what = { 8, 18, 19, 10, 11, 1 };

			while (!success)
			{
				if ( CollectTextUntil (what) )
				{
					if (first == null)
					{
						first = this.nodeSubParse;
					}
					else
					{
						if (last == null)
						{
							first.AppendSibling(this.nodeSubParse);
						}
						else
						{
							last.AppendSibling(this.nodeSubParse);
						}
						last = this.nodeSubParse;
					}
					this.nodeSubParse = null;
				}
				// End of input closes the chain with MatchEndOfInput's empty node. That method
				// replaces the slot after skipping whitespace, so trailing whitespace is not kept
				// in the tree.
				if ( MatchEndOfInput() )
				{
					if (first == null)
					{
						first = this.nodeSubParse;
					}
					else
					{
						if (last == null)
						{
							first.AppendSibling(this.nodeSubParse);
						}
						else
						{
							last.AppendSibling(this.nodeSubParse);
						}
						last = this.nodeSubParse;
					}
					this.nodeSubParse = first;
					success = true;
				}
				else
				{
					// A stop token none of these three can take is consumed alone by ConsumeToken:
					// a type-1 token, an unmatched opening parenthesis, or a marker when
					// PROCESS_PARAMS is clear. This makes each pass of the loop advance by at
					// least one token.
					if (!MatchParameterMarker() && !this.ParseEscape() && !this.ParseParenthesizedTokens())
					{
						ConsumeToken();
					}
					if (first == null)
					{
						first = this.nodeSubParse;
					}
					else
					{
						if (last == null)
						{
							first.AppendSibling(this.nodeSubParse);
						}
						else
						{
							last.AppendSibling(this.nodeSubParse);
						}
						last = this.nodeSubParse;
					}
				}
			}
		}

		/**
		 * This method parses a list of tokens.
		 */
		private bool ParseTokenList()
		{
			bool success = false;
			this.nodeSubParse = null;

			// Keywords are not allowed, so the list ends at the next reserved word; at least one
			// token is required.
			if ( ParseTokens(true, false, null))
			{
				SqlNode node = new SqlNode(SqlNode.NODE_LIST_PART);
				node.AppendChild(this.nodeSubParse);
				this.nodeSubParse = node;
				success = true;
			}

			if (!success)
			{
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method parses the FROM statement.
		 */
		private bool ParseFromClause()
		{
			bool success = false;

			this.nodeSubParse = null;

			if ( MatchFrom() )
			{
				SqlNode node = new SqlNode(SqlNode.NODE_FROM_CLAUSE);

				// tableCount records the size of tableInfo so entries added by a failed
				// table-reference attempt can be removed before the generic fallback runs.
				int tableCount = 0;
				if (this.tableInfo != null)
				{
					tableCount = this.tableInfo.Count;
				}
				node.AppendChild(this.nodeSubParse);
				// Structured table parsing runs only with PROCESS_TABLES. An outer join escape is
				// tried before a plain comma-separated table list; both restore the scan position
				// when they fail.
				if ((this.processLevel & SqlStatement.PROCESS_TABLES) != 0 && ( this.ParseOuterJoinEscape() || this.ParseTableReference() ))
				{
					node.AppendChild(this.nodeSubParse);
					this.nodeSubParse = node;
					success = true;
				}
				if (!success)
				{
					if (this.tableInfo != null)
					{
						this.tableInfo.RemoveRange(tableCount, this.tableInfo.Count - tableCount);
					}
					// Fallback: the rest of the FROM clause is taken as a plain token run that
					// ends at the next reserved word, such as WHERE.
					if ( this.ParseTokenList() )
					{
						node.AppendChild(this.nodeSubParse);
						this.nodeSubParse = node;
						success = true;
					}
				}
			}
			else
			{
				// No FROM keyword: success with a null slot, so a SELECT without FROM is accepted.
				success = true;
			}

			if (!success)
			{
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method parses the WHERE statement.
		 */
		private bool ParseWhereClause()
		{
			bool success = false;

			this.nodeSubParse = null;

			SqlNode node = new SqlNode(SqlNode.NODE_WHERE_CLAUSE);

			if ( MatchWhere() )
			{
				node.AppendChild(this.nodeSubParse);
				if ( this.ParseCondition() )
				{
					node.AppendChild(this.nodeSubParse);
					this.nodeSubParse = node;
					success = true;
				}
			}
			else
			{
				// Unlike the other optional clauses, a missing WHERE still produces an empty
				// NODE_WHERE_CLAUSE node, which DELETE and UPDATE append.
				this.nodeSubParse = node;
				success = true;
			}

			if (!success)
			{
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method parses the booleanExpression expressions.
		 */
		private bool ParseCondition()
		{
			bool success = false;

			this.nodeSubParse = null;

			int startPosition = this.scanner.scanPosition;

			SqlNode node = new SqlNode(SqlNode.NODE_PREDICATE_ROOT);

			// Structured predicates are built only with PROCESS_PREDICATES; without it the plain
			// token fallback below is used.
			if ((this.processLevel & SqlStatement.PROCESS_PREDICATES) != 0)
			{
				if ( MatchNot() )
				{
					node.AppendChild(this.nodeSubParse);
				}
				// A predicate with an optional tail. Chains nest to the right through
				// ParseConditionTail: "a = 1 AND b = 2 OR c = 3" becomes predicate a = 1 plus a
				// tail holding AND and a condition for "b = 2 OR c = 3", which itself holds an OR
				// tail.
				if ( this.ParsePredicate() )
				{
					node.AppendChild(this.nodeSubParse);
					success = true;
					if ( ParseConditionTail() )
					{
						node.AppendChild(this.nodeSubParse);
					}
				}
				else
				{
					this.scanner.scanPosition = startPosition;
					// When no predicate fits, a parenthesized condition is tried, which recurses
					// into ParseCondition and may be followed by its own tail.
					if (MatchOpenParen())
					{
						node.AppendChild(this.nodeSubParse);
						if ( this.ParseCondition() )
						{
							node.AppendChild(this.nodeSubParse);
							if ( MatchCloseParen() )
							{
								success = true;
								node.AppendChild(this.nodeSubParse);
								if ( ParseConditionTail() )
								{
									node.AppendChild(this.nodeSubParse);
								}
							}
						}
					}
				}
			}

			if (!success)
			{
				this.scanner.scanPosition = startPosition;
				// Fallback from the start position: a plain token run, left in the slot without a
				// NODE_PREDICATE_ROOT wrapper. With PROCESS_PREDICATES set it stops at AND, OR or
				// IS, which MatchIdentifier rejects then; with it clear those words are ordinary
				// tokens and the whole condition is one run.
				if ( this.ParseTokens(true, false, null))
				{
					success = true;
				}
				else
				{
					this.scanner.scanPosition = startPosition;
				}
			}
			else
			{
				this.nodeSubParse = node;
			}
			return success;
		}

		/**
		 * This method parses 'AND' or 'OR'.
		 */
		private bool ParseConditionTail()
		{
			bool success = false;

			SqlNode node = new SqlNode(SqlNode.NODE_UNKNOWN);

			// An optional IS [NOT] TRUE, FALSE or UNKNOWN comes first. After it, AND or OR must be
			// followed by a condition or the tail fails. With neither part present the method
			// returns false with a null slot, which callers read as no tail.
			if ( this.ParseIsTruthValue() )
			{
				node.AppendChild(this.nodeSubParse);
				success = true;
			}
			if ( MatchAnd() || MatchOr() )
			{
				node.AppendChild(this.nodeSubParse);
				if ( this.ParseCondition() )
				{
					node.AppendChild(this.nodeSubParse);
					success = true;
				}
				else
				{
					success = false;
				}
			}

			if (success)
			{
				this.nodeSubParse = node;
			}
			else
			{
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method parses 'is [not] [true | false | unknown]'.
		 */
		private bool ParseIsTruthValue()
		{
			bool success = false;
			
			int startPosition = this.scanner.scanPosition;

			SqlNode node = new SqlNode(SqlNode.NODE_UNKNOWN);

			// IS followed, after an optional NOT, by anything other than TRUE, FALSE or UNKNOWN
			// fails and rewinds, so the IS token is not consumed.
			if ( MatchIs() )
			{
				node.AppendChild(this.nodeSubParse);
				if ( MatchNot() )
				{
					node.AppendChild(this.nodeSubParse);
				}
				if ( MatchTrue() )
				{
					node.AppendChild(this.nodeSubParse);
					success = true;
				}
				else if ( MatchFalse() )
				{
					node.AppendChild(this.nodeSubParse);
					success = true;
				}
				else if ( MatchUnknown() )
				{
					node.AppendChild(this.nodeSubParse);
					success = true;
				}
			}

			if (success)
			{
				this.nodeSubParse = node;
			}
			else
			{
				this.nodeSubParse = null;
				this.scanner.scanPosition = startPosition;
			}
			return success;
		}

		/**
		 * This method parses a group of specified predicates.
		 */
		private bool ParsePredicate()
		{
			bool success = false;

			this.nodeSubParse = null;

			int startPosition = this.scanner.scanPosition;

			SqlNode node = new SqlNode(SqlNode.NODE_PREDICATE_TYPE_ROOT);

			// Alternatives are tried in this order, each from the same start position. For "x
			// BETWEEN 1 AND 2", the comparison's left operand runs x BETWEEN 1 and stops at AND,
			// where no comparison operator follows, so it fails. ParseBetween then matches it.
			if ( this.ParseComparison() )
			{
				node.AppendChild(this.nodeSubParse);
				success = true;
			}
			else
			{
				this.scanner.scanPosition = startPosition;
				if ( this.ParseBetween() )
				{
					node.AppendChild(this.nodeSubParse);
					success = true;
				}
				else
				{
					this.scanner.scanPosition = startPosition;
					if ( this.ParseInList() )
					{
						node.AppendChild(this.nodeSubParse);
						success = true;
					}
					else
					{
						this.scanner.scanPosition = startPosition;
						if ( this.ParseLike() )
						{
							node.AppendChild(this.nodeSubParse);
							success = true;
						}
						else if ( this.ParseIsNull() )
						{
							node.AppendChild(this.nodeSubParse);
							success = true;
						}
					}
				}
			}

			if (!success)
			{
				this.scanner.scanPosition = startPosition;
			}
			else
			{
				this.nodeSubParse = node;
			}
			return success;
		}

		/**
		 * This method parses booleanExpressions that use 'is [not] null'.
		 * e.g.
		 * aaa.bbb is [not] null
		 */
		private bool ParseIsNull()
		{
			bool success = false;
			int startPosition = this.scanner.scanPosition;

			// The operand stops when the next token is the keyword "is", which is only peeked and
			// is left for MatchIs.
			object[] what = { "is" };
			SqlNode node = null;
			if ( this.ParseOperand(what))
			{
				node = new SqlNode(SqlNode.NODE_UNKNOWN);
				node.AppendChild(this.nodeSubParse);
				if ( MatchIs() )
				{
					node.AppendChild(this.nodeSubParse);
					if ( MatchNot() )
					{
						node.AppendChild(this.nodeSubParse);
					}
					if ( MatchNull() )
					{
						node.AppendChild(this.nodeSubParse);
						success = true;
					}
				}
			}

			if (success)
			{
				this.nodeSubParse = node;
			}
			else
			{
				this.nodeSubParse = null;
				this.scanner.scanPosition = startPosition;
			}
			return success;
		}

		/**
		 * This method parses a comparison of two operands.
		 */
		private bool ParseComparison()
		{
			bool success = false;
			int startPosition = this.scanner.scanPosition;

			// The left operand stops at a token of type 3 or 7, the types MatchComparisonOperator
			// reads. A stop token at the very start ends ParseTokens successfully with nothing
			// taken, so an empty left operand is accepted.
			object[] what = { 3, 7 };
			if ( this.ParseOperand(what) )
			{
				SqlNode node = new SqlNode(SqlNode.NODE_COMPARISON_PREDICATE_ROOT);
				node.AppendChild(this.nodeSubParse);
				if ( MatchComparisonOperator() )
				{
					node.AppendChild(this.nodeSubParse);
					// The right operand stops at a type-13 token, as MatchCloseParen reads it,
					// leaving that token for an enclosing parenthesized condition; otherwise it
					// runs until no token alternative matches.
					object[] op = { 13 };
					if ( this.ParseOperand(op) )
					{
						node.AppendChild(this.nodeSubParse);
						success = true;
					}
				}
				this.nodeSubParse = node;
			}

			if (!success)
			{
				this.scanner.scanPosition = startPosition;
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method parses '[not] between ... and ...'.
		 */
		private bool ParseBetween()
		{
			bool success = false;
			int startPosition = this.scanner.scanPosition;

			// The tested operand stops before NOT or BETWEEN, the low bound stops before AND, and
			// the high bound stops at a type-13 token. "x NOT BETWEEN 1 AND 2" gives operand x,
			// NOT, BETWEEN, operand 1, AND and operand 2.
			object[] what = { "not", "between" };
			if ( this.ParseOperand(what) )
			{
				SqlNode node = new SqlNode(SqlNode.NODE_BETWEEN_PREDICATE_ROOT);
				node.AppendChild(this.nodeSubParse);
				if ( MatchNot() )
				{
					node.AppendChild(this.nodeSubParse);
				}
				if ( MatchBetween() )
				{
					node.AppendChild(this.nodeSubParse);
					object[] op = { "and" };
					if ( this.ParseOperand(op) )
					{
						node.AppendChild(this.nodeSubParse);
						if ( MatchAnd() )
						{
							node.AppendChild(this.nodeSubParse);
							object[] op2 = { 13 };
							if ( this.ParseOperand(op2) )
							{
								node.AppendChild(this.nodeSubParse);
								this.nodeSubParse = node;
								success = true;
							}
						}
					}
				}
			}

			if (!success)
			{
				this.scanner.scanPosition = startPosition;
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method parses the ['not'] 'in'.
		 */
		private bool ParseInList()
		{
			bool success = false;
			SqlNode node = null;
			int startPosition = this.scanner.scanPosition;

			object[] what = { "in", "not" };
			if ( this.ParseOperand(what) )
			{
				node = new SqlNode(SqlNode.NODE_IN_PREDICATE_ROOT);
				node.AppendChild(this.nodeSubParse);
				if ( MatchNot() )
				{
					node.AppendChild(this.nodeSubParse);
				}
				if ( MatchIn() )
				{
					node.AppendChild(this.nodeSubParse);
					// A parenthesized SELECT is tried first; only if that fails is the
					// parenthesized list parsed item by item.
					if ( this.ParseSubquery() )
					{
						node.AppendChild(this.nodeSubParse);
						success = true;
					}
					else if ( MatchOpenParen() )
					{
						SqlNode node2 = new SqlNode(SqlNode.NODE_PAREN_ROOT);
						node.AppendChild(node2);
						node2.AppendChild(this.nodeSubParse);
						// Each item stops at a type-1 or type-13 token, the types MatchComma and
						// MatchCloseParen read. For "x IN (1, 2)" the loop takes 1 and the comma,
						// then 2 and the closing token. "x IN ()" is accepted because an operand
						// that meets its stop token first succeeds while empty.
						object[] objArray2 = { 1, 13 };

						success = true;

						bool flag = true;
						do
						{
							if ( this.ParseOperand(objArray2) )
							{
								node2.AppendChild(this.nodeSubParse);
								if ( MatchComma() )
								{
									node2.AppendChild(this.nodeSubParse);
								}
								else if ( MatchCloseParen() )
								{
									node2.AppendChild(this.nodeSubParse);
									flag = false;
								}
								else
								{
									success = false;
								}
							}
							else
							{
								success = false;
							}
						}
						while (success & flag);
					}
				}
			}

			if (success)
			{
				this.nodeSubParse = node;
			}
			else
			{
				this.scanner.scanPosition = startPosition;
			}
			return success;
		}

		/**
		 * This method parses [not] like'.
		 */
		private bool ParseLike()
		{
			bool success = false;
			SqlNode node = null;
			int startPosition = this.scanner.scanPosition;

			object[] what = { "like", "not" };
			if ( this.ParseOperand(what) )
			{
				node = new SqlNode(SqlNode.NODE_LIKE_PREDICATE_ROOT);
				node.AppendChild(this.nodeSubParse);
				if ( MatchNot() )
				{
					node.AppendChild(this.nodeSubParse);
				}
				if ( MatchLike() )
				{
					node.AppendChild(this.nodeSubParse);
					// The pattern operand stops before ESCAPE or at a type-13 token. After ESCAPE
					// exactly one token of any type is taken by ConsumeToken as the escape
					// character.
					object[] op = { "escape", 13 };
					if ( this.ParseOperand(op) )
					{
						node.AppendChild(this.nodeSubParse);
						if ( MatchEscape() )
						{
							node.AppendChild(this.nodeSubParse);
							ConsumeToken();
							node.AppendChild(this.nodeSubParse);
						}
						success = true;
					}
				}
			}

			if (success)
			{
				this.nodeSubParse = node;
			}
			else
			{
				this.scanner.scanPosition = startPosition;
			}
			return success;
		}

		/**
		 * This method parses tokens up to one of the given stop tokens.
		 */
		private bool ParseOperand(object[] stopTokens)
		{
			bool success = false;
			this.nodeSubParse = null;
			int startPosition = this.scanner.scanPosition;

			SqlNode node = new SqlNode(SqlNode.NODE_VALUE_EXPRESSION_ROOT);


			// Required, with reserved words not allowed; when a stop token is the first token,
			// this still succeeds, with a value node that holds an empty slot.
			if ( this.ParseTokens(true, false, stopTokens) )
			{
				node.AppendChild(this.nodeSubParse);
				success = true;
			}
			if (!success)
			{
				this.scanner.scanPosition = startPosition;
			}
			else
			{
				this.nodeSubParse = node;
			}
			return success;
		}

		/**
		 * This method parses the GROUP BY statement.
		 */
		private bool ParseGroupByClause()
		{
			bool success = false;

			this.nodeSubParse = null;

			if ( this.MatchGroupBy() )
			{
				SqlNode node = new SqlNode(SqlNode.NODE_GROUPBY_CLAUSE);
				node.AppendChild(this.nodeSubParse);
				// The grouping list is a plain token run that ends at the next reserved word, such
				// as HAVING or ORDER.
				if ( this.ParseTokens(true, false, null))
				{
					node.AppendChild(this.nodeSubParse);
					this.nodeSubParse = node;
					success = true;
				}
			}
			else
			{
				success = true;
			}

			if (!success)
			{
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method parses the HAVING statement.
		 */
		private bool ParseHavingClause()
		{
			bool success = false;

			this.nodeSubParse = null;

			if ( this.MatchHaving() )
			{
				SqlNode node = new SqlNode(SqlNode.NODE_HAVING_CLAUSE);
				node.AppendChild(this.nodeSubParse);
				// HAVING takes a full condition, with the same predicate handling and plain token
				// fallback as WHERE.
				if ( this.ParseCondition() )
				{
					node.AppendChild(this.nodeSubParse);
					this.nodeSubParse = node;
					success = true;
				}
			}
			else
			{
				success = true;
			}

			if (!success)
			{
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method parses the FOR statement.
		 */
		private bool ParseForClause()
		{
			bool success = false;

			this.nodeSubParse = null;

			int startPosition = this.scanner.scanPosition;

			if ( MatchFor() )
			{
				SqlNode node = new SqlNode(SqlNode.NODE_FOR_CLAUSE);
				node.AppendChild(this.nodeSubParse);
				// FOR UPDATE, optionally followed by OF and a column list, sets HasForUpdate; FOR
				// READ ONLY sets ReadOnly. FOR followed by anything else fails and rewinds, which
				// makes the whole SELECT statement fail.
				if ( MatchUpdate() )
				{
					node.AppendChild(this.nodeSubParse);
					if ( MatchOf() )
					{
						node.AppendChild(this.nodeSubParse);
						if ( this.ParseTokenList() )
						{
							node.AppendChild(this.nodeSubParse);
							this.nodeSubParse = node;
							// sqlProcessor is used here without a null check, so it must have been
							// set before a FOR UPDATE or FOR READ ONLY clause is parsed.
							this.sqlProcessor.SetHasForUpdate(true);
							success = true;
						}
					}
					else
					{
						this.nodeSubParse = node;
						this.sqlProcessor.SetHasForUpdate(true);
						success = true;
					}
				}
				else if ( MatchRead() )
				{
					node.AppendChild(this.nodeSubParse);
					if ( MatchOnly() )
					{
						node.AppendChild(this.nodeSubParse);
						this.nodeSubParse = node;
						this.sqlProcessor.SetReadOnly(true);
						success = true;
					}
				}
			}
			else
			{
				success = true;
			}

			if (!success)
			{
				this.nodeSubParse = null;
				this.scanner.scanPosition = startPosition;
			}
			return success;
		}

		/**
		 * This method parses a UNION, INTERSECT or EXCEPT operation.
		 */
		private bool ParseSetOperation()
		{
			bool success = false;

			this.nodeSubParse = null;

			// UNION, INTERSECT or EXCEPT, then optional ALL and CORRESPONDING parts, then an
			// operand. ParseSetOperand calls ParseSelect, which parses its own set operation, so
			// "a UNION b UNION c" nests the second UNION inside the first operand.
			if ( this.ParseSetOperator() )
			{
				SqlNode node = new SqlNode(SqlNode.NODE_SETOP_ROOT);
				node.AppendChild(this.nodeSubParse);
				if ( this.ParseAllQuantifier() )
				{
					node.AppendChild(this.nodeSubParse);
					if ( this.ParseCorresponding() )
					{
						node.AppendChild(this.nodeSubParse);
						if ( this.ParseSetOperand() )
						{
							node.AppendChild(this.nodeSubParse);
							this.nodeSubParse = node;
							success = true;
						}
					}
				}
			}
			else
			{
				success = true;
			}

			if (!success)
			{
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method parses the CORRESPONDING BY statement (optional).
		 */
		private bool ParseCorresponding()
		{
			bool success = false;

			this.nodeSubParse = null;

			// CORRESPONDING is optional; when present it may be followed by BY and a parenthesized
			// column list.
			if ( MatchCorresponding() )
			{
				SqlNode node = new SqlNode(SqlNode.NODE_UNKNOWN);
				node.AppendChild(this.nodeSubParse);
				if ( this.ParseCorrespondingColumns() )
				{
					node.AppendChild(this.nodeSubParse);
					this.nodeSubParse = node;
					success = true;
				}
			}
			else
			{
				success = true;
			}

			if (!success)
			{
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method parses a [By] ( column list ) construct.
		 */
		private bool ParseCorrespondingColumns()
		{
			bool success = false;
			nodeSubParse = null;

			// Without BY the method succeeds with a null slot. With BY, a parenthesized token list
			// must follow, or CORRESPONDING BY fails.
			if ( MatchBy() )
			{
				SqlNode node = new SqlNode(SqlNode.NODE_UNKNOWN);
				node.AppendChild(nodeSubParse);
				if ( this.ParseParenthesizedTokens() )
				{
					node.AppendChild(nodeSubParse);
					nodeSubParse = node;
					success = true;
				}
			}
			else
			{
				nodeSubParse = null;
				success = true;
			}

			if (!success)
			{
				nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method parses the operand of a set operation.
		 */
		private bool ParseSetOperand()
		{
			bool success = false;

			this.nodeSubParse = null;

			// The operand is a SELECT when one can be parsed, else a plain token run; either
			// result is wrapped in a NODE_UNKNOWN node.
			if ( this.ParseSelect() )
			{
				SqlNode node = new SqlNode(SqlNode.NODE_UNKNOWN);
				node.AppendChild(this.nodeSubParse);
				this.nodeSubParse = node;
				success = true;
			}
			else if (this.ParseTokens (true, false, null) )
			{
				SqlNode node2 = new SqlNode(SqlNode.NODE_UNKNOWN);
				node2.AppendChild(this.nodeSubParse);
				this.nodeSubParse = node2;
				success = true;
			}

			if (!success)
			{
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method parses the ORDER BY statement.
		 */
		private bool ParseOrderByClause()
		{
			bool success = false;
			this.nodeSubParse = null;

			if ( this.MatchOrderBy() )
			{
				SqlNode node = new SqlNode(SqlNode.NODE_ORDERBY_CLAUSE);
				node.AppendChild(this.nodeSubParse);
				// The sort list is a plain token run that ends at the next reserved word, such as
				// FOR.
				if ( this.ParseTokens(true, false, null))
				{
					node.AppendChild(this.nodeSubParse);
					this.nodeSubParse = node;
					success = true;
				}
			}
			else
			{
				success = true;
			}

			if (!success)
			{
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method parses the optional ALL quantifier of a set operation.
		 */
		private bool ParseAllQuantifier()
		{
			
			this.nodeSubParse = null;

			// Always succeeds; the slot holds a wrapper around ALL, or null when ALL is absent.
			if ( MatchAll() )
			{
				SqlNode node = new SqlNode(SqlNode.NODE_UNKNOWN);
				node.AppendChild(this.nodeSubParse);
				this.nodeSubParse = node;
			}

			return true;
		}

		/**
		 * This method parses an optional parenthesized column list.
		 */
		private bool ParseOptionalColumnList()
		{
			this.nodeSubParse = null;

			// Always succeeds; the slot holds the wrapped parenthesized list, or null when none
			// follows.
			if ( this.ParseParenthesizedTokens() )
			{
				SqlNode node = new SqlNode(SqlNode.NODE_UNKNOWN);

				node.AppendChild(this.nodeSubParse);
				this.nodeSubParse = node;
			}

			return true;
		}

		/**
		 * This method parses the query expression operators.
		 * (UNION, INTERSECT, and EXCEPT)
		 */
		private bool ParseSetOperator()
		{
			bool success = false;
			this.nodeSubParse = null;

			// The matched keyword's own node is the result; no wrapper node is built.
			if (MatchUnion())
			{
				success = true;
			}
			else if (MatchIntersect())
			{
				success = true;
			}
			else if (MatchExcept())
			{
				success = true;
			}
			else
			{
				this.nodeSubParse = null;
			}

			if (!success)
			{
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method parses a sequence of tokens up to one of the optional stop tokens.
		 */
		private bool ParseTokens(bool required, bool allowKeywords, object[] stopTokens)
		{
			bool success = false;
			bool flag2 = true;
			bool flag3 = false;

			SqlNode node = null;
			while (flag2)
			{
				this.nodeSubParse = null;
				object[] objArray;
				// Stop tokens are only peeked, never consumed. Every entry is checked: ints by
				// token type through MatchToken, strings as keywords through MatchKeyword. Any
				// match ends the run with success, even if no token has been taken yet.
				if (stopTokens != null)
				{
					objArray = stopTokens;
					for (int i = 0; i < objArray.Length; i++)
					{
						bool flag;
						if (objArray[i].GetType() == typeof(int))
						{
							flag = this.MatchToken((int)objArray[i], 1016, true);
						}
						else
						{
							flag = this.MatchKeyword((string)objArray[i], true);
						}
						if (flag)
						{
							flag3 = true;
							flag2 = false;
							success = true;
						}
					}
				}
				if (!flag3)
				{
					// Alternatives are tried in this order. ParseSubquery comes before
					// ParseParenthesizedTokens, so a parenthesized SELECT becomes a subquery node.
					// MatchIdentifier(allowKeywords) is what ends a run at a reserved word when
					// allowKeywords is false.
					if ( this.MatchIdentifier(allowKeywords) || MatchPeriod() || MatchNumber() || MatchStringLiteral() || this.ParseEscape() || MatchParameterMarker() || MatchComma() || MatchComparisonOperator() || MatchEquals() || this.ParseSubquery() || ParseParenthesizedTokens() )
					{
						if (node == null)
						{
							node = this.nodeSubParse;
						}
						else
						{
							// Each matched item's node, with its trailing whitespace as children,
							// is chained after the first item with AppendSibling.
							node.AppendSibling(this.nodeSubParse);
						}
						success = true;
					}
					else if (!required)
					{
						this.nodeSubParse = null;
						success = true;
						flag2 = false;
					}
					else
					{
						flag2 = false;
					}
				}
			}

			if (!success)
			{
				this.nodeSubParse = null;
			}
			else
			{
				this.nodeSubParse = node;
			}
			return success;
		}

		/**
		 * This method parses a parenthesized token list.
		 */
		private bool ParseParenthesizedTokens()
		{
			bool success = false;

			this.nodeSubParse = null;

			int startPosition = this.scanner.scanPosition;

			if ( MatchOpenParen() )
			{
				SqlNode node = new SqlNode(SqlNode.NODE_PAREN_ROOT);

				node.AppendChild(this.nodeSubParse);
				SqlNode node2 = this.nodeSubParse;
				// Inside the parentheses reserved words are allowed and the run may be empty. The
				// inner chain becomes a child of the opening token's node, and the closing token's
				// node is the root's second child; nested parentheses recurse through ParseTokens.
				if ( this.ParseTokens(false, true, null))
				{
					node2.AppendChild(this.nodeSubParse);
					if ( MatchCloseParen() )
					{
						node.AppendChild(this.nodeSubParse);
						this.nodeSubParse = node;
						success = true;
					}
				}
			}

			if (!success)
			{
				this.nodeSubParse = null;
				this.scanner.scanPosition = startPosition;
			}
			return success;
		}

		/**
		 * This method parses a parenthesized subquery.
		 */
		private bool ParseSubquery()
		{
			bool success = false;

			this.nodeSubParse = null;

			int startPosition = this.scanner.scanPosition;

			if ( MatchOpenParen() )
			{
				SqlNode node = new SqlNode(SqlNode.NODE_PAREN_ROOT);

				node.AppendChild(this.nodeSubParse);
				SqlNode node2 = this.nodeSubParse;
				// Same shape as ParseParenthesizedTokens, but the contents must be a SELECT.
				// Anything else fails and rewinds to the opening token, so
				// ParseParenthesizedTokens can try the same text.
				if ( this.ParseSelect() )
				{
					node2.AppendChild(this.nodeSubParse);
					if ( MatchCloseParen() )
					{
						node.AppendChild(this.nodeSubParse);
						this.nodeSubParse = node;
						success = true;
					}
				}
			}

			if (!success)
			{
				this.scanner.scanPosition = startPosition;
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method is a generic ODBC escape processor.  This is the top-level escape parsing method.
		 */
		private bool ParseEscape()
		{
			bool success = false;

			this.nodeSubParse = null;
			// Escapes are parsed only with PROCESS_ESCAPES; otherwise an opening brace is treated
			// as an ordinary token by the callers.
			if ((this.processLevel & SqlStatement.PROCESS_ESCAPES) == 0)
			{
				return false;
			}

			int startPosition = this.scanner.scanPosition;

			// Lookahead only: the position is restored in both branches, so each escape parser
			// below starts at the opening brace and reads it with its own format.
			if ( this.MatchOpenBrace(0) )
			{
				this.scanner.scanPosition = startPosition;
			}
			else
			{
				this.scanner.scanPosition = startPosition;
				return false;
			}
			// Each parser restores the position when it fails. ParseCallEscape tries both call
			// forms itself; ParseExtensionEscape is the last one tried.
			if (this.ParseCallEscape() || this.ParseFunctionEscape() || this.ParseOuterJoinEscape() || this.ParseTimeEscape() || ParseDateEscape() || this.ParseTimestampEscape() || this.ParseLikeEscape() || this.ParseExtensionEscape())
			{
				success = true;
			}
			if (!success)
			{
				this.scanner.scanPosition = startPosition;
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method parses an extension escape, e.g. {EXT name value}.
		 */
		private bool ParseExtensionEscape()
		{
			bool flag = false;

			this.nodeSubParse = null;

			int startPosition = this.scanner.scanPosition;

			int escapeType = this.GetEscapeFormat(SqlNode.NODE_EXTENSION_ESCAPE);
			if (this.MatchOpenBrace(escapeType))
			{
				SqlNode node = new SqlNode(SqlNode.NODE_EXTENSION_ESCAPE);

				node.AppendChild(this.nodeSubParse);
				// Sequence: EXT, a token RowsetNode.IsRowsetSize accepts, a type-16 token as
				// MatchNumber reads it, and the closing brace.
				if ( MatchExt() )
				{
					node.AppendChild(this.nodeSubParse);
					if ( this.ParseRowsetName() )
					{
						node.AppendChild(this.nodeSubParse);
						if ( MatchNumber() )
						{
							node.AppendChild(this.nodeSubParse);
							if (this.MatchCloseBrace(escapeType))
							{
								node.AppendChild(this.nodeSubParse);
								this.nodeSubParse = node;
								flag = true;
							}
						}
					}
				}
			}

			if (!flag)
			{
				this.scanner.scanPosition = startPosition;
				this.nodeSubParse = null;
			}
			return flag;
		}

		/**
		 * This method checks for a rowset option name.
		 */
		private bool ParseRowsetName()
		{
			bool success = false;
			nodeSubParse = null;

			int position = this.scanner.scanPosition;

			TypedValue token = this.scanner.NextToken();

			// Only a type-9 token that IsRowsetSize accepts is taken; trailing whitespace becomes
			// children of its node.
			if (token.Type() == 9 && global::NodeSearch.RowsetNode.IsRowsetSize(token.Value()))
			{
				SqlNode node = new SqlNode(SqlNode.NODE_UNKNOWN, token.Value());
				ParseWhitespace();
				
				if (nodeSubParse == null)
				{
					nodeSubParse = node;
				}
				else
				{
					node.AppendChild(nodeSubParse);
					nodeSubParse = node;
				}
				success = true;
			}

			if (!success)
			{
				nodeSubParse = null;
				scanner.scanPosition = position;
			}
			return success;
		}

		/**
		 * This method parses a time escape.
		 */
		private bool ParseTimeEscape()
		{
			bool success = false;

			this.nodeSubParse = null;

			int startPosition = this.scanner.scanPosition;

			// Each escape type asks GetEscapeFormat for its own format, which decides both how the
			// braces are kept and how the value is parsed.
			int escapeType = this.GetEscapeFormat(SqlNode.NODE_TIME_ESCAPE);

			if (this.MatchOpenBrace(escapeType))
			{
				SqlNode node = new SqlNode(SqlNode.NODE_TIME_ESCAPE);
				node.AppendChild(this.nodeSubParse);
				if (this.MatchT(escapeType))
				{
					node.AppendChild(this.nodeSubParse);
					if ( this.ParseEscapeValue(node, escapeType))
					{
						this.nodeSubParse = node;
						success = true;
					}
				}
			}

			if (!success)
			{
				this.scanner.scanPosition = startPosition;
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method parses a date escape.
		 */
		private bool ParseDateEscape()
		{
			bool success = false;

			this.nodeSubParse = null;

			int startPosition = this.scanner.scanPosition;

			int escapeType = this.GetEscapeFormat(SqlNode.NODE_DATE_ESCAPE);
			if (this.MatchOpenBrace(escapeType))
			{
				SqlNode node = new SqlNode(SqlNode.NODE_DATE_ESCAPE);
				node.AppendChild(this.nodeSubParse);
				if (this.MatchD(escapeType))
				{
					node.AppendChild(this.nodeSubParse);
					if ( this.ParseEscapeValue(node, escapeType))
					{
						this.nodeSubParse = node;
						success = true;
					}
				}
			}

			if (!success)
			{
				this.scanner.scanPosition = startPosition;
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method parses a timestamp escape.
		 */
		private bool ParseTimestampEscape()
		{
			bool success = false;
			this.nodeSubParse = null;

			int startPosition = this.scanner.scanPosition;

			int escapeType = this.GetEscapeFormat(SqlNode.NODE_TIMESTAMP_ESCAPE);
			if (this.MatchOpenBrace(escapeType))
			{
				SqlNode node = new SqlNode(SqlNode.NODE_TIMESTAMP_ESCAPE);
				node.AppendChild(this.nodeSubParse);
				if (this.MatchTs(escapeType))
				{
					node.AppendChild(this.nodeSubParse);
					if ( this.ParseEscapeValue(node, escapeType))
					{
						this.nodeSubParse = node;
						success = true;
					}
				}
			}

			if (!success)
			{
				this.scanner.scanPosition = startPosition;
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method parses a like escape character escape.
		 */
		private bool ParseLikeEscape()
		{
			bool success = false;

			this.nodeSubParse = null;

			int startPosition = this.scanner.scanPosition;

			int escapeType = this.GetEscapeFormat(SqlNode.NODE_ESCAPE_ESCAPE);

			if (this.MatchOpenBrace(escapeType))
			{
				SqlNode node = new SqlNode(SqlNode.NODE_ESCAPE_ESCAPE);

				node.AppendChild(this.nodeSubParse);
				if (MatchEscape())
				{
					node.AppendChild(this.nodeSubParse);
					if ( this.ParseEscapeValue(node, escapeType))
					{
						this.nodeSubParse = node;
						success = true;
					}
				}
			}

			if (!success)
			{
				this.scanner.scanPosition = startPosition;
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method parse the value string of an escape.
		 */
		private bool ParseEscapeValue(SqlNode escapeNode, int escapeFormat)
		{
			bool success = false;
			this.nodeSubParse = null;
			int startPosition = this.scanner.scanPosition;

			// With full translation the body must be exactly one string literal followed by the
			// closing brace; anything else fails, and the caller rewinds to the opening brace.
			if (escapeFormat == SqlTranslator.FULL_TRANSLATION_NEEDED)
			{
				if ( MatchStringLiteral() )
				{
					escapeNode.AppendChild(this.nodeSubParse);
					if (MatchCloseBrace(escapeFormat))
					{
						escapeNode.AppendChild(this.nodeSubParse);
						success = true;
					}
				}
			}
			else
			{
				// For any other format the body is collected raw up to the closing brace or the
				// end of input, and the escape node is retyped to NODE_UNKNOWN, so this branch
				// always succeeds.
				this.ParseEscapeBody(escapeFormat);
				escapeNode.AppendChild(this.nodeSubParse);
				escapeNode.NodeType = SqlNode.NODE_UNKNOWN;
				success = true;
			}

			if (!success)
			{
				this.scanner.scanPosition = startPosition;
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method parses a scalar function escape '{FN name(arguments)}'.
		 */
		private bool ParseFunctionEscape()
		{
			bool success = false;

			this.nodeSubParse = null;

			int startPosition = this.scanner.scanPosition;

			int escapeType = this.GetEscapeFormat(SqlNode.NODE_FUNCTION_ESCAPE);

			if (this.MatchOpenBrace(escapeType))
			{
				SqlNode node = new SqlNode(SqlNode.NODE_FUNCTION_ESCAPE);

				node.AppendChild(this.nodeSubParse);
				if (this.MatchFn(escapeType))
				{
					node.AppendChild(this.nodeSubParse);
					// With format 2 the escape is parsed as a function name, an optional argument
					// list and the closing brace; any other format collects the body raw and
					// retypes the node to NODE_UNKNOWN.
					if (escapeType == 2)
					{
						if ( MatchFunctionName() )
						{
							node.AppendChild(this.nodeSubParse);
							if ( ParseArgumentList() )
							{
								node.AppendChild(this.nodeSubParse);
								if (MatchCloseBrace(escapeType))
								{
									node.AppendChild(this.nodeSubParse);
									this.nodeSubParse = node;
									success = true;
								}
							}
						}
					}
					else
					{
						this.ParseEscapeBody(escapeType);
						node.AppendChild(this.nodeSubParse);
						this.nodeSubParse = node;
						node.NodeType = SqlNode.NODE_UNKNOWN;
						success = true;
					}
				}
			}

			if (!success)
			{
				this.scanner.scanPosition = startPosition;
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method parses a procedure call escape, with or without a return value.
		 */
		private bool ParseCallEscape()
		{
			bool success = false;

			this.nodeSubParse = null;

			SqlNode node;
			int escapeFormat;

			int startPosition = this.scanner.scanPosition;

			// First form: a marker, a type-7 token as MatchEquals reads it, CALL and the body. The
			// marker goes through MatchParameterMarker, so with PROCESS_PARAMS clear this form
			// cannot match.
			escapeFormat = this.GetEscapeFormat(SqlNode.NODE_CALL_FUNCTION_ESCAPE);

			if (this.MatchOpenBrace(escapeFormat))
			{
				node = new SqlNode(SqlNode.NODE_CALL_FUNCTION_ESCAPE);
				node.AppendChild(this.nodeSubParse);
				if ( MatchParameterMarker() )
				{
					node.AppendChild(this.nodeSubParse);
					if ( MatchEquals() )
					{
						node.AppendChild(this.nodeSubParse);
						if ( MatchCall () )
						{
							node.AppendChild(this.nodeSubParse);
							if (this.ParseCallEscapeBody(node, escapeFormat))
							{
								this.nodeSubParse = node;
								success = true;
							}
						}
					}
				}
			}

			if (!success)
			{
				this.scanner.scanPosition = startPosition;
				this.nodeSubParse = null;
				// Second form, CALL without the leading marker. Its format is looked up separately
				// because the translator may give the two escape types different levels; the
				// position was restored first.
				escapeFormat = this.GetEscapeFormat(SqlNode.NODE_CALL_PROCEDURE_ESCAPE);
				if (this.MatchOpenBrace(escapeFormat))
				{
					node = new SqlNode(SqlNode.NODE_CALL_PROCEDURE_ESCAPE);
					node.AppendChild(this.nodeSubParse);
					if ( MatchCall () )
					{
						node.AppendChild(this.nodeSubParse);
						if (this.ParseCallEscapeBody(node, escapeFormat))
						{
							this.nodeSubParse = node;
							success = true;
						}
					}
				}
			}

			if (!success)
			{
				this.scanner.scanPosition = startPosition;
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method parses the body of a procedure call escape.
		 */
		private bool ParseCallEscapeBody(SqlNode escapeNode, int escapeFormat)
		{
			bool success = false;
			this.nodeSubParse = null;
			int startPosition = this.scanner.scanPosition;

			if (escapeFormat == SqlTranslator.FULL_TRANSLATION_NEEDED)
			{
				// With full translation the body is a qualified name read by ParseTableName, an
				// optional argument list and the closing brace. ParseTableName does not rewind, so
				// this method restores the position itself on failure.
				if ( this.ParseTableName() )
				{
					escapeNode.AppendChild(this.nodeSubParse);
					if ( ParseArgumentList() )
					{
						escapeNode.AppendChild(this.nodeSubParse);
						if (MatchCloseBrace(escapeFormat))
						{
							escapeNode.AppendChild(this.nodeSubParse);
							success = true;
						}
					}
				}
			}
			else
			{
				this.ParseEscapeBody(escapeFormat);
				escapeNode.AppendChild(this.nodeSubParse);
				escapeNode.NodeType = SqlNode.NODE_UNKNOWN;
				success = true;
			}

			if (!success)
			{
				this.scanner.scanPosition = startPosition;
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method checks for the outer join escape '{OJ fromtable }'.
		 * or joins '{OJ tableExpression [LEFT | RIGHT | FULL] OUTER JOIN tableExpression ON searchCondition }'.
		 */
		private bool ParseOuterJoinEscape()
		{

			bool success = false;
			nodeSubParse = null;

            // Set so that IsJoinKeywordAhead returns false while the escape is parsed, letting
            // ParseTableReference record every table of the join; it is cleared again before every
            // return.
            this.parsingOJEscape = true;

			int startPosition = this.scanner.scanPosition;

			int escapeType = this.GetEscapeFormat(SqlNode.NODE_OUTER_JOIN_ESCAPE);

			if (this.MatchOpenBrace(escapeType))
			{
				SqlNode node = new SqlNode(SqlNode.NODE_OUTER_JOIN_ESCAPE);

				node.AppendChild(this.nodeSubParse);
				if (this.MatchOj(escapeType))
				{
					node.AppendChild(this.nodeSubParse);
					if (escapeType == 2)
					{
						// Example "{oj t1 LEFT OUTER JOIN t2 ON t1.a = t2.a}": t1 is read as a
						// table reference with no alias, since LEFT is reserved; LEFT OUTER JOIN
						// sets the join type; t2 is the joined table; the ON condition is a token
						// run that ends at the closing brace.
						if (this.ParseOuterJoin())
						{
							node.AppendChild(this.nodeSubParse);
							if (this.MatchCloseBrace(escapeType))
							{
								node.AppendChild(this.nodeSubParse);
								this.nodeSubParse = node;
								success = true;
							}
						}
					}
					else
					{
						this.ParseEscapeBody(escapeType);
						node.AppendChild(this.nodeSubParse);
						this.nodeSubParse = node;
						node.NodeType = SqlNode.NODE_UNKNOWN;
						success = true;
					}
				}
			}

			if (!success)
			{
				this.scanner.scanPosition = startPosition;
				this.nodeSubParse = null;
			}
            this.parsingOJEscape = false;

			return success;
		}

		/**
		 * This method checks for outer join escape syntax.
		 */
		private bool ParseOuterJoin()
		{
			bool success = false;
			nodeSubParse = null;
			int position = this.scanner.scanPosition;

			// n is the size of tableInfo before this attempt, so tables added by a failed attempt
			// are removed again and not left behind in the list.
			int n = 0;
			if (tableInfo != null)
			{
				n = tableInfo.Count;
			}
			if ( ParseTableReference() )
			{
				SqlNode node = new SqlNode(SqlNode.NODE_UNKNOWN);
				node.AppendChild(this.nodeSubParse);
				// ParseJoinType retypes node to the matching outer join type, so this node, not
				// the join-type node, carries the join kind.
				if (this.ParseJoinType(node))
				{
					node.AppendChild(this.nodeSubParse);
					if ( this.ParseJoinedTable() )
					{
						node.AppendChild(this.nodeSubParse);
						if ( MatchOn() )
						{
							node.AppendChild(this.nodeSubParse);
							if ( ParseJoinCondition() )
							{
								node.AppendChild(this.nodeSubParse);
								this.nodeSubParse = node;
								success = true;
							}
						}
					}
				}
			}

			if (!success)
			{
				if (tableInfo != null)
				{
					tableInfo.RemoveRange(n, tableInfo.Count - n);
				}
				this.scanner.scanPosition = position;
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method checks for a join statement.
		 */
		private bool ParseJoinedTable()
		{
			this.nodeSubParse = null;

			int n = 0;
			if (tableInfo != null)
			{
				n = tableInfo.Count;
			}
			// A nested outer join is tried first, so chains of outer joins nest to the right. When
			// it fails, its table entries are removed before the plain table reference is tried;
			// without that, a table such as t2 would be recorded twice.
			if ( this.ParseOuterJoin() )
			{
				return true;
			}
			if (tableInfo != null)
			{
				tableInfo.RemoveRange(n, tableInfo.Count - n);
			}
			if ( ParseTableReference() != true )
			{
				return false;
			}
			return true;
		}

		/**
		 * This method checks for join types.
		 */
		private bool ParseJoinType(SqlNode joinNode)
		{
			bool result = false;
			this.nodeSubParse = null;
			int startPosition = this.scanner.scanPosition;

			SqlNode node = new SqlNode(SqlNode.NODE_UNKNOWN);

			// Only LEFT, RIGHT or FULL are accepted, and both OUTER and JOIN must follow, so LEFT
			// JOIN without OUTER fails and rewinds.
			if (MatchLeft())
			{
				joinNode.NodeType = SqlNode.NODE_LEFT_OUTER_JOIN_OP;
				node.AppendChild(this.nodeSubParse);
				result = true;
			}
			else if (MatchRight())
			{
				joinNode.NodeType = SqlNode.NODE_RIGHT_OUTER_JOIN_OP;
				node.AppendChild(this.nodeSubParse);
				result = true;
			}
			else if (MatchFull())
			{
				joinNode.NodeType = SqlNode.NODE_FULL_OUTER_JOIN_OP;
				node.AppendChild(this.nodeSubParse);
				result = true;
			}

			if (result)
			{
				result = false;
				if (this.MatchKeyword("outer", false))
				{
					node.AppendChild(this.nodeSubParse);
					if (this.MatchKeyword("join", false))
					{
						node.AppendChild(this.nodeSubParse);
						this.nodeSubParse = node;
						result = true;
					}
				}
			}

			if (!result)
			{
				this.scanner.scanPosition = startPosition;
				this.nodeSubParse = null;
			}
			return result;
		}

		/**
		 * This method parses a comma separated list of table references.
		 */
		private bool ParseTableReference()
		{
			bool success = false;
			this.nodeSubParse = null;
			
			int startPosition = this.scanner.scanPosition;

			if ( this.ParseTableName() )
			{
				SqlNode node = new SqlNode(SqlNode.NODE_TABLE_REFERENCE);

				node.AppendChild(this.nodeSubParse);

				object[] objArray = null;

				// A table is recorded only with PROCESS_TABLES, a list in tableInfo, and no join
				// keyword right after the name.
				if ((processLevel & SqlStatement.PROCESS_TABLES) != 0 && this.tableInfo != null && !IsJoinKeywordAhead())
				{
					objArray = new object[2];
					objArray[0] = this.nodeSubParse;
					this.tableInfo.Add(objArray);
				}
				// ParseTableAlias always returns true, so a table name alone is enough to succeed.
				if ( this.ParseTableAlias() )
				{
					node.AppendChild(this.nodeSubParse);
					success = true;
					// This second lookahead comes after the alias was read, so the alias is stored
					// only when no join keyword follows it; otherwise the entry keeps a null
					// alias.
					if (this.tableInfo != null && objArray != null && !IsJoinKeywordAhead())
					{
						objArray[1] = this.nodeSubParse;
					}
				}
				// With PROCESS_TABLES, a comma continues the list recursively, so "a x, b y" nests
				// the reference to b inside the reference to a.
				if ((this.processLevel & SqlStatement.PROCESS_TABLES) != 0 && MatchComma())
				{
					node.AppendChild(this.nodeSubParse);
					if ( this.ParseTableReference() )
					{
						node.AppendChild(this.nodeSubParse);
					}
				}
				if (success)
				{
					this.nodeSubParse = node;
					success = true;
				}
			}

			if (!success)
			{
				this.scanner.scanPosition = startPosition;
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method performs a lookahead check to detect join situations.
		 */
		private bool IsJoinKeywordAhead()
		{
            if (this.parsingOJEscape)
            {
                return false;
            }

            bool success = false;
			
			// Both the slot and the scan position are saved and restored, so this lookahead leaves
			// the caller's state exactly as it found it.
			SqlNode nodeTemp = this.nodeSubParse;

			int startPosition = this.scanner.scanPosition;

			// The next token is read with MatchToken so its node can be compared by MatchesValue;
			// only a type-9 token among CROSS, LEFT, RIGHT, FULL, INNER and ON counts as a join
			// keyword.
			if ( MatchToken(9, SqlNode.NODE_UNKNOWN, false) )
			{
				if ( nodeSubParse.MatchesValue("CROSS") || nodeSubParse.MatchesValue("LEFT") || nodeSubParse.MatchesValue("RIGHT") || nodeSubParse.MatchesValue("FULL") || nodeSubParse.MatchesValue("INNER") || nodeSubParse.MatchesValue("ON") )
				{
					success = true;
				}
			}

			this.nodeSubParse = nodeTemp;
			this.scanner.scanPosition = startPosition;
			return success;
		}

		/**
		 * This method parses an optional table alias.
		 */
		private bool ParseTableAlias()
		{
			bool success = false;

			this.nodeSubParse = null;

			// Any identifier that MatchIdentifier(false) accepts becomes the alias, so reserved
			// words such as WHERE, LEFT or ON are never taken as aliases. The slot is null when
			// there is none.
			if ( this.MatchIdentifier(false) )
			{
				success = true;
			}
			else
			{
				success = true;
			}

			if (!success)
			{
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method parses the JOIN ON condition.
		 */
		private bool ParseJoinCondition()
		{
			bool success = false;

			this.nodeSubParse = null;

			SqlNode node = new SqlNode(SqlNode.NODE_SEARCH_CONDITION);

			int startPosition = this.scanner.scanPosition;

			// The join condition is a plain token run. No token alternative reads type 12, so the
			// run ends at the escape's closing brace.
			if ( this.ParseTokens(true, false, null))
			{
				node.AppendChild(this.nodeSubParse);
				this.nodeSubParse = node;
				success = true;
			}

			if (!success)
			{
				this.scanner.scanPosition = startPosition;
				// On failure the slot holds the empty search condition node rather than null,
				// although false is returned.
				this.nodeSubParse = node;
			}
			return success;
		}

		/**
		 * This method parses an optional parenthesized argument list.
		 */
		private bool ParseArgumentList()
		{
			bool success = false;

			this.nodeSubParse = null;

			SqlNode node = new SqlNode(SqlNode.NODE_PAREN_ROOT);

			int startPosition = this.scanner.scanPosition;

			// No opening token: success with an empty NODE_PAREN_ROOT. An empty pair of
			// parentheses is also accepted.
			if ( MatchOpenParen() )
			{
				node.AppendChild(this.nodeSubParse);
				if ( MatchCloseParen() )
				{
					node.AppendChild(this.nodeSubParse);
					this.nodeSubParse = node;
					success = true;
				}
				else
				{
					// The arguments are chained to the "(" node with AppendSibling calls and then attached
					// as one child.
					ParseArgumentItems();
					node.AppendChild(this.nodeSubParse);
					if ( MatchCloseParen() )
					{
						node.AppendChild(this.nodeSubParse);
						this.nodeSubParse = node;
						success = true;
					}
				}
			}
			else
			{
				this.nodeSubParse = node;
				success = true;
			}

			if (!success)
			{
				this.scanner.scanPosition = startPosition;
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method parses a comma separated list of arguments.
		 */
		private void ParseArgumentItems()
		{
			this.nodeSubParse = null;

			ParseArgument();

			SqlNode node = this.nodeSubParse;
			// Recursion builds the chain for a list of three arguments as: argument, comma,
			// argument, comma, argument. The comma's node and the rest of the list are appended
			// after the first argument.
			if ( MatchComma() )
			{
				node.AppendSibling(this.nodeSubParse);
				ParseArgumentItems();
				node.AppendSibling(this.nodeSubParse);
				this.nodeSubParse = node;
			}
			else
			{
				this.nodeSubParse = node;
			}
		}

		/**
		 * This method parses a single argument.
		 */
		private void ParseArgument()
		{
			this.nodeSubParse = null;

			SqlNode node = new SqlNode(SqlNode.NODE_ESCAPE_PARAMETER);
			// An empty argument still produces a NODE_ESCAPE_PARAMETER node, whose appended slot
			// is null.
			ParseArgumentTokens();
			node.AppendChild(this.nodeSubParse);
			this.nodeSubParse = node;
		}

		/**
		 * This method parses the tokens of an argument.
		 */
		private void ParseArgumentTokens()
		{
			this.nodeSubParse = null;

			// Each token alternative that matches is followed by a recursive call for the rest, so
			// an argument is a sibling chain as long as its tokens. MatchComma and MatchCloseParen
			// are not among the alternatives, so those tokens end an argument.
			if (this.MatchIdentifier(true) || this.MatchNumber() || this.MatchStringLiteral() || this.MatchPeriod() || this.MatchParameterMarker() || this.MatchSeparator() || this.MatchEquals() || this.ParseSubquery() || this.ParseEscape() || ParseParenthesizedTokens() )
			{
				SqlNode node = this.nodeSubParse;
				ParseArgumentTokens();
				node.AppendSibling(this.nodeSubParse);
				this.nodeSubParse = node;
			}
		}

		/**
		 * This method collects the body of an escape up to its closing brace.
		 */
		private void ParseEscapeBody(int escapeFormat)
		{
			this.nodeSubParse = null;

			SqlNode node = null;
			// Stop types are those read by MatchParameterMarker (8, 18, 19), MatchOpenBrace (10)
			// and MatchCloseBrace (12); text between them becomes a single node.
			int[] what = { 8, 18, 19, 10, 12 };
			if ( CollectTextUntil (what) )
			{
				if (node == null)
				{
					node = this.nodeSubParse;
				}
				else
				{
					node.AppendSibling(this.nodeSubParse);
				}
				this.nodeSubParse = null;
			}
			// The body ends at the end of input or at the closing brace; the closing brace's node
			// carries MatchCloseBrace's format rewrite.
			if ( MatchEndOfInput() || this.MatchCloseBrace(escapeFormat) )
			{
				if (node == null)
				{
					node = this.nodeSubParse;
				}
				else
				{
					node.AppendSibling(this.nodeSubParse);
				}
				this.nodeSubParse = node;
			}
			else
			{
				// A nested escape or a marker gets its own node, and any other stop token is taken
				// alone by ConsumeToken. Then the method recurses for the rest, adding one call
				// level per stop token.
				if ( !this.ParseEscape() && !MatchParameterMarker() )
				{
					ConsumeToken();
				}
				if (node == null)
				{
					node = this.nodeSubParse;
				}
				else
				{
					node.AppendSibling(this.nodeSubParse);
				}
				this.ParseEscapeBody(escapeFormat);
				node.AppendSibling(this.nodeSubParse);
				this.nodeSubParse = node;
			}
		}

		/**
		 * This method checks for parameter markers.
		 */
		private bool MatchParameterMarker()
		{
			bool success = false;
			this.nodeSubParse = null;

			int startPosition = this.scanner.scanPosition;

			// Markers are recognized only with PROCESS_PARAMS. Token types 8, 18 and 19 give
			// NODE_ANSI_PARAM, NODE_AT_PARAM and NODE_COLON_PARAM nodes.
			if ((this.processLevel & SqlStatement.PROCESS_PARAMS) != 0 && (MatchToken(8, SqlNode.NODE_ANSI_PARAM, false) || MatchToken(18, SqlNode.NODE_AT_PARAM, false) || MatchToken(19, SqlNode.NODE_COLON_PARAM, false) ) )
			{
				success = true;
			}

			if (!success)
			{
				this.nodeSubParse = null;
				this.scanner.scanPosition = startPosition;
			}
			return success;
		}

		/**
		 * This method checks for GROUP BY.
		 */
		private bool MatchGroupBy()
		{
			bool success = false;

			this.nodeSubParse = null;

			int startPosition = this.scanner.scanPosition;

			if ( this.MatchKeyword ("group", false))
			{
				SqlNode node = this.nodeSubParse;
				// BY becomes a child of the GROUP node. If BY is missing the scanner rewinds, so
				// GROUP alone is not consumed.
				if ( this.MatchKeyword ("by", false))
				{
					node.AppendChild(this.nodeSubParse);
					this.nodeSubParse = node;
					success = true;
				}
			}

			if (!success)
			{
				this.scanner.scanPosition = startPosition;
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method checks for HAVING.
		 */
		private bool MatchHaving()
		{
			return this.MatchKeyword ("having", false);
		}

		/**
		 * This method checks for FOR.
		 */
		private bool MatchFor()
		{
			return this.MatchKeyword ("for", false);
		}

		/**
		 * This method checks for OF.
		 */
		private bool MatchOf()
		{
			return this.MatchKeyword ("of", false);
		}

		/**
		 * This method checks for READ.
		 */
		private bool MatchRead()
		{
			return this.MatchKeyword ("read", false);
		}

		/**
		 * This method checks for ONLY.
		 */
		private bool MatchOnly()
		{
			return this.MatchKeyword ("only", false);
		}

		/**
		 * This method checks for ORDER BY.
		 */
		private bool MatchOrderBy()
		{
			bool success = false;

			this.nodeSubParse = null;

			int startPosition = this.scanner.scanPosition;

			if ( this.MatchKeyword ("order", false))
			{
				SqlNode node = this.nodeSubParse;
				// BY becomes a child of the ORDER node. If BY is missing the scanner rewinds, so
				// ORDER alone is not consumed.
				if ( this.MatchKeyword ("by", false))
				{
					node.AppendChild(this.nodeSubParse);
					this.nodeSubParse = node;
					success = true;
				}
			}

			if (!success)
			{
				this.scanner.scanPosition = startPosition;
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method checks for UNION.
		 */
		private bool MatchUnion()
		{
			return this.MatchKeyword ("union", false);
		}

		/**
		 * This method checks for INTERSECT.
		 */
		private bool MatchIntersect()
		{
			return this.MatchKeyword ("intersect", false);
		}

		/**
		 * This method checks for EXCEPT.
		 */
		private bool MatchExcept()
		{
			return this.MatchKeyword ("except", false);
		}

		/**
		 * This method checks for BY.
		 */
		private bool MatchBy()
		{
			return this.MatchKeyword ("by", false);
		}

		/**
		 * This method checks for CREATE TABLE.
		 */
		private bool MatchCreateTable()
		{
			bool success = false;
			this.nodeSubParse = null;

			int n = this.scanner.scanPosition;

			if ( this.MatchKeyword ("create", false))
			{
				SqlNode node = this.nodeSubParse;
				// TABLE becomes a child of the CREATE node. CREATE followed by anything else
				// rewinds and lets later alternatives see the CREATE token.
				if ( this.MatchKeyword("table", false) )
				{
					node.AppendChild(this.nodeSubParse);
					this.nodeSubParse = node;
					success = true;
				}
			}

			if (!success)
			{
				this.scanner.scanPosition = n;
				this.nodeSubParse = null;
			}
			return success;
		}

		/**
		 * This method checks for select.
		 */
		private bool MatchSelect()
		{
			return this.MatchKeyword ("select", false);
		}

		/**
		 * This method checks for FROM.
		 */
		private bool MatchFrom()
		{
			return this.MatchKeyword ("from", false);
		}

		/**
		 * This method checks for WHERE.
		 */
		private bool MatchWhere()
		{
			return this.MatchKeyword ("where", false);
		}

		/**
		 * This method checks for NOT.
		 */
		private bool MatchNot()
		{
			return this.MatchKeyword ("not", false);
		}

		/**
		 * This method checks for NULL.
		 */
		private bool MatchNull()
		{
			return this.MatchKeyword ("null", false);
		}

		/**
		 * This method checks for BETWEEN.
		 */
		private bool MatchBetween()
		{
			return this.MatchKeyword ("between", false);
		}

		/**
		 * This method checks for LIKE.
		 */
		private bool MatchLike()
		{
			return this.MatchKeyword ("like", false);
		}

		/**
		 * This method checks for IN.
		 */
		private bool MatchIn()
		{
			return this.MatchKeyword ("in", false);
		}

		/**
		 * This method checks for ALL.
		 */
		private bool MatchAll()
		{
			return this.MatchKeyword ("all", false);
		}

		/**
		 * This method checks for CORRESPONDING.
		 */
		private bool MatchCorresponding()
		{
			return this.MatchKeyword ("corresponding", false);
		}

		/**
		 * This method checks for AND.
		 */
		private bool MatchAnd()
		{
			return this.MatchKeyword ("and", false);
		}

		/**
		 * This method checks for OR.
		 */
		private bool MatchOr()
		{
			return this.MatchKeyword ("or", false);
		}

		/**
		 * This method checks for IS.
		 */
		private bool MatchIs()
		{
			return this.MatchKeyword ("is", false);
		}

		/**
		 * This method checks for TRUE.
		 */
		private bool MatchTrue()
		{
			return this.MatchKeyword ("true", false);
		}

		/**
		 * This method checks for FALSE.
		 */
		private bool MatchFalse()
		{
			return this.MatchKeyword ("false", false);
		}

		/**
		 * This method checks for UNKNOWN.
		 */
		private bool MatchUnknown()
		{
			return this.MatchKeyword ("unknown", false);
		}

		/**
		 * This method checks for 'INSERT'.
		 */
		private bool MatchInsert()
		{
			return this.MatchKeyword ("insert", false);
		}

		/**
		 * This method checks for 'DELETE'.
		 */
		private bool MatchDelete()
		{
			return this.MatchKeyword ("delete", false);
		}

		/**
		 * This method checks for 'SET'.
		 */
		private bool MatchSet()
		{
			return this.MatchKeyword ("set", false);
		}

		/**
		 * This method checks for 'INTO'.
		 */
		private bool MatchInto()
		{
			return this.MatchKeyword ("into", false);
		}

		/**
		 * This method checks for 'UPDATE'.
		 */
		private bool MatchUpdate()
		{
			return this.MatchKeyword ("update", false);
		}

		/**
		 * This method checks for 'VALUES'.
		 */
		private bool MatchValues()
		{
			return this.MatchKeyword ("values", false);
		}

		/**
		 * This method checks for 'default'.
		 */
		private bool MatchDefault()
		{
			return this.MatchKeyword ("default", false);
		}

		/**
		 * This method checks for ON.
		 */
		private bool MatchOn()
		{
			return this.MatchKeyword ("ON", false);
		}

		/**
		 * This method checks for Left.
		 */
		private bool MatchLeft()
		{
			return this.MatchKeyword ("left", false);
		}

		/**
		 * This method checks for Right.
		 */
		private bool MatchRight()
		{
			return this.MatchKeyword ("right", false);
		}

		/**
		 * This method checks for Full.
		 */
		private bool MatchFull()
		{
			return this.MatchKeyword ("full", false);
		}

		/**
		 * This method checks for 'OJ'.
		 */
		private bool MatchOj(int escapeFormat)
		{
			bool success = MatchKeyword("OJ", false);
			// With UNADORN_TRANSLATION_NEEDED the keyword node is turned into a whitespace node
			// holding one space. The same rewrite is done for FN, D, T, TS and the braces.
			if (success && escapeFormat == SqlTranslator.UNADORN_TRANSLATION_NEEDED)
			{
				this.nodeSubParse.NodeValue = " ";
				this.nodeSubParse.NodeType = SqlNode.NODE_WHITESPACE;
			}
			return success;
		}

		/**
		 * This method checks for 'CALL'.
		 */
		private bool MatchCall()
		{
			return this.MatchKeyword ("CALL", false);
		}

		/**
		 * This method checks for 'ext'.
		 */
		private bool MatchExt()
		{
			return this.MatchKeyword ("EXT", false);
		}

		/**
		 * This method checks for 'FN'.
		 */
		private bool MatchFn(int escapeFormat)
		{
			bool success = MatchKeyword ("FN", false);
			if (success && escapeFormat == SqlTranslator.UNADORN_TRANSLATION_NEEDED)
			{
				this.nodeSubParse.NodeValue = " ";
				this.nodeSubParse.NodeType = SqlNode.NODE_WHITESPACE;
			}
			return success;
		}

		/**
		 * This method checks for 'D'.
		 */
		private bool MatchD(int escapeFormat)
		{
			bool success = this.MatchKeyword ("D", false);
			if (success && escapeFormat == SqlTranslator.UNADORN_TRANSLATION_NEEDED)
			{
				this.nodeSubParse.NodeValue = " ";
				this.nodeSubParse.NodeType = SqlNode.NODE_WHITESPACE;
			}
			return success;
		}

		/**
		 * This method checks for 'T'.
		 */
		private bool MatchT(int escapeFormat)
		{
			bool success = this.MatchKeyword ("T", false);
			if (success && escapeFormat == SqlTranslator.UNADORN_TRANSLATION_NEEDED)
			{
				this.nodeSubParse.NodeValue = " ";
				this.nodeSubParse.NodeType = SqlNode.NODE_WHITESPACE;
			}
			return success;
		}

		/**
		 * This method checks for 'TS'.
		 */
		private bool MatchTs(int escapeFormat)
		{
			bool success = this.MatchKeyword ("TS", false);
			if (success && escapeFormat == SqlTranslator.UNADORN_TRANSLATION_NEEDED)
			{
				this.nodeSubParse.NodeValue = " ";
				this.nodeSubParse.NodeType = SqlNode.NODE_WHITESPACE;
			}
			return success;
		}

		/**
		 * This method checks for ESCAPE.
		 */
		private bool MatchEscape()
		{
			return this.MatchKeyword ("ESCAPE", false);
		}

		/**
		 * This method checks for a function name.
		 */
		private bool MatchFunctionName()
		{
			bool success = false;
			this.nodeSubParse = null;

			int position = this.scanner.scanPosition;

			TypedValue token = this.scanner.NextToken();

			// Only type-9 tokens are taken here, while MatchIdentifier also accepts type 4;
			// trailing whitespace becomes children of the name node.
			if (token.Type() == 9)
			{
				// The node type comes from ListCounting.FunctionCall.LookupFunctionId applied to the function
				// name.
				SqlNode node = new SqlNode(global::ListCounting.FunctionCall.LookupFunctionId(token.Value()), token.Value());
				ParseWhitespace();
				
				if (nodeSubParse == null)
				{
					nodeSubParse = node;
				}
				else
				{
					node.AppendChild(nodeSubParse);
					nodeSubParse = node;
				}
				success = true;
			}

			if (!success)
			{
				nodeSubParse = null;
				scanner.scanPosition = position;
			}
			return success;
		}

		/**
		 * This method checks for a string literal.
		 */
		private bool MatchStringLiteral()
		{
			bool success = false;
			this.nodeSubParse = null;

			int position = this.scanner.scanPosition;

			TypedValue token = this.scanner.NextToken();

			// A type-14 token becomes a NODE_UNKNOWN node with its trailing whitespace as
			// children; any other token rewinds and leaves the slot null.
			if (token.Type() == 14)
			{
				SqlNode node = new SqlNode(SqlNode.NODE_UNKNOWN, token.Value());
				ParseWhitespace();
				
				if (nodeSubParse == null)
				{
					nodeSubParse = node;
				}
				else
				{
					node.AppendChild(nodeSubParse);
					nodeSubParse = node;
				}
				success = true;
			}

			if (!success)
			{
				nodeSubParse = null;
				scanner.scanPosition = position;
			}
			return success;
		}

		/**
		 * This method checks for an identifier, optionally accepting reserved keywords.
		 */
		private bool MatchIdentifier (bool allowKeywords)
		{

			bool success = false;
			this.nodeSubParse = null;
			
			int position = scanner.scanPosition;

			TypedValue token = scanner.NextToken();

			// Token types 9 and 4 are both accepted as identifiers.
			if (token.Type() == 9 || token.Type() == 4 )
			{
				// AND, OR and IS are reserved only with PROCESS_PREDICATES, and CROSS, NATURAL,
				// INNER and USING only with PROCESS_TABLES. That is why condition token runs stop
				// before AND only when predicates are parsed.
				bool conditionKeywords = ((this.processLevel & SqlStatement.PROCESS_PREDICATES) != 0);
				bool joinKeywords = ((this.processLevel & SqlStatement.PROCESS_TABLES) != 0);

				// With allowKeywords true every type-9 or type-4 token is accepted. Otherwise the
				// listed words are refused, which is what ends select lists, SET lists and clause
				// token runs at the next clause keyword.
				if (( allowKeywords || !token.EqualsValue( "SELECT") && !token.EqualsValue( "FROM") && !token.EqualsValue( "WHERE") && !token.EqualsValue( "GROUP") && !token.EqualsValue( "ORDER") && !token.EqualsValue( "UNION") && !token.EqualsValue( "EXCEPT") && !token.EqualsValue( "HAVING") && !token.EqualsValue( "INTERSECT") && !token.EqualsValue( "VALUES") && !token.EqualsValue( "LEFT") && !token.EqualsValue( "RIGHT") && !token.EqualsValue( "FULL") && !token.EqualsValue( "FOR") && !token.EqualsValue( "ON") && !token.EqualsValue( "UPDATE") && !token.EqualsValue( "INSERT") && !token.EqualsValue( "DELETE") && !token.EqualsValue( "CREATE") && !token.EqualsValue( "ALTER") && !token.EqualsValue( "DROP") && ( !conditionKeywords || !token.EqualsValue( "AND")) && ( !conditionKeywords || !token.EqualsValue( "OR")) && ( !conditionKeywords || !token.EqualsValue( "IS")) && ( !joinKeywords || !token.EqualsValue( "CROSS")) && ( !joinKeywords || !token.EqualsValue( "NATURAL")) && ( !joinKeywords || !token.EqualsValue( "INNER")) && ( !joinKeywords || !token.EqualsValue( "USING"))))
				{
					SqlNode node = new SqlNode(SqlNode.NODE_UNKNOWN, token.Value() );
					ParseWhitespace();
					
					if (nodeSubParse == null)
					{
						nodeSubParse = node;
					}
					else
					{
						node.AppendChild(nodeSubParse);
						nodeSubParse = node;
					}
					success = true;
				}
			}
			if (!success)
			{
				nodeSubParse = null;
				scanner.scanPosition = position;
			}
			return success;
		}

		/**
		 * This method checks for numbers.
		 */
		private bool MatchNumber()
		{
			bool success = false;
			this.nodeSubParse = null;

			int position = this.scanner.scanPosition;

			TypedValue token = this.scanner.NextToken();

			// A type-16 token becomes a NODE_UNKNOWN node with its trailing whitespace as
			// children.
			if (token.Type() == 16)
			{
				SqlNode node = new SqlNode(SqlNode.NODE_UNKNOWN, token.Value());
				ParseWhitespace();
				
				if (nodeSubParse == null)
				{
					nodeSubParse = node;
				}
				else
				{
					node.AppendChild(nodeSubParse);
					nodeSubParse = node;
				}
				success = true;
			}

			if (!success)
			{
				nodeSubParse = null;
				scanner.scanPosition = position;
			}
			return success;
		}

		/**
		 * This method checks for a token of the given type, optionally only looking ahead.
		 */
		private bool MatchToken (int tokenType, int nodeType, bool peekOnly)
		{
			bool success = false;
			nodeSubParse = null;
			
			int position = scanner.scanPosition;

			TypedValue token = scanner.NextToken();

			// Pattern shared by the matchers: on a match, a node of nodeType holding the token
			// value is built and the whitespace chain that follows becomes its child; on a
			// mismatch the scanner rewinds and the slot is null.
			if (token.Type() == tokenType)
			{
				// A peek rewinds right after the match and leaves the slot null, so ParseTokens
				// can test stop tokens without consuming them.
				if (peekOnly)
				{
					scanner.scanPosition = position;
				}
				else
				{
					SqlNode node = new SqlNode(nodeType, token.Value() );
					ParseWhitespace();
					
					if (nodeSubParse == null)
					{
						nodeSubParse = node;
					}
					else
					{
						node.AppendChild(nodeSubParse);
						nodeSubParse = node;
					}
				}
				success = true;
			}

			if (!success)
			{
				nodeSubParse = null;
				scanner.scanPosition = position;
			}
			return success;
		}

		/**
		 * This method checks for a separator token.
		 */
		private bool MatchSeparator()
		{
			return this.MatchToken(15, SqlNode.NODE_UNKNOWN, false);
		}

		/**
		 * This method checks for an equals sign.
		 */
		private bool MatchEquals()
		{
			return MatchToken(7, SqlNode.NODE_UNKNOWN, false);
		}

		/**
		 * This method checks for a comma.
		 */
		private bool MatchComma()
		{
			return MatchToken(1, SqlNode.NODE_COMMA, false);
		}

		/**
		 * This method checks for a comparison operator.
		 */
		private bool MatchComparisonOperator()
		{
			// A type-3 token gives a node of type 1019; otherwise the method falls back to
			// MatchEquals, which reads type 7 and builds a NODE_UNKNOWN node.
			if (MatchToken(3, 1019, false))
			{
				return true;
			}
			return this.MatchEquals();
		}

		/**
		 * This method checks for a Period.
		 */
		private bool MatchPeriod()
		{
			return MatchToken (5, SqlNode.NODE_UNKNOWN, false);
		}

		/**
		 * This method checks for a Left Parenthesis.
		 */
		private bool MatchOpenParen()
		{
			return this.MatchToken(11, SqlNode.NODE_UNKNOWN, false);
		}

		/**
		 * This method checks for a Right Parenthesis.
		 */
		private bool MatchCloseParen()
		{
			return this.MatchToken(13, SqlNode.NODE_UNKNOWN, false);
		}

		/**
		 * This method checks for Left curly bracket.
		 */
		private bool MatchOpenBrace(int escapeFormat)
		{
			bool result = this.MatchToken(10, SqlNode.NODE_UNKNOWN, false);
			// With UNADORN_TRANSLATION_NEEDED the brace node becomes a whitespace node holding one
			// space, and MatchCloseBrace does the same for the closing brace.
			if (result && escapeFormat == SqlTranslator.UNADORN_TRANSLATION_NEEDED)
			{
				this.nodeSubParse.NodeValue = " ";
				this.nodeSubParse.NodeType = SqlNode.NODE_WHITESPACE;
			}
			return result;
		}

		/**
		 * This method checks for Right curly bracket.
		 */
		private bool MatchCloseBrace(int escapeFormat)
		{
			bool result = this.MatchToken(12, SqlNode.NODE_UNKNOWN, false);
			if (result && escapeFormat == SqlTranslator.UNADORN_TRANSLATION_NEEDED)
			{
				this.nodeSubParse.NodeValue = " ";
				this.nodeSubParse.NodeType = SqlNode.NODE_WHITESPACE;
			}
			return result;
		}

		/**
		 * This method skips white space and checks for the end of the input.
		 */
		private bool MatchEndOfInput()
		{
			bool success = false;
			this.nodeSubParse = null;


			int startPosition = this.scanner.scanPosition;

			// Whitespace is skipped before the type-6 check. On success the slot is replaced by an
			// empty node, so the skipped whitespace nodes are dropped; on failure the scanner
			// rewinds to before the whitespace.
			ParseWhitespace();

			if (this.scanner.NextToken().Type() == 6)
			{
				this.nodeSubParse = new SqlNode(SqlNode.NODE_UNKNOWN, null);
				success = true;
			}

			if (!success)
			{
				this.nodeSubParse = null;
				this.scanner.scanPosition = startPosition;
			}
			return success;
		}

		/**
		 * This method consumes the next token.
		 */
		private void ConsumeToken()
		{
			// Takes the next token whatever its type, so callers use it to move past any token no
			// other method accepts; the whitespace after it becomes its children.
			TypedValue token = this.scanner.NextToken();

			SqlNode nodeTemp = new SqlNode(SqlNode.NODE_UNKNOWN, token.Value());

			ParseWhitespace();
			if (this.nodeSubParse == null)
			{
				this.nodeSubParse = nodeTemp;
				return;
			}
			nodeTemp.AppendChild(this.nodeSubParse);
			this.nodeSubParse = nodeTemp;
		}

		/**
		 * This method checks for a known string token.
		 */
		private bool MatchKeyword(string keyword, bool peekOnly)
		{

			bool success = false;
			nodeSubParse = null;
			
			int position = scanner.scanPosition;

			TypedValue token = scanner.NextToken();

			// Only a type-9 token whose value EqualsValue the keyword matches; peekOnly rewinds
			// and leaves the slot null, as in MatchToken.
			if (token.Type() == 9 && token.EqualsValue( keyword))
			{
				if (peekOnly)
				{
					scanner.scanPosition = position;
				}
				else
				{
					SqlNode node = new SqlNode(SqlNode.NODE_UNKNOWN, token.Value() );
					ParseWhitespace();
					
					if (nodeSubParse == null)
					{
						nodeSubParse = node;
					}
					else
					{
						node.AppendChild(nodeSubParse);
						nodeSubParse = node;
					}
				}
				success = true;
			}
			if (!success)
			{
				nodeSubParse = null;
				scanner.scanPosition = position;
			}
			return success;
		}

		/**
		 * This method builds the nodes for white spaces.
		 */
		private void ParseWhitespace()
		{
			bool success = false;

			this.nodeSubParse = null;

			int position = scanner.scanPosition;

			TypedValue token = scanner.NextToken();

			// Type 17 gives a 1020 node and type 2 gives a 1021 node. A run of whitespace becomes
			// a chain through SetNextSibling, built by recursion. The slot is null when there is none.
			if (token.Type() == 17)
			{
				SqlNode node = new SqlNode(SqlNode.NODE_WHITESPACE, token.Value() );
				ParseWhitespace();
				if (this.nodeSubParse != null)
				{
					node.SetNextSibling(this.nodeSubParse);
				}
				this.nodeSubParse = node;
				success = true;
			}
			else if (token.Type() == 2)
			{
				SqlNode node2 = new SqlNode(SqlNode.NODE_COMMENT, token.Value() );
				ParseWhitespace();
				if (this.nodeSubParse != null)
				{
					node2.SetNextSibling(this.nodeSubParse);
				}
				this.nodeSubParse = node2;
				success = true;
			}

			// Any other token is put back, so calling this method is harmless when no whitespace
			// follows.
			if (!success)
			{
				this.nodeSubParse = null;
				scanner.scanPosition = position;
			}
		}

		/**
		 * This method collects text up to the end of the input or one of the given token types.
		 */
		private bool CollectTextUntil(int[] stopTypes)
		{
			bool flag = false;
			this.nodeSubParse = null;
			StringBuilder stringBuilder = new StringBuilder(128);

			bool flag2 = false;
			while (!flag2)
			{
				int n = this.scanner.scanPosition;
				TypedValue token = this.scanner.NextToken();
				// The end token (type 6) and any stop token are put back unread, so the caller
				// sees them next.
				if (token.Type() == 6)
				{
					this.scanner.scanPosition = n;
					flag2 = true;
				}
				else
				{
					int[] array = stopTypes;
					for (int i = 0; i < array.Length; i++)
					{
						if ( array[i] == token.Type())
						{
							this.scanner.scanPosition = n;
							flag2 = true;
							break;
						}
					}
				}
				if (!flag2)
				{
					// Tokens of all other types, including whitespace, are appended as raw text.
					stringBuilder.Append( token.Value() );
				}
			}

			// Returns true only when some text was collected; if the first token is a stop or the
			// end, the slot stays null. Example: two plain tokens then a type-8 token give one
			// node with both values joined, and the scanner is left at the type-8 token.
			if (stringBuilder.Length > 0)
			{
				this.nodeSubParse = new SqlNode(SqlNode.NODE_UNKNOWN, stringBuilder.ToString() );
				flag = true;
			}

			return flag;
		}

		/**
		 * This method returns the format in which an escape of the given type is handled.
		 */
		private int GetEscapeFormat(int escapeType)
		{
			// An outer join escape under PROCESS_TABLES always gets FULL_TRANSLATION_NEEDED,
			// whatever the translator says, so its tables can be parsed and recorded.
			if (escapeType == SqlNode.NODE_OUTER_JOIN_ESCAPE && (processLevel & SqlStatement.PROCESS_TABLES) != 0)
			{
				return SqlTranslator.FULL_TRANSLATION_NEEDED;
			}
			if (escapeTranslator == null)
			{
				// With no translator, every other escape gets NO_TRANSLATION_NEEDED, and its body
				// is collected raw by ParseEscapeBody.
				return SqlTranslator.NO_TRANSLATION_NEEDED;
			}
			return this.escapeTranslator.GetTranslationLevel(escapeType);
		}
	}
}
