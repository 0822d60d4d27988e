/*
 * Parses one SQL text, or a queue of batch texts, into a node tree and answers questions about
 * that tree. Each parsing constructor and MoveNextBatch call ProcessSql. ProcessSql scans the raw
 * text for parameter markers and '{', has JdbcSqlParser build treeRoot with flags derived from
 * processLevel, and rewrites escapes when a translator is present. It then sets type from the
 * generated leading verb and gathers the parameter nodes. The later accessors (select columns,
 * update and insert values, table names, clause checks) read or regenerate text from treeRoot, so
 * they see edits made through SetParameterValue, SetSelectColumn or SetCreateTableColumnText. The
 * batch constructor parses nothing, so tree queries must wait until MoveNextBatch has loaded an
 * entry.
 */
namespace Connections
{
    using System;
    using System.Collections;
    using System.Text;
    using ConnectionPooling;
    using ListCounting;
    using NodeSearch;

    /// <summary>
    /// Holds one parsed statement together with the settings needed to reparse it. Several caches
    /// (select manipulator, update lists, parameter nodes) are filled lazily and replaced when
    /// their builders run again.
    /// </summary>
    internal sealed class SqlStatement
    {
        internal const string footprint = "$Revision$";
        /// <summary>
        /// The PROCESS_* values are bits OR-ed into processLevel. BuildTree passes FULL, PREDICATES
        /// and TABLES to the parser unchanged, adds PARAMS whenever a marker character was found,
        /// and adds ESCAPES only when '{' occurs and either FULL or ESCAPES was requested.
        /// </summary>
        internal const int PROCESS_NONE = 0;
        internal const int PROCESS_PARAMS = 1;
        internal const int PROCESS_ESCAPES = 2;
        internal const int PROCESS_FULL = 4;
        internal const int PROCESS_PREDICATES = 8;
        internal const int PROCESS_TABLES = 16;
        /// <summary>
        /// The SQL_* codes are the values ClassifyStatement stores in type; most accessors return
        /// -1, null or false unless type matches the kind they handle.
        /// </summary>
        internal const int SQL_UNKNOWN = 0;
        internal const int SQL_DML_SELECT = 1;
        internal const int SQL_DDL_CREATE_TABLE = 2;
        internal const int SQL_DML_CALL = 3;
        internal const int SQL_DML_INSERT_TABLE = 4;
        internal const int SQL_DML_UPDATE_TABLE = 5;
        internal const int SQL_DML_DELETE_TABLE = 6;
        internal const int SQL_DDL_UNKNOWN_CREATE_STMT = 7;

        /// <summary>
        /// Replaced by MoveNextBatch with each queued text, so it always matches the tree currently
        /// held.
        /// </summary>
        private string originalSQL;
        private bool m_hasForUpdate;
        private bool hasReadOnly;
        /// <summary>
        /// When null, ProcessSql skips the escape rewrite and GetRowSetSize reports -1.
        /// </summary>
        internal SqlTranslator escapeTranslator;
        private int processLevel;
        private bool intoIsOptional;
        private char quote;
        private int type;
        private SqlNode treeRoot;
        /// <summary>
        /// Null until CollectCreateTableColumns runs, so GetCreateTableColumns returns null and
        /// SetCreateTableColumnText does nothing before that.
        /// </summary>
        private ArrayList createTableColumnSpecificationNodes;
        /// <summary>
        /// Rebuilt by every CountSelectColumns call and reused by GetSelectColumn and
        /// SetSelectColumn; SetSelectList resets it to null so the next count reads the edited
        /// tree.
        /// </summary>
        private SelectListManipulator selectListManipulator;
        private bool hasEscape;
        /// <summary>
        /// True when the raw text contains any marker character for the dialect, anywhere in the
        /// text; CollectParameters returns 0 without walking the tree when it is false.
        /// </summary>
        private bool mayHaveParameters;
        private bool m_isBatch;
        /// <summary>
        /// Queue of BatchEntry items; currentBatch is the index of the next entry MoveNextBatch
        /// will parse.
        /// </summary>
        private ArrayList originalSQLs;
        private int currentBatch;
        /// <summary>
        /// These four roots are assigned only through the Set...Node methods below;
        /// GetUpdateTableSql and GetUpdateValueAt read them and treat null as absent.
        /// </summary>
        private SqlNode updateTableRootNode;
        private SqlNode updateNamesRootNode;
        private SqlNode updateValuesRootNode;
        private SqlNode updateNameValuesRootNode;
        /// <summary>
        /// Lazy caches for GetUpdateValueAt, built on first use from the roots above and then kept
        /// for later calls.
        /// </summary>
        private ArrayList updateNames;
        private int updateNamesCount;
        private ArrayList updateValues;
        private int updateValuesCount;
        private SelectListManipulator updateNameValues;
        private int updateNamesValuesCount;
        /// <summary>
        /// Rebuilt on each CollectParameters call that walks the tree, so the indexes used by the
        /// parameter accessors refer to the latest collection.
        /// </summary>
        private ArrayList parameterNodes;
        private string m_verb;
        /// <summary>
        /// Filled by the parser; each entry is an object array whose slot 0 is the name node and
        /// slot 1 the correlation node or null, as GetTableInfo reads it.
        /// </summary>
        private ArrayList tableInfo;
        private DatabaseVendor m_dialect;
        /// <summary>
        /// Snapshot of marker names taken by CacheParameterNames, kept so names stay available
        /// after SetParameterValue overwrites the node values.
        /// </summary>
        private string[] m_cachedParameterMarkerNames;

