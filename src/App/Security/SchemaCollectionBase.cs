/*
 * Builds schema-collection tables for a connection. A derived class's CommandText writes SQL
 * through the shared builders here (restriction clause, select wrapper, order by), and
 * PrepareQueries then puts that text on a single command and binds restriction values as
 * positional parameters. ExecuteQueries runs each query through ExecuteSchemaReader and copies the
 * accepted, mapped reader rows into the schema table. BuildSchema returns that table, or an empty
 * copy of it, and disposes the command afterwards. The builders share the table alias, the maximum
 * identifier length and a running count of WHERE clauses, so the order of calls inside CommandText
 * decides the final SQL and the parameter list.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Common;
using BriveNia.SuiteAnalyticsConnect;
using ConnectionPooling;

namespace App.Security
{
    using App.Resources;
    internal abstract class SchemaCollectionBase : global::ConnectionPooling.SchemaCollectionBase
    {
        internal const String footprint = "$Revision$";

        /// <summary>
        /// Called once by PrepareQueries after the command is created; its ? markers must line up
        /// with the parameters AddRestrictionParameters adds afterwards.
        /// </summary>
        protected abstract String CommandText();

        /// <summary>
        /// Handed to the query by PrepareQueries through GetColumnMapping; stays null unless a
        /// derived class assigns it or overrides GetColumnMapping.
        /// </summary>
        protected int[] columnMapping = null;

        /// <summary>
        /// When true, BuildSchema still runs the queries but returns a Clone of the table, which
        /// keeps the columns and drops every row.
        /// </summary>
        protected bool shouldReturnEmptySchema = false;

        //Indicating whether the provider needs to use schema restriction parameter when getting data reader
        protected bool useCSPs = true;

        /// <summary>
        /// Cache of the "Restrictions" metadata table; may be given by Initialize, otherwise loaded
        /// on first use by GetRestrictionTable.
        /// </summary>
        private DataTable m_restrictionTable = null;
        /// <summary>
        /// Empty means restriction columns are written unqualified; BuildSelectStatement sets it to
        /// "ZZ" when still empty.
        /// </summary>
        private String tableAlias = "";
        /// <summary>
        /// Number of BuildRestrictionClause calls that counted a clause; AddRestrictionParameters
        /// binds one full parameter set per count. Only BuildRestrictionClause and
        /// SetWhereClauseCount change it.
        /// </summary>
        private int whereClauseCount = 0;
        /// <summary>
        /// Longest identifier written into generated SQL; TruncateIdentifier cuts longer names to
        /// this many characters.
        /// </summary>
        private int maxColumnLength = 128;

        internal SchemaCollectionBase()
        {
            m_supportsCatalog = false;
        }


        //Initialize the collection by providing all information to understand the way to retrieve the data.
        internal void Initialize(String collectionName, String[] restrictions, DbConnection connection, SessionBase session, System.Data.DataTable restrictionTable)
        {
            base.Initialize(collectionName, restrictions, connection, session);
            // A null table here is allowed, because GetRestrictionTable fetches it from the
            // connection when needed.
            m_restrictionTable = restrictionTable;
        }

        protected String GetCollectionName()
        {
            return m_collectionName;
        }

        protected String[] GetRestrictions()
        {
            // A null restriction array is replaced by an empty one and stored, so every loop over
            // GetRestrictions().Length runs zero times instead of throwing.
            if (m_restrictions == null)
            {
                m_restrictions = new String[0];
            }

            return m_restrictions;
        }

        protected OpenAccessSession GetSession()
        {
            // Direct cast: throws InvalidCastException if the session is of another type.
            return (OpenAccessSession)m_session;
        }

        protected OpenAccessConnection GetConnection()
        {
            return (OpenAccessConnection)m_connection;
        }

        protected QueryCommand GetQuery()
        {
            // Only the first query is used; PrepareQueries creates exactly one through
            // CreateSingleQuery and configures it.
            if ((m_queries != null) && (m_queries.Length != 0))
            {
                return m_queries[0];
            }

            return null;
        }

        protected override void CreateSchemaTable()
        {
            // Keeps a table that already exists, for example one created early by
            // GetOrCreateSchemaTable while CommandText built a select list, instead of letting the
            // base create another.
            if (m_schemaTable == null)
            {
                base.CreateSchemaTable();
            }
        }

        protected DataTable GetOrCreateSchemaTable()
        {
            if (m_schemaTable == null)
            {
                CreateSchemaTable();
            }

            return m_schemaTable;
        }

        protected virtual int[] GetColumnMapping()
        {
            return columnMapping;
        }

        internal override DataTable BuildSchema()
        {
            try
            {
                base.BuildSchema();
                if (shouldReturnEmptySchema)
                {
                    // Clone copies the column structure only, so the caller gets the right shape
                    // with no rows.
                    return m_schemaTable.Clone();
                }
                else
                {
                    return m_schemaTable;
                }

            }
            finally
            {
                // Runs even when the base pipeline throws; the null checks cover the case where no
                // query or command was ever created.
                if (GetQuery() != null && GetQuery().GetCommand() != null)
                {
                    GetQuery().GetCommand().Dispose();
                }
            }
        }


        protected override void ExecuteQueries()
        {
            if (m_queries != null)
            {
                foreach (QueryCommand query in m_queries)
                {
                    try
                    {
                        OpenAccessCommand command = query.GetCommand() as OpenAccessCommand;
                        // The timeout comes from the session options rather than the command
                        // default, and is set before each execution.
                        command.CommandTimeout = m_session.GetOptions().GetSchemaCollectionTimeout();
                        m_dataReader = command.ExecuteSchemaReader(GetCollectionName(), GetRestrictions());

                        // Columns are created from the reader's own schema only when the table has
                        // none yet, taking each row's ColumnName and DataType; a table prepared
                        // earlier keeps its columns.
                        if (m_schemaTable.Columns.Count == 0)
                        {
                            DataTable tbl = m_dataReader.GetSchemaTable();
                            foreach (DataRow row in tbl.Rows)
                            {
                                m_schemaTable.Columns.Add(row["ColumnName"] as String,(Type)row["DataType"]);
                            }
                        }

                        // columnValues follows the reader's field count, while consolidatedColumns
                        // follows the table's column count; both arrays are reused for every row,
                        // and Rows.Add copies the values into a new row.
                        object[] columnValues = new object[m_dataReader.FieldCount];

                        object[] consolidatedColumns = new object[m_schemaTable.Columns.Count];

                        while (m_dataReader.Read())
                        {
                            m_dataReader.GetValues(columnValues);
                            if (IncludeRow(columnValues, query))
                            {
                                try
                                {
                                    MapValues(columnValues, consolidatedColumns, query);
                                }
                                catch
                                {
                                    // When mapping fails, the trace dumps whatever
                                    // consolidatedColumns holds at that moment, which may be
                                    // partly this row and partly the previous one, and then
                                    // rethrows with the original stack.
                                    if (TraceLog.EnableTrace > 0)
                                    {
                                        TraceLog.WriteLine("ERROR : Exception while mapping column values. Row Details");
                                        for (int i = 0; i < consolidatedColumns.Length; i++)
                                        {
                                            TraceLog.WriteLine(string.Format("\"{0}\" = \"{1}\"", m_schemaTable.Columns[i].ColumnName,
                                                (consolidatedColumns[i] == null || consolidatedColumns[i] == System.DBNull.Value) ? "<null>" : consolidatedColumns[i].ToString()));
                                        }
                                    }
                                    throw;
                                }
                                m_schemaTable.Rows.Add(consolidatedColumns);
                            }
                        }
                    }
                    finally
                    {
                        // Each query's reader is closed and cleared even on failure, so the next
                        // query starts with no open reader.
                        if (m_dataReader != null)
                        {
                            m_dataReader.Close();
                            m_dataReader = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The order matters. CommandText() is expected to build its WHERE clauses through
        /// BuildRestrictionClause, which updates whereClauseCount. Parameters are therefore added
        /// last, once that count is final.
        /// </summary>
        internal override void PrepareQueries()
        {
            // Creates the query that GetQuery returns; every later step in this method depends on
            // it.
            CreateSingleQuery();

            GetQuery().SetColumnMapping(GetColumnMapping());

            GetQuery().GetCommand().CommandText = CommandText();

            GetQuery().GetCommand().CommandType = GetCommandType();

            // Binds the command to the connection's current transaction so the schema read runs
            // inside it.
            GetQuery().GetCommand().Transaction = GetConnection().GetCurrentTransaction();

            AddRestrictionParameters();
        }

        protected System.Data.DataTable GetRestrictionTable()
        {
            if (m_restrictionTable == null)
            {
                // Loaded once and cached; later lookups reuse the same table.
                m_restrictionTable = GetConnection().GetSchema("Restrictions");
            }
            return m_restrictionTable;
        }


        /// <summary>
        /// RestrictionNumber is 1-based, so index 0 matches number 1. The match uses object Equals
        /// with a boxed Int32, so it succeeds only when the column holds Int32 values. Returns null
        /// when no row fits.
        /// </summary>
        protected String GetRestrictionName(int restrictionIndex)
        {
            foreach (System.Data.DataRow _row in GetRestrictionTable().Rows)
            {
                if (_row["CollectionName"].Equals(GetCollectionName())
                && _row["RestrictionNumber"].Equals(restrictionIndex + 1))
                {
                    return (String)_row["RestrictionName"];
                }
            }

            return null;
        }

        protected virtual String ResolveRestriction(int restrictionIndex)
        {
            return GetRestrictionName(restrictionIndex);
        }

        /// <summary>
        /// A restriction counts as present when the base returns a non-null value for that index.
        /// </summary>
        protected virtual Boolean HasRestriction(int restrictionIndex)
        {
            return (base.GetRestriction(restrictionIndex) != null);
        }

        /// <summary>
        /// Same test as the one BuildRestrictionClause uses when writing conditions, so the number
        /// of bound parameters matches the number of ? markers.
        /// </summary>
        protected virtual Boolean HasRestrictionValue(int restrictionIndex)
        {
            return (HasRestriction(restrictionIndex) && ResolveRestriction(restrictionIndex) != null);
        }

        protected Int32 GetWhereClauseCount()
        {
            return whereClauseCount;
        }

        protected void SetWhereClauseCount(Int32 count)
        {
            whereClauseCount = count;
        }

        protected String BuildWhereClause()
        {
            return BuildRestrictionClause(true);
        }

        /// <summary>
        /// New slots stay null and therefore count as absent restrictions. The size must be at
        /// least the current length, or the copy throws IndexOutOfRangeException.
        /// </summary>
        protected virtual void ResizeRestrictions(Int32 size)
        {
            String[] _newRestrictions = new String[size];
            int _ri = 0;

            if (m_restrictions != null)
            {
                foreach (String _r in m_restrictions)
                {
                    _newRestrictions[_ri++] = _r;
                }
            }

            m_restrictions = _newRestrictions;
        }



        /// <summary>
        /// Builds one filter clause, "col = ?" per restriction that has both a value and a name.
        /// The flag _conditionPrecedes is set once a condition is written, so " AND " is written
        /// before the next one. Without the WHERE keyword, the first condition is also prefixed
        /// with " AND ", so the result can be appended to an existing WHERE. When no restriction
        /// applies, the result is empty, even if WHERE was requested.
        /// </summary>
        protected virtual String BuildRestrictionClause(Boolean includeWhereKeyword)
        {
            StringBuilder _sb = new StringBuilder();
            Boolean _didSomething = false;
            Boolean _conditionPrecedes = false;

            if (includeWhereKeyword)
            {
                _sb.Append(" WHERE ");
                _conditionPrecedes = false;
            }
            else
            {
                _conditionPrecedes = true;
            }

            // When ShouldMatchNoRows reports true, the clause becomes " 0=1 " so no rows match.
            // No parameters are expected then, because the clause count is not increased.
            if (ShouldMatchNoRows())
            {
                _didSomething = true;
                if (_conditionPrecedes)
                {
                    _sb.Append(" AND ");
                }
                _sb.Append(" 0=1 ");
            }
            else
            {
                int arrayElement;
                // Example: restrictions [null, "x", "y"] whose names resolve to B and C, alias ZZ,
                // WHERE requested, gives ' WHERE ZZ."B" = ? AND ZZ."C" = ? '.
                for (arrayElement = 0; arrayElement < GetRestrictions().Length; arrayElement++)
                {
                    if (HasRestriction(arrayElement) && ResolveRestriction(arrayElement) != null)
                    {
                        if (_conditionPrecedes)
                        {
                            _sb.Append(" AND ");
                        }

                        if (GetTableAlias().Length > 0)
                        {
                            _sb.Append(GetTableAlias() + ".\"" + TruncateIdentifier(ResolveRestriction(arrayElement)) + "\" = ? ");
                        }
                        else
                        {
                            _sb.Append("\"" + TruncateIdentifier(ResolveRestriction(arrayElement)) + "\" = ? ");
                        }

                        _didSomething = true;
                        _conditionPrecedes = true;
                    }
                }

                // Each call that binds placeholders counts one clause.
                // AddRestrictionParameters adds the full set of restriction parameters once
                // per counted clause, so two calls give two ordered copies, one for each group of
                // ? markers.
                Int32 arrayLength = GetWhereClauseCount();
                // The count rises even when no condition was written and an empty string is
                // returned; AddRestrictionParameters then finds no values for that pass and binds
                // nothing extra.
                SetWhereClauseCount(arrayLength + 1);
            }

            if (_didSomething)
            {
                return _sb.ToString();
            }
            else
            {
                return String.Empty;
            }
        }
        /// <summary>
        /// Default keeps normal filtering; an override returning true makes BuildRestrictionClause
        /// emit " 0=1 " and skip counting a clause.
        /// </summary>
        protected virtual Boolean ShouldMatchNoRows()
        {
            return false;
        }
        /// <summary>
        /// Default select wrapper always uses DISTINCT.
        /// </summary>
        protected virtual String BuildSelectQuery(String innerQuery)
        {
            return BuildSelectStatement(innerQuery, true);
        }

        protected String GetTableAlias()
        {
            return tableAlias;
        }

        protected void SetTableAlias(String alias)
        {
            tableAlias = alias;
        }

        protected Int32 GetMaxColumnLength()
        {
            return maxColumnLength;
        }

        protected void SetMaxColumnLength(Int32 length)
        {
            maxColumnLength = length;
        }


        /// <summary>
        /// Example: with the default length 128, a 130-character name keeps its first 128
        /// characters. A null identifier throws.
        /// </summary>
        protected virtual String TruncateIdentifier(String identifier)
        {
            if (identifier.Length > GetMaxColumnLength())
            {
                return identifier.Substring(0, GetMaxColumnLength());
            }

            return identifier;
        }

        /// <summary>
        /// Wraps innerQuery as a derived table and selects every schema table column through the
        /// alias. When no alias has been set, "ZZ" is used and kept for later calls, including
        /// BuildRestrictionClause. Example: SELECT DISTINCT ZZ."A", ZZ."B" FROM (inner) AS ZZ.
        /// </summary>
        protected virtual String BuildSelectStatement(String innerQuery, Boolean distinct)
        {
            StringBuilder _sb = new StringBuilder();
            Boolean _conditionPrecedes = true;

            // Sets the alias as a side effect: a restriction clause built before this call is
            // unqualified, and one built after it is prefixed with the alias.
            AddCollectionColumns();

            if (GetTableAlias().Length == 0)
            {
                SetTableAlias("ZZ");
            }

            _sb.Append("SELECT ");

            if (distinct)
            {
                _sb.Append("DISTINCT ");
            }

            foreach (System.Data.DataColumn _column in GetOrCreateSchemaTable().Columns)
            {
                if (!_conditionPrecedes)
                {
                    _sb.Append(", ");
                }
                _conditionPrecedes = false;
                _sb.Append(GetTableAlias() + ".\"" + TruncateIdentifier(_column.ColumnName) + "\"");
            }
            // The alias names the derived table, so the qualified columns in the select list and
            // in later restriction clauses resolve against it.
            _sb.Append(" FROM (" + innerQuery + ") AS " + GetTableAlias());

            return _sb.ToString();
        }

        protected virtual String BuildOrderByIndexes(params Int32[] columnIndexes)
        {
            AddCollectionColumns();
            String[] _columnNames = new String[columnIndexes.Length];
            for (int i = 0; i < columnIndexes.Length; i++)
            {
                // Indexes refer to schema table columns after AddCollectionColumns has run; an
                // index outside the column range throws.
                _columnNames[i] = GetOrCreateSchemaTable().Columns[columnIndexes[i]].ColumnName;
            }

            return BuildOrderBy(_columnNames);
        }

        /// <summary>
        /// Null names are skipped. If every name is null or none is given, the result is empty, so
        /// no bare ORDER BY is appended. Example: ("A", null, "B") gives ' ORDER BY "A" , "B" '.
        /// </summary>
        protected virtual String BuildOrderBy(params String[] columnNames)
        {
            StringBuilder _sb = new StringBuilder();
            Boolean _conditionPrecedes = true;
            Boolean _didSomething = false;

            _sb.Append(" ORDER BY ");

            foreach (String _columnName in columnNames)
            {
                if (_columnName != null)
                {
                    if (!_conditionPrecedes)
                    {
                        _sb.Append(", ");
                    }

                    _conditionPrecedes = false;
                    _sb.Append("\"" + _columnName + "\" ");
                    _didSomething = true;
                }
            }

            if (_didSomething)
            {
                return _sb.ToString();
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Hook for converting a restriction string before binding; the default binds the string
        /// unchanged.
        /// </summary>
        protected virtual Object GetParameterValue(Int32 restrictionIndex, String value)
        {
            return value;
        }

        /// <summary>
        /// Adds parameters in restriction order and repeats the set once per WHERE clause counted
        /// by BuildRestrictionClause. This order must match the order of the ? markers in
        /// CommandText.
        /// </summary>
        protected virtual void AddRestrictionParameters()
        {
            // Example: two counted clauses and values at indexes 1 and 2 give parameters v1, v2,
            // v1, v2, matching two groups of markers in text order.
            for (Int32 h = 0; h < GetWhereClauseCount(); h++)
            {
                for (Int32 _i = 0; _i < GetRestrictions().Length; _i++)
                {
                    if (HasRestrictionValue(_i))
                    {
                        String _value = base.GetRestriction(_i);

                        DbParameter _dbParam = GetQuery().GetCommand().CreateParameter();
                        _dbParam.Value = GetParameterValue(_i, _value);

                        GetQuery().GetCommand().Parameters.Add(_dbParam);
                    }
                }
            }
        }

        /// <summary>
        /// Default is plain SQL text; override to run the command as another CommandType.
        /// </summary>
        protected virtual CommandType GetCommandType()
        {
            return CommandType.Text;
        }

        /// <summary>
        /// Returns Unknown for every input, so GetClrType then yields Object and GetDbType yields
        /// the default string metadata type.
        /// </summary>
        protected static OpenAccessDbType ParseDbType(String typeName)
        {
            return OpenAccessDbType.Unknown;
        }

        /// <summary>
        /// Returns the Type boxed as object; Unknown maps to Object instead of being looked up in
        /// the type map.
        /// </summary>
        protected static object GetClrType(OpenAccessDbType dbType)
        {
            if (dbType == OpenAccessDbType.Unknown)
            {
                return typeof(Object);
            }

            return OpenAccessTypeMap.FromOpenAccessDbType(dbType).BaseType;
        }

        /// <summary>
        /// Unknown falls back to the default string metadata's DbType instead of a type-map lookup.
        /// </summary>
        protected static DbType GetDbType(OpenAccessDbType dbType)
        {
            if (dbType == OpenAccessDbType.Unknown)
            {
                return OpenAccessTypeMap.DefaultStringMetadata().DbType;
            }
            return OpenAccessTypeMap.FromOpenAccessDbType(dbType).DbType;
        }

        /// <summary>
        /// Decides whether character types get a FOR BIT DATA suffix: a character set id of -1, 0
        /// or 65535, given as string, Int32 or Int16, sets the flag. Other types, null and DBNull
        /// leave it false.
        /// </summary>
        protected String NormalizeTypeName(String typeName, Object characterSetId)
        {
            bool bitForData = false;
            if (characterSetId != null && !(characterSetId is DBNull))
            {
                if (characterSetId is string)
                {
                    // Example: "IBM65535 " is trimmed, loses the three-letter prefix and becomes
                    // "65535", which sets the flag; a value of exactly "IBM" is left unchanged.
                    string value = ((String)characterSetId).Trim();

                    //Code to handle IBM prefix for the type names
                    if (value.Length > 3 && (value.Substring(0, 3)).Equals("IBM"))
                    {
                        value = value.Substring(3);
                    }

                    if (value.Equals("-1") || value.Equals("0") || value.Equals("65535"))
                    {
                        bitForData = true;
                    }
                }
                else if (characterSetId is Int32)
                {
                    Int32 value = (Int32)characterSetId;
                    if (value == -1 || value == 0 || value == 65535)
                    {
                        bitForData = true;
                    }
                }
                else if (characterSetId is Int16)
                {
                    Int32 value = (Int16)characterSetId;
                    if (value == -1 || value == 0 || value == 65535)
                    {
                        bitForData = true;
                    }
                }
            }

            // Matching is exact and case-sensitive after trimming, and a null typeName throws
            // here; names that match no case are returned trimmed but otherwise unchanged.
            typeName = typeName.Trim();

            switch (typeName)
            {
                case "CHAR":
                case "CHARACTER":
                    typeName = "CHAR";
                    // Example: "CHARACTER" with id 65535 becomes "CHAR () FOR BIT DATA"; with any
                    // other id it becomes "CHAR".
                    if (bitForData)
                        typeName += " () FOR BIT DATA";
                    // Either CHAR CHARACTER
                    break;
                case "LONGVAR":
                case "LONG VARCHAR":
                    typeName = "LONG VARCHAR";
                    // Unlike CHAR and VARCHAR, this suffix has no "()".
                    if (bitForData)
                        typeName += " FOR BIT DATA";
                    // "LONG VARCHAR" "LONGVARCHAR"
                    break;
                case "VARCHAR":
                case "CHARACTER VARYING":
                    typeName = "VARCHAR";
                    if (bitForData)
                        typeName += " () FOR BIT DATA";
                    // "CHARACTER VARYING" "VARCHAR"
                    break;
                case "VARG":
                case "GRAPHIC VARYING":
                    // "GRAPHIC VARYING" 
                    typeName = "VARGRAPHIC";
                    break;
                case "LONGVARG":
                    // "LONG VARGRAPHIC"
                    typeName = "LONG VARGRAPHIC";
                    break;
                case "TIMESTMP":
                    // "TIMESTAMP"
                    typeName = "TIMESTAMP";
                    break;
                case "CHARACTER LARGE OBJECT":
                    // "CHARACTER LARGE OBJECT" "CLOB"
                    typeName = "CLOB";
                    break;
                case "DOUBLE-BYTE CHARACTER LARGE OBJECT":
                    // "DOUBLE-BYTE CHARACTER  LARGE OBJECT"
                    typeName = "DBCLOB";
                    break;
                case "BINARY LARGE OBJECT":
                    // "BINARY LARGE OBJECT" "BLOB"
                    typeName = "BLOB";
                    break;
                case "NUMERIC":
                    // "NUMERIC" "DECIMAL" "DEC"
                    typeName = "DECIMAL";
                    break;
                case "DOUBLE PRECISION":
                    // "DOUBLE PRECISION"
                    typeName = "DOUBLE";
                    break;
                // The binary spellings map to their forms without looking at the character set id.
                case "BINARY":
                    typeName = "CHAR () FOR BIT DATA";
                    break;
                case "VARBIN":
                    typeName = "VARBINARY";
                    break;
                case "BINARY VARYING":
                    typeName = "VARCHAR () FOR BIT DATA";
                    break;
            }

            return typeName;
        }
    }
}