        /// <summary>
        /// Stores all settings before ProcessSql runs, because BuildTree and the escape rewrite
        /// read them.
        /// </summary>
        internal SqlStatement(string sql, int level, char quoteChar, bool isIntoOptional, SqlTranslator translator, DatabaseVendor dialect)
        {
            originalSQL = sql;
            processLevel = level;
            quote = quoteChar;
            intoIsOptional = isIntoOptional;
            escapeTranslator = translator;
            m_dialect = dialect;
            this.ProcessSql();
        }

        /// <summary>
        /// Parses a new text with every setting copied from template.
        /// </summary>
        internal SqlStatement(string sql, SqlStatement template)
        {
            originalSQL = sql;
            processLevel = template.processLevel;
            quote = template.quote;
            intoIsOptional = template.intoIsOptional;
            escapeTranslator = template.escapeTranslator;
            m_dialect = template.m_dialect;
            this.ProcessSql();
        }

        /// <summary>
        /// Reparses the same text at a different process level; GetTableInfo uses this to obtain
        /// table information the first parse did not collect.
        /// </summary>
        internal SqlStatement(SqlStatement source, int level)
        {
            originalSQL = source.originalSQL;
            processLevel = level;
            quote = source.quote;
            intoIsOptional = source.intoIsOptional;
            escapeTranslator = source.escapeTranslator;
            m_dialect = source.m_dialect;
            this.ProcessSql();
        }

        /// <summary>
        /// Batch mode: no text is parsed here, so treeRoot stays null until MoveNextBatch loads the
        /// first queued entry.
        /// </summary>
        internal SqlStatement(char quoteChar, bool isIntoOptional, SqlTranslator translator, DatabaseVendor dialect)
        {
            quote = quoteChar;
            intoIsOptional = isIntoOptional;
            escapeTranslator = translator;
            m_dialect = dialect;
            m_isBatch = true;
        }

        internal SqlTranslator GetEscapeTranslator()
        {
            return escapeTranslator;
        }

        internal void SetEscapeTranslator(SqlTranslator translator)
        {
            escapeTranslator = translator;
        }

        /// <summary>
        /// Walks the whole tree depth first; the walker is discarded afterwards, so any effect
        /// comes from the traversal itself.
        /// </summary>
        internal void TraceTree()
        {
            DepthFirstWalker rewriter = new DepthFirstWalker();
            rewriter.Traverse(treeRoot);
        }

        /// <summary>
        /// The order matters: BuildTree sets hasEscape and mayHaveParameters, the escape rewrite
        /// changes the tree before the verb is read, and parameters are collected last because
        /// CollectParameters checks type to skip create statements.
        /// </summary>
        private void ProcessSql()
        {
            this.BuildTree();
            if (escapeTranslator != null && hasEscape)
            {
                EscapeRewriter rewriter = new EscapeRewriter(m_dialect);
                rewriter.RewriteEscapes(treeRoot, escapeTranslator);
            }
            this.ClassifyStatement();
            if (mayHaveParameters)
            {
                this.GetParameterCount();
            }
        }

        /// <summary>
        /// Loads and parses the next queued text together with its own level. With two entries
        /// queued, three calls return true, true, false.
        /// </summary>
        internal bool MoveNextBatch()
        {
            bool moved = false;
            if (originalSQLs != null && currentBatch < originalSQLs.Count)
            {
                BatchEntry entry = (BatchEntry)originalSQLs[currentBatch];
                originalSQL = entry.originalSQL;
                processLevel = entry.processLevel;
                this.ProcessSql();
                currentBatch++;
                moved = true;
            }
            return moved;
        }

        internal bool IsBatch()
        {
            return m_isBatch;
        }

        /// <summary>
        /// Needs at least one AddBatchStatement call first, since the queue is created lazily
        /// there.
        /// </summary>
        internal int GetBatchCount()
        {
            return originalSQLs.Count;
        }

        /// <summary>
        /// Only queues the text; nothing is parsed until MoveNextBatch reaches it.
        /// </summary>
        internal void AddBatchStatement(string sql, int level)
        {
            if (originalSQLs == null)
            {
                originalSQLs = new ArrayList();
            }
            BatchEntry entry = new BatchEntry();
            entry.originalSQL = sql;
            entry.processLevel = level;
            originalSQLs.Add(entry);
        }

        /// <summary>
        /// Empties the queue and rewinds the cursor; like GetBatchCount it expects the queue to
        /// exist.
        /// </summary>
        internal void ClearBatch()
        {
            originalSQLs.Clear();
            currentBatch = 0;
        }

        internal string GetOriginalSql()
        {
            return originalSQL;
        }

        /// <summary>
        /// Generates text from the tree with the generator's flag set to true; ClassifyStatement
        /// compares this text with keywords. Any exception gives an empty string, which classifies
        /// as SQL_UNKNOWN.
        /// </summary>
        internal string GenerateVerb()
        {
            try
            {
                SqlGenerator generator = new SqlGenerator();
                return generator.GenerateSql(treeRoot, true);
            }
            catch (Exception)
            {
            }
            return "";
        }

        internal int GetStatementType()
        {
            return type;
        }

        /// <summary>
        /// Answers false unless the tree was parsed with PROCESS_FULL and its root is NODE_ROOT. It
        /// scans the root's children and returns false on the second NODE_STATEMENT_ROOT, so a root
        /// with no statement roots yields true.
        /// </summary>
        internal bool HasSingleSelectStatement()
        {
            if ((processLevel & PROCESS_FULL) != 0)
            {
                SqlNode node = treeRoot;
                if (node.NodeType == SqlNode.NODE_ROOT)
                {
                    node = node.FirstChild();
                    int statementCount = 0;
                    while (node != null)
                    {
                        if (node.NodeType == SqlNode.NODE_STATEMENT_ROOT)
                        {
                            if (++statementCount > 1)
                            {
                                return false;
                            }
                            if (node.FirstChild() != null && node.FirstChild().NodeType != SqlNode.NODE_INSERT_STATEMENT)
                            {
                                return false;
                            }
                        }
                        node = node.NextSibling();
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Follows only the first child at each level: root, then statement root, then unknown
        /// statement, then a call function or call procedure escape node.
        /// </summary>
        private bool IsCallStatement()
        {
            SqlNode node = treeRoot;
            if (node.NodeType == SqlNode.NODE_ROOT)
            {
                node = node.FirstChild();
                if (node.NodeType == SqlNode.NODE_STATEMENT_ROOT)
                {
                    node = node.FirstChild();
                    if (node.NodeType == SqlNode.NODE_UNKNOWN_STATEMENT)
                    {
                        node = node.FirstChild();
                        if (node.NodeType == SqlNode.NODE_CALL_FUNCTION_ESCAPE || node.NodeType == SqlNode.NODE_CALL_PROCEDURE_ESCAPE)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same generator as GenerateVerb but with the flag false; exceptions are swallowed and
        /// give an empty string.
        /// </summary>
        internal string GetRawSqlText()
        {
            try
            {
                SqlGenerator generator = new SqlGenerator();
                return generator.GenerateSql(treeRoot, false);
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// Streams the tree through the writer in the given encoding; unlike the string generators,
        /// exceptions here reach the caller.
        /// </summary>
        internal void WriteSql(IOutputWriter writer, Encoding encoding)
        {
            SqlGenerator generator = new SqlGenerator();
            generator.generateSQL(treeRoot, writer, encoding);
        }

        /// <summary>
        /// Returns null for anything that ClassifyStatement did not mark as SQL_DML_SELECT.
        /// </summary>
        internal string GetSelectSql()
        {
            if (this.GetStatementType() == SQL_DML_SELECT)
            {
                SqlGenerator generator = new SqlGenerator();
                return generator.GenerateSql(treeRoot);
            }
            return null;
        }

        /// <summary>
        /// Edits treeRoot in place with a fresh manipulator, then drops it so no stale column cache
        /// survives the change.
        /// </summary>
        internal void SetSelectList(string selectList)
        {
            selectListManipulator = new SelectListManipulator(m_dialect);
            selectListManipulator.ReplaceList(treeRoot, selectList);
            selectListManipulator = null;
        }

        internal void SetUpdateTableNode(SqlNode node)
        {
            updateTableRootNode = node;
        }

        internal void SetUpdateValuesNode(SqlNode node)
        {
            updateValuesRootNode = node;
        }

        internal void SetUpdateNamesNode(SqlNode node)
        {
            updateNamesRootNode = node;
        }

        internal void SetUpdateNameValuesNode(SqlNode node)
        {
            updateNameValuesRootNode = node;
        }

        /// <summary>
        /// Returns null when no table root was set or generation throws.
        /// </summary>
        internal string GetUpdateTableSql()
        {
            string tableSql = null;
            try
            {
                if (updateTableRootNode != null)
                {
                    SqlGenerator generator = new SqlGenerator();
                    tableSql = generator.GenerateSql(updateTableRootNode, false);
                }
            }
            catch (Exception)
            {
            }
            return tableSql;
        }

        /// <summary>
        /// Index is 1-based and counts only elements that contain a node of type 1018. In an
        /// UPDATE, name=value elements are scanned from position 0 until the index-th match, and
        /// its text before the "=" token is returned. In an INSERT, the value list is scanned the
        /// same way and the column name at the matched position is returned. Index 0 and every
        /// failure give null.
        /// </summary>
        internal string GetUpdateValueAt(int index)
        {
            try
            {
                if (type == SQL_DML_UPDATE_TABLE)
                {
                    // The UPDATE element count is computed once, and the manipulator is kept for
                    // later calls.
                    if (updateNameValuesRootNode != null && updateNameValues == null)
                    {
                        updateNameValues = new SelectListManipulator(m_dialect);
                        updateNamesValuesCount = updateNameValues.CountColumns(updateNameValuesRootNode);
                    }
                    if (index <= updateNamesValuesCount)
                    {
                        int found = 0;
                        ArrayList nameValue = null;
                        int position = 0;
                        // If elements 0 and 2 contain type 1018 and index is 2, position stops at
                        // 3 with nameValue holding element 2; an unmatched element is discarded so
                        // that a scan ending short leaves null.
                        while (found < index && position < updateNamesValuesCount)
                        {
                            nameValue = updateNameValues.GetElementNodes(position);
                            if (this.ContainsNodeType(nameValue, 1018))
                            {
                                found++;
                            }
                            position++;
                            if (found < index)
                            {
                                nameValue = null;
                            }
                        }
                        if (nameValue != null)
                        {
                            return this.JoinNodeTextUntil(nameValue, "=");
                        }
                    }
                }
                else if (type == SQL_DML_INSERT_TABLE && updateValuesRootNode != null)
                {
                    if (updateNames == null)
                    {
                        updateNames = new ArrayList();
                        updateNamesCount = this.CollectColumnSpecifications(updateNamesRootNode, updateNames);
                    }
                    if (updateValues == null)
                    {
                        updateValues = new ArrayList();
                        updateValuesCount = this.CollectColumnSpecifications(updateValuesRootNode, updateValues);
                    }
                    ArrayList nodes = null;
                    int valueIndex = 0;
                    int matched = 0;
                    if (index <= updateValuesCount)
                    {
                        // GetResultColumnNames yields null past the last value, which ends the
                        // search with null instead of looping.
                        while (matched < index)
                        {
                            nodes = this.GetResultColumnNames(updateValues, valueIndex++);
                            if (nodes == null)
                            {
                                return null;
                            }
                            if (this.ContainsNodeType(nodes, 1018))
                            {
                                matched++;
                            }
                        }
                    }
                    // valueIndex is one past the matched value. Values (1, ?, ?) where elements 1
                    // and 2 match and index 2 give valueIndex 3, so name position 2 is used; with
                    // only two names the text "3" is returned instead.
                    if (valueIndex != 0)
                    {
                        if (valueIndex > updateNamesCount)
                        {
                            return valueIndex + "";
                        }
                        nodes = this.GetResultColumnNames(updateNames, valueIndex - 1);
                        return this.JoinNodeTextUntil(nodes, null);
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Both scans use the raw text before parsing, so they also see characters inside literals
        /// and comments.
        /// </summary>
        private void BuildTree()
        {
            JdbcSqlParser parser = null;
            int flags = 0;
            mayHaveParameters = NeedsParameterMarkers(originalSQL, m_dialect);
            hasEscape = this.HasEscapeSyntax();
            if ((processLevel & PROCESS_FULL) != 0)
            {
                flags |= PROCESS_FULL;
            }
            if ((processLevel & PROCESS_PREDICATES) != 0)
            {
                flags |= PROCESS_PREDICATES;
            }
            if ((processLevel & PROCESS_TABLES) != 0)
            {
                flags |= PROCESS_TABLES;
            }
            if (mayHaveParameters)
            {
                flags |= PROCESS_PARAMS;
            }
            if (hasEscape)
            {
                if ((processLevel & PROCESS_FULL) != 0 || (processLevel & PROCESS_ESCAPES) != 0)
                {
                    flags |= PROCESS_ESCAPES;
                }
            }
            parser = new JdbcSqlParser(escapeTranslator, flags, intoIsOptional, m_dialect);
            // The parser receives this instance, and tableInfo is read back from it once parsing
            // ends.
            parser.SetSqlProcessor(this);
            treeRoot = parser.ParseSql(originalSQL, quote);
            tableInfo = parser.tableInfo;
        }

        internal int GetParameterCount()
        {
            return this.CollectParameters(m_dialect);
        }

        /// <summary>
        /// Returns 0 without touching parameterNodes when no marker was seen or the statement is a
        /// create statement. Otherwise it replaces the list with a fresh walk of the tree.
        /// </summary>
        internal int CollectParameters(DatabaseVendor dialect)
        {
            if (!mayHaveParameters || type == SQL_DDL_CREATE_TABLE || type == SQL_DDL_UNKNOWN_CREATE_STMT)
            {
                return 0;
            }
            ParameterNodeCollector collector = new ParameterNodeCollector(dialect);
            parameterNodes = collector.CollectParameterNodes(treeRoot);
            return parameterNodes.Count;
        }

        /// <summary>
        /// Counts only the root's direct children that are statement roots.
        /// </summary>
        public int getStatementCount()
        {
            int count = 0;
            for (SqlNode node = treeRoot.FirstChild(); node != null; node = node.NextSibling())
            {
                if (node.NodeType == SqlNode.NODE_STATEMENT_ROOT)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Overwrites the marker node's value, so text generated afterwards contains the supplied
        /// value in place of the marker. Negative indexes and an uncollected list are ignored.
        /// </summary>
        internal void SetParameterValue(int index, string value)
        {
            if (parameterNodes != null && index >= 0)
            {
                ((SqlNode)parameterNodes[index]).NodeValue = value;
            }
        }

        /// <summary>
        /// Prefers the snapshot from CacheParameterNames; without it the node's current value is
        /// returned, which SetParameterValue may already have replaced.
        /// </summary>
        internal string GetParameterName(int index)
        {
            if (m_cachedParameterMarkerNames == null)
            {
                return ((SqlNode)parameterNodes[index]).NodeValue;
            }
            return m_cachedParameterMarkerNames[index];
        }

        /// <summary>
        /// Recollects the parameters first, so the names are copied from the current tree in marker
        /// order.
        /// </summary>
        internal void CacheParameterNames()
        {
            int count = this.GetParameterCount();
            if (count > 0)
            {
                m_cachedParameterMarkerNames = new string[count];
                for (int i = 0; i < count; i++)
                {
                    m_cachedParameterMarkerNames[i] = ((SqlNode)parameterNodes[i]).NodeValue;
                }
            }
        }

        /// <summary>
        /// Returns the value of the nearest preceding sibling that is not whitespace, not the
        /// marker itself; null when the marker is the first non-whitespace node or none were
        /// collected.
        /// </summary>
        internal string GetParameterValue(int index)
        {
            string value = null;
            if (this.GetParameterCount() > 0)
            {
                SqlNode node = (SqlNode)parameterNodes[index];
                node = node.PreviousSibling();
                while (node != null && node.NodeType == SqlNode.NODE_WHITESPACE)
                {
                    node = node.PreviousSibling();
                }
                if (node != null)
                {
                    value = node.NodeValue;
                }
            }
            return value;
        }

        /// <summary>
        /// Checks call escapes before comparing the verb, and the exact "create table" before the
        /// generic "create" prefix, so the more specific kind wins. Returns true only for calls and
        /// selects.
        /// </summary>
        internal bool ClassifyStatement()
        {
            bool isQuery;
            string verb = this.GenerateVerb();
            m_verb = verb.ToLowerInvariant();
            if (this.IsCallStatement())
            {
                isQuery = true;
                type = SQL_DML_CALL;
            }
            else if (m_verb.Equals("select") || m_verb.Equals("with") || m_verb.Equals("xquery"))
            {
                isQuery = true;
                type = SQL_DML_SELECT;
            }
            else if (m_verb.Equals("insert"))
            {
                isQuery = false;
                type = SQL_DML_INSERT_TABLE;
            }
            else if (m_verb.Equals("update"))
            {
                isQuery = false;
                type = SQL_DML_UPDATE_TABLE;
            }
            else if (m_verb.Equals("delete"))
            {
                isQuery = false;
                type = SQL_DML_DELETE_TABLE;
            }
            else if (m_verb.Equals("create table"))
            {
                isQuery = false;
                type = SQL_DDL_CREATE_TABLE;
            }
            else if (m_verb.StartsWith("create"))
            {
                isQuery = false;
                type = SQL_DDL_UNKNOWN_CREATE_STMT;
            }
            else
            {
                isQuery = false;
                type = SQL_UNKNOWN;
            }
            return isQuery;
        }

        /// <summary>
        /// Returns -1 for anything other than CREATE TABLE, 0 on an exception, otherwise the column
        /// count; each call replaces the stored list.
        /// </summary>
        internal int CollectCreateTableColumns()
        {
            if (this.GetStatementType() != SQL_DDL_CREATE_TABLE)
            {
                return -1;
            }
            try
            {
                createTableColumnSpecificationNodes = new ArrayList();
                return this.CollectColumnSpecifications(treeRoot, createTableColumnSpecificationNodes);
            }
            catch (Exception)
            {
            }
            return 0;
        }

        internal ArrayList GetCreateTableColumns(int index)
        {
            try
            {
                if (createTableColumnSpecificationNodes == null)
                {
                    return null;
                }
                return this.GetResultColumns(createTableColumnSpecificationNodes, index);
            }
            catch (Exception)
            {
            }
            return null;
        }

        internal void SetCreateTableColumnText(int index, string text)
        {
            try
            {
                if (createTableColumnSpecificationNodes != null)
                {
                    this.SetResultColumn(createTableColumnSpecificationNodes, index, text);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Puts the counter into the list as element 0; GetResultColumns, GetResultColumnNames and
        /// SetResultColumn read that element back.
        /// </summary>
        internal int CollectColumnSpecifications(SqlNode root, ArrayList specifications)
        {
            ListElementCounter counter = new ListElementCounter(m_dialect);
            specifications.Add(counter);
            return counter.CountListElements(root);
        }

        internal int CollectAllColumnSpecifications(ArrayList specifications)
        {
            return this.CollectColumnSpecifications(treeRoot, specifications);
        }

        internal ArrayList GetResultColumns(ArrayList specifications, int index)
        {
            return ((SelectListManipulator)specifications[0]).GetElementText(index);
        }

        internal ArrayList GetResultColumnNames(ArrayList specifications, int index)
        {
            return ((SelectListManipulator)specifications[0]).GetElementNodes(index);
        }

        /// <summary>
        /// A space is appended to the text before it is stored.
        /// </summary>
        internal void SetResultColumn(ArrayList specifications, int index, string text)
        {
            ((SelectListManipulator)specifications[0]).SetElementText(index, text + " ");
        }

        /// <summary>
        /// Joins each column's text parts and separates the columns with ", "; two columns with the
        /// parts "a" and "b" give "a, b". A non-select counts -1, so the loop is skipped and the
        /// result is an empty string; an exception gives null.
        /// </summary>
        internal string BuildSelectListText()
        {
            StringBuilder builder = new StringBuilder();
            try
            {
                {
                    int columnCount = this.CountSelectColumns();
                    ArrayList column;
                    int partCount;
                    for (int i = 0; i < columnCount; i++)
                    {
                        column = this.GetSelectColumn(i);
                        {
                            partCount = column.Count;
                            for (int j = 0; j < partCount; j++)
                            {
                                builder.Append((string)column[j]);
                            }
                        }
                        if (i < columnCount - 1)
                        {
                            builder.Append(", ");
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            return builder.ToString();
        }

        /// <summary>
        /// Every call builds a new manipulator from treeRoot and replaces the cached one.
        /// </summary>
        internal int CountSelectColumns()
        {
            if (this.GetStatementType() != SQL_DML_SELECT)
            {
                return -1;
            }
            selectListManipulator = new SelectListManipulator(m_dialect);
            return selectListManipulator.CountColumns(treeRoot);
        }

        /// <summary>
        /// Reuses the cached manipulator when present; otherwise it counts first, and a non-select
        /// yields null.
        /// </summary>
        internal ArrayList GetSelectColumn(int index)
        {
            if (selectListManipulator == null && this.CountSelectColumns() == -1)
            {
                return null;
            }
            return selectListManipulator.GetElementText(index);
        }

        internal void SetSelectColumn(int index, string text)
        {
            if (selectListManipulator == null && this.CountSelectColumns() == -1)
            {
                return;
            }
            selectListManipulator.SetElementText(index, text + " ");
        }

        /// <summary>
        /// Matches whole parts only, ignoring case; a part that merely contains the text does not
        /// count.
        /// </summary>
        internal bool ContainsText(ArrayList items, string text)
        {
            for (int count = items.Count, i = 0; i < count; i++)
            {
                if (string.Compare(text, (string)items[i], true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        internal bool ContainsNodeType(ArrayList nodes, int nodeType)
        {
            for (int count = nodes.Count, i = 0; i < count; i++)
            {
                if (nodeType == ((SqlNode)nodes[i]).NodeType)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Skips nodes with null values and stops before the first value exactly equal to stopText;
        /// a null stopText joins every node.
        /// </summary>
        internal string JoinNodeTextUntil(ArrayList nodes, string stopText)
        {
            StringBuilder builder = new StringBuilder();
            int count = nodes.Count;
            SqlNode node = null;
            for (int i = 0; i < count; i++)
            {
                node = (SqlNode)nodes[i];
                if (node.NodeValue != null)
                {
                    if (stopText != null && stopText.Equals(node.NodeValue))
                    {
                        break;
                    }
                    builder.Append(node.NodeValue);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Rebuilds a dotted name from the FROM objects, which alternate name and separator.
        /// Separators are expected at odd positions, or at even ones if an even part starts with
        /// '.' or ':'. Once a part at a separator position is not a separator, appending stops. Any
        /// part starting with ',' means several sources and yields null. Parts "s", ".", "t", "x"
        /// give "s.t".
        /// </summary>
        internal string GetTableName()
        {
            string tableName = null;
            if (this.GetStatementType() == SQL_DML_SELECT)
            {
                FromClauseCollector collector = new FromClauseCollector();
                collector.CollectSpecificationObjects(treeRoot);
                int count = collector.ObjectCount();
                if (count > 0)
                {
                    tableName = "";
                    bool appending = true;
                    int separatorParity = 1;
                    for (int i = 0; i < count; i++)
                    {
                        string part = collector.GetObjectAt(i);
                        char first = part[0];
                        if (i % 2 == 0)
                        {
                            if (first == '.' || first == ':')
                            {
                                separatorParity = 0;
                            }
                        }
                        if (i % 2 == separatorParity && first != '.' && first != ':')
                        {
                            appending = false;
                        }
                        if (first == ',')
                        {
                            tableName = null;
                            break;
                        }
                        if (appending)
                        {
                            tableName += part;
                        }
                    }
                }
            }
            return tableName;
        }

        /// <summary>
        /// Only searched in select statements; exceptions are treated as not found.
        /// </summary>
        internal bool HasNodeType(int nodeType)
        {
            bool found = false;
            if (this.GetStatementType() == SQL_DML_SELECT)
            {
                NodeTypeFinder finder = new NodeTypeFinder();
                try
                {
                    if (finder.FindNodeOfType(treeRoot, nodeType) != null)
                    {
                        found = true;
                    }
                }
                catch (Exception)
                {
                }
            }
            return found;
        }

        internal bool IsReadOnly()
        {
            return hasReadOnly;
        }

        internal void SetReadOnly(bool readOnly)
        {
            hasReadOnly = readOnly;
        }

        internal bool HasForUpdate()
        {
            return m_hasForUpdate;
        }

        internal void SetHasForUpdate(bool forUpdate)
        {
            m_hasForUpdate = forUpdate;
        }

        internal bool HasOrderByClause()
        {
            return this.HasNodeType(SqlNode.NODE_ORDERBY_CLAUSE);
        }

        /// <summary>
        /// For SELECT, UPDATE and DELETE a where node counts only if it has a child. For INSERT and
        /// unknown statements the lower-cased raw text is searched for "where", so a name or
        /// literal containing it also counts. Types not listed give false.
        /// </summary>
        internal bool HasWhereClause()
        {
            bool hasWhere = false;
            switch (this.GetStatementType())
            {
                case SQL_DML_SELECT:
                case SQL_DML_UPDATE_TABLE:
                case SQL_DML_DELETE_TABLE:
                    NodeTypeFinder finder = new NodeTypeFinder();
                    try
                    {
                        SqlNode whereNode = finder.FindNodeOfType(treeRoot, SqlNode.NODE_WHERE_CLAUSE);
                        if (whereNode != null && whereNode.LeftMostChild != null)
                        {
                            hasWhere = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case SQL_DDL_CREATE_TABLE:
                case SQL_DML_CALL:
                    hasWhere = false;
                    break;
                case SQL_UNKNOWN:
                case SQL_DML_INSERT_TABLE:
                    hasWhere = !(originalSQL.ToLower().IndexOf("where") == -1);
                    break;
            }
            return hasWhere;
        }

        internal bool HasGroupByClause()
        {
            return this.HasNodeType(SqlNode.NODE_GROUPBY_CLAUSE);
        }

        internal bool HasHavingClause()
        {
            return this.HasNodeType(SqlNode.NODE_HAVING_CLAUSE);
        }

        internal bool HasIntoClause()
        {
            return this.HasNodeType(SqlNode.NODE_ORDERBY_CLAUSE);
        }

        /// <summary>
        /// A column matches when one of its parts equals a given name ignoring case, or is "?".
        /// Because the "?" test sits inside the name loop, an empty names array never matches; a
        /// non-select counts -1 and gives false.
        /// </summary>
        internal bool ContainsAnyColumn(string[] columnNames)
        {
            if (columnNames == null)
            {
                return false;
            }
            {
                int columnCount = this.CountSelectColumns();
                ArrayList column;
                int i = 0;
                for (; i < columnCount; i++)
                {
                    column = this.GetSelectColumn(i);
                    for (int j = 0; j < columnNames.Length; j++)
                    {
                        if (this.ContainsText(column, columnNames[j]) || this.ContainsText(column, "?"))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Looks for a whole "DISTINCT" part, ignoring case, only in the first select column.
        /// </summary>
        internal bool HasDistinct()
        {
            if (this.CountSelectColumns() > 0)
            {
                ArrayList firstColumn = this.GetSelectColumn(0);
                if (this.ContainsText(firstColumn, "DISTINCT"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A dialect that uses only colon markers is checked for ':' and one that uses only at
        /// markers for '@'. Any other dialect, including one that uses both, is checked for all
        /// three characters, so for a colon-only dialect the text "a = ?" gives false.
        /// </summary>
        internal static bool NeedsParameterMarkers(string sql, DatabaseVendor dialect)
        {
            char[] markers;
            if (UsesColonMarkers(dialect) && !UsesAtMarkers(dialect))
            {
                markers = new char[] { ':' };
            }
            else if (UsesAtMarkers(dialect) && !UsesColonMarkers(dialect))
            {
                markers = new char[] { '@' };
            }
            else
            {
                markers = new char[] { '?', '@', ':' };
            }
            if (sql.IndexOfAny(markers) == -1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Any '{' counts, even one inside a literal; BuildTree still requests escape processing
        /// only when the level allows it.
        /// </summary>
        private bool HasEscapeSyntax()
        {
            if (originalSQL.IndexOf('{') == -1)
            {
                return false;
            }
            return true;
        }

        internal ArrayList GetParameterTypeQueries()
        {
            return new ParameterFinder(m_dialect).CollectParameterSets(treeRoot);
        }

        /// <summary>
        /// When the parser collected no table information, the same text is reparsed with FULL and
        /// TABLES and the result is cached. Each entry becomes a NameParts built from the name
        /// node's children, plus the correlation value when present. Empty lists, non-selects and
        /// exceptions give null.
        /// </summary>
        internal ArrayList GetTableInfo()
        {
            try
            {
                if (this.GetStatementType() == SQL_DML_SELECT)
                {
                    if (tableInfo == null)
                    {
                        SqlStatement tableStatement = new SqlStatement(this, PROCESS_FULL | PROCESS_TABLES);
                        tableInfo = tableStatement.tableInfo;
                    }
                    if (tableInfo != null && tableInfo.Count > 0)
                    {
                        ArrayList tables = new ArrayList();
                        for (int count = tableInfo.Count, i = 0; i < count; i++)
                        {
                            NameParts nameParts = new NameParts();
                            SqlNode node = (SqlNode)((object[])tableInfo[i])[0];
                            node = node.LeftMostChild;
                            while (node != null)
                            {
                                nameParts.AddPart(node.NodeValue);
                                node = node.RightSibling;
                            }
                            node = (SqlNode)((object[])tableInfo[i])[1];
                            if (node != null)
                            {
                                nameParts.SetCorrelation(node.NodeValue);
                            }
                            tables.Add(nameParts);
                        }
                        return tables;
                    }
                    return null;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Wraps each select column in a ColumnSpec; returns null for non-selects, for zero columns
        /// and on exceptions.
        /// </summary>
        internal ColumnSpec[] GetSelectItems()
        {
            try
            {
                if (this.GetStatementType() == SQL_DML_SELECT)
                {
                    int count = this.CountSelectColumns();
                    if (count > 0)
                    {
                        ColumnSpec[] items = new ColumnSpec[count];
                        for (int i = 0; i < count; i++)
                        {
                            items[i] = new ColumnSpec(this.GetSelectColumn(i), m_dialect);
                        }
                        return items;
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// -1 means no translator is set; otherwise the translator's value is passed through
        /// unchanged.
        /// </summary>
        internal int GetRowSetSize()
        {
            int flags = -1;
            if (escapeTranslator != null)
            {
                flags = escapeTranslator.GetRowSetSize();
            }
            return flags;
        }

        internal string GetVerb()
        {
            return m_verb;
        }

        /// <summary>
        /// A dialect may appear both here and in UsesColonMarkers; NeedsParameterMarkers then falls
        /// back to all three marker characters.
        /// </summary>
        internal static bool UsesAtMarkers(DatabaseVendor dialect)
        {
            if (dialect == DatabaseVendor.SQLServer || dialect == DatabaseVendor.Sybase || dialect == DatabaseVendor.DB2 || dialect == DatabaseVendor.SuiteAnalyticsConnect)
            {
                return true;
            }
            return false;
        }

        internal static bool UsesColonMarkers(DatabaseVendor dialect)
        {
            if (dialect == DatabaseVendor.Oracle || dialect == DatabaseVendor.DB2)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pairs a queued text with the level it must be parsed at, because MoveNextBatch restores
        /// both before reparsing.
        /// </summary>
        private class BatchEntry
        {
            internal string originalSQL;
            internal int processLevel;

            public BatchEntry()
            {
            }
        }
    }
}
