/*
 * Builds one metadata collection as a DataTable by running provider queries and copying their rows
 * into a table whose columns depend on the collection name. Initialize stores the name,
 * restrictions, connection and session. BuildSchema then calls PrepareQueries, creates the table,
 * adds the collection's columns, executes each query in order, and finally calls OnRowsLoaded.
 * Each row passes through IncludeRow on its raw reader values, then through MapValues, which
 * places the values by the query's column mapping. m_supportsCatalog decides whether catalog
 * columns exist, and the open reader is held in a field only while a query runs, so Dispose can
 * close it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace ConnectionPooling
{
	/// <summary>
	/// Base for one metadata collection: a subclass prepares the queries, and BuildSchema builds a
	/// table with the collection's standard columns and fills it from those queries.
	/// </summary>
	internal abstract class SchemaCollectionBase : IDisposable
	{
		// Fields
		internal const string footprint = "$Revision$";
		/// <summary>
		/// Selects the column set in AddCollectionColumns and also names the DataTable; a name that
		/// matches none of the MetadataNames checks gets no predefined columns.
		/// </summary>
		protected string m_collectionName;
		/// <summary>
		/// When false, each Add*Columns method that checks it leaves out its catalog columns, so
		/// every later column position in that set shifts down; PrepareQueries runs before the
		/// columns are built and may change it.
		/// </summary>
		protected bool m_supportsCatalog = true;
		/// <summary>
		/// Restriction values by position, read through GetRestriction; the array may be null or
		/// shorter than the positions a subclass asks for.
		/// </summary>
		protected string[] m_restrictions;
		/// <summary>
		/// Source of the commands made in CreateSingleQuery; Dispose2 clears this reference without
		/// closing the connection.
		/// </summary>
		protected DbConnection m_connection;
		/// <summary>
		/// Supplies the command timeout read in ExecuteQueries, so it must be set before
		/// BuildSchema runs.
		/// </summary>
		protected SessionBase m_session;
		/// <summary>
		/// Null means no query is run and BuildSchema returns a table with columns but no rows;
		/// ExecuteQueries throws on a null entry.
		/// </summary>
		protected QueryCommand[] m_queries;
		/// <summary>
		/// Replaced on every BuildSchema call by CreateSchemaTable, and returned by BuildSchema.
		/// </summary>
		protected DataTable m_schemaTable;
		/// <summary>
		/// Holds the reader of the query now running so Dispose2 can close it; ExecuteQueries sets
		/// it back to null after each query.
		/// </summary>
		protected DbDataReader m_dataReader;

		// Methods
		protected SchemaCollectionBase()
		{
		}

		/// <summary>
		/// Only stores its arguments, and it must run before BuildSchema, because CreateSingleQuery
		/// and ExecuteQueries use the connection and session directly.
		/// </summary>
		internal virtual void Initialize(string collectionName, string[] restrictions, DbConnection connection, SessionBase session)
		{
			m_collectionName = collectionName;
			m_restrictions = restrictions;
			m_connection = connection;
			m_session = session;
		}

		/// <summary>
		/// Must fill m_queries before columns are added; it runs first in BuildSchema and may set
		/// m_supportsCatalog, which the column builders read.
		/// </summary>
		internal abstract void PrepareQueries();

		/// <summary>
		/// Replaces m_queries with a one-element array holding a new command from m_connection,
		/// dropping any earlier queries. It returns that entry so the caller can set its command
		/// text and column mapping.
		/// </summary>
		protected QueryCommand CreateSingleQuery()
		{
			m_queries = new QueryCommand[1];
			QueryCommand query = new QueryCommand();
			m_queries[0] = query;
			query.SetCommand(m_connection.CreateCommand());
			return query;
		}

		/// <summary>
		/// Returns null when no restrictions were given or the index is at or past the end, and
		/// also when the entry itself is null. A negative index passes the length check, and the
		/// array access then throws.
		/// </summary>
		protected string GetRestriction(int index)
		{
			if ((m_restrictions != null) && index < m_restrictions.Length)
			{
				return m_restrictions[index];
			}
			return null;
		}

		/// <summary>
		/// The order matters. PrepareQueries may change m_supportsCatalog before the column
		/// builders read it. Columns must exist before ExecuteQueries sizes its target buffer from
		/// them. OnRowsLoaded sees the fully loaded table. Each call builds a new table, so tables
		/// returned by earlier calls are left as they were.
		/// </summary>
		internal virtual DataTable BuildSchema()
		{
			this.PrepareQueries();
			this.CreateSchemaTable();
			this.AddCollectionColumns();
			this.ExecuteQueries();
			this.OnRowsLoaded();
			return m_schemaTable;
		}

		/// <summary>
		/// Keeps every row by default. Overrides receive the raw reader values in reader column
		/// order, before MapValues, together with the query that produced them, so a filter has to
		/// index by reader ordinal rather than by table position.
		/// </summary>
		protected virtual bool IncludeRow(object[] values, QueryCommand query)
		{
			return true;
		}

		/// <summary>
		/// Fills target, whose length is the table's column count, from the reader values. Without
		/// a mapping, the first target.Length reader values are copied in order. With a mapping,
		/// entry i gives the reader ordinal for table column i, and a negative entry yields DBNull.
		/// For example, mapping {2, -1, 0} with source {"a", "b", "c"} gives target {"c", DBNull,
		/// "a"}. Every slot is written on each call, so the buffer reused across rows carries
		/// nothing over from the previous row.
		/// </summary>
		protected virtual void MapValues(object[] source, object[] target, QueryCommand query)
		{
			int num2 = target.Length;
			for (int i = 0; i < num2; i++)
			{
				// The mapping needs at least target.Length entries. They are laid out against the
				// column order that the matching Add*Columns method produced, and that order
				// shifts when m_supportsCatalog is false.
				int[] numArray  = query.GetColumnMapping();
				if (numArray == null)
				{
					// Copies by position, so a reader with fewer fields than the table has columns
					// makes this access throw IndexOutOfRangeException.
					target[i] = source[i];
				}
				else if (numArray[i] >= 0)
				{
					target[i] = source[numArray[i]];
				}
				else
				{
					// A negative entry marks a table column for which this query has no value.
					target[i] = DBNull.Value;
				}
			}
		}

		/// <summary>
		/// Hook called once, after all queries have run and before BuildSchema returns the table;
		/// it does nothing by default.
		/// </summary>
		protected virtual void OnRowsLoaded()
		{
		}

		/// <summary>
		/// Runs the queries in array order and appends all their rows to the same table; when
		/// m_queries is null, nothing runs. The finally block closes each query's reader even if
		/// execution or row copying throws, and the exception then propagates out of BuildSchema.
		/// </summary>
		protected virtual void ExecuteQueries()
		{
			if (m_queries != null)
			{
				QueryCommand[] queryArray  = m_queries;
				int num2 = queryArray.Length;
				for (int i = 0; i < num2; i++)
				{
					QueryCommand query = queryArray[i];
					try
					{
						// The timeout is read from the session options and set on each command
						// just before it executes.
						query.GetCommand().CommandTimeout = m_session.GetOptions().GetSchemaCollectionTimeout();
						m_dataReader = query.GetCommand().ExecuteReader();
						// This branch runs only when the collection name matched no column set.
						// The table then takes its columns from the first query's reader schema,
						// one per ColumnName with its DataType, and later queries find the columns
						// present and skip it.
						if (m_schemaTable.Columns.Count == 0)
						{
							IEnumerator  enumerator1 = m_dataReader.GetSchemaTable().Rows.GetEnumerator();
							while (enumerator1.MoveNext())
							{
								DataRow local5 = (DataRow) enumerator1.Current;
								// DataTable column names must be unique, so Columns.Add throws if
								// the reader reports two columns with the same name.
								m_schemaTable.Columns.Add(local5["ColumnName"] as string, (Type) local5["DataType"]);
							}
						}
						// Both buffers are sized per query: the source by this reader's field
						// count, the target by the table's column count. Queries can therefore
						// return different shapes, as long as each one's mapping fits both sizes.
						object[] objArray1 = new object[m_dataReader.FieldCount];
						object[] objArray2 = new object[m_schemaTable.Columns.Count];
						while (m_dataReader.Read())
						{
							// GetValues copies the current row into the source buffer, with
							// database nulls arriving as DBNull.
							m_dataReader.GetValues(objArray1);
							if (this.IncludeRow(objArray1, query))
							{
								this.MapValues(objArray1, objArray2, query);
								// The same target array is passed for every row. Rows.Add builds a
								// new DataRow from its values, and MapValues overwrites every slot
								// before the next row.
								m_schemaTable.Rows.Add(objArray2);
							}
						}
					}
					finally
					{
						// Closing and clearing the reader here means no reader stays open between
						// queries, and after a normal run Dispose2 finds nothing to close.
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
		/// Replaces any earlier table with an empty one named after the collection.
		/// </summary>
		protected virtual void CreateSchemaTable()
		{
			m_schemaTable = new DataTable(m_collectionName);
			// The invariant culture makes sorting, filtering and string comparison on the returned
			// table independent of the current thread's culture.
			m_schemaTable.Locale = CultureInfo.InvariantCulture;
		}

		/// <summary>
		/// Adds the fixed columns for the collection, and their order is the layout that MapValues
		/// fills. A name that matches nothing adds no columns, which leaves ExecuteQueries to copy
		/// the columns from the reader.
		/// </summary>
		protected virtual void AddCollectionColumns()
		{
			if (m_collectionName == MetadataNames.Catalogs)
			{
				this.AddCatalogColumns();
			} 
			else if (m_collectionName == MetadataNames.CheckConstraints)
			{
				this.AddCheckConstraintColumns();
			} 
			else if (m_collectionName == MetadataNames.ColumnPrivileges)
			{
				this.AddColumnPrivilegeColumns();
			} 
			else if (m_collectionName == MetadataNames.Columns)
			{
				this.AddColumnColumns();
			}
			else if (m_collectionName == MetadataNames.ConstraintColumnUsage)
			{
				this.AddConstraintColumnUsageColumns();
			}
			else if (m_collectionName == MetadataNames.ConstraintTableUsage)
			{
				this.AddConstraintTableUsageColumns();
			}
			else if (m_collectionName == MetadataNames.ForeignKeys)
			{
				this.AddForeignKeyColumns();
			}
			else if (m_collectionName == MetadataNames.Indexes)
			{
				this.AddIndexColumns();
			}
			else if (m_collectionName == MetadataNames.KeyColumnUsage)
			{
				this.AddKeyColumnUsageColumns();
			}
			else if (m_collectionName == MetadataNames.Parameters)
			{
				this.AddParameterColumns();
			}
			else if (m_collectionName == MetadataNames.PrimaryKeys)
			{
				this.AddPrimaryKeyColumns();
			}
			else if (m_collectionName == MetadataNames.Procedures)
			{
				this.AddProcedureColumns();
			}
			else if (m_collectionName == MetadataNames.ProcedureParameters)
			{
				this.AddProcedureParameterColumns();
			}
			else if (m_collectionName == MetadataNames.ReferentialConstraints)
			{
				this.AddReferentialConstraintColumns();
			}
			else if (m_collectionName == MetadataNames.Routines)
			{
				this.AddRoutineColumns();
			}
			else if (m_collectionName == MetadataNames.Schemata)
			{
				this.AddSchemataColumns();
			}
			else if (m_collectionName == MetadataNames.TableConstraints)
			{
				this.AddTableConstraintColumns();
			}
			else if (m_collectionName == MetadataNames.TablePrivileges)
			{
				this.AddTablePrivilegeColumns();
			}
			else if (m_collectionName == MetadataNames.Tables)
			{
				this.AddTableColumns();
			}
			else if (m_collectionName == MetadataNames.Views)
			{
				this.AddViewColumns();
			}
		}

		/// <summary>
		/// Catalogs has no m_supportsCatalog check, so both of these columns are always present.
		/// </summary>
		protected void AddCatalogColumns()
		{
			m_schemaTable.Columns.Add(SchemaColumnNames.CatalogName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.Description, typeof(string));
		}

		protected void AddCheckConstraintColumns()
		{
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.ConstraintCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.ConstraintSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.ConstraintName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.CheckClause, typeof(string));
		}

		/// <summary>
		/// Grantor and Grantee come first, so the optional TableCatalog sits at position 2 here,
		/// not 0.
		/// </summary>
		protected void AddColumnPrivilegeColumns()
		{
			m_schemaTable.Columns.Add(SchemaColumnNames.Grantor, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.Grantee, typeof(string));
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.TableCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.TableSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.TableName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.ColumnName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.PrivilegeType, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.IsGrantable, typeof(bool));
		}

		/// <summary>
		/// Three columns here depend on m_supportsCatalog: 23 columns with them and 20 without, so
		/// column mappings must match whichever setting is in force.
		/// </summary>
		protected void AddColumnColumns()
		{
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.TableCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.TableSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.TableName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.ColumnName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.OrdinalPosition, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.ColumnDefault, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.IsNullable, typeof(bool));
			// DataType is typed object in this set, while Parameters and Routines type it as
			// string.
			m_schemaTable.Columns.Add(SchemaColumnNames.DataType, typeof(object));
			m_schemaTable.Columns.Add(SchemaColumnNames.CharacterMaximumLength, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.CharacterOctetLength, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.NumericPrecision, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.NumericPrecisionRadix, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.NumericScale, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.DatetimePrecision, typeof(int));
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.CharacterSetCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.CharacterSetSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.CharacterSetName, typeof(string));
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.CollationCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.CollationSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.CollationName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.ProviderDefinedType, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.ProviderGenericType, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.NativeDataType, typeof(string));
		}

		protected void AddConstraintColumnUsageColumns()
		{
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.TableCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.TableSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.TableName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.ColumnName, typeof(string));
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.ConstraintCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.ConstraintSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.ConstraintName, typeof(string));
		}

		protected void AddConstraintTableUsageColumns()
		{
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.TableCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.TableSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.TableName, typeof(string));
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.ConstraintCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.ConstraintSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.ConstraintName, typeof(string));
		}

		/// <summary>
		/// Two optional catalog columns: with both, Ordinal is at position 8; without them, it is
		/// at position 6.
		/// </summary>
		protected void AddForeignKeyColumns()
		{
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.PkTableCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.PkTableSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.PkTableName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.PkColumnName, typeof(string));
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.FkTableCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.FkTableSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.FkTableName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.FkColumnName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.Ordinal, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.UpdateRule, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.DeleteRule, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.PkName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.FkName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.Deferrability, typeof(string));
		}

		/// <summary>
		/// Cardinality is the only long-typed column in any of these collection sets.
		/// </summary>
		protected void AddIndexColumns()
		{
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.TableCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.TableSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.TableName, typeof(string));
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.IndexCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.IndexSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.IndexName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.PrimaryKey, typeof(bool));
			m_schemaTable.Columns.Add(SchemaColumnNames.Unique, typeof(bool));
			m_schemaTable.Columns.Add(SchemaColumnNames.Clustered, typeof(bool));
			m_schemaTable.Columns.Add(SchemaColumnNames.Type, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.FillFactor, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.InitialSize, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.Nulls, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.SortBookmarks, typeof(bool));
			m_schemaTable.Columns.Add(SchemaColumnNames.AutoUpdate, typeof(bool));
			m_schemaTable.Columns.Add(SchemaColumnNames.NullCollation, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.OrdinalPosition, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.ColumnName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.Collation, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.Cardinality, typeof(long));
			m_schemaTable.Columns.Add(SchemaColumnNames.Pages, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.FilterCondition, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.Integrated, typeof(bool));
		}

		/// <summary>
		/// Constraint columns come before table columns here, the reverse of the order in
		/// ConstraintColumnUsage.
		/// </summary>
		protected void AddKeyColumnUsageColumns()
		{
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.ConstraintCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.ConstraintSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.ConstraintName, typeof(string));
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.TableCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.TableSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.TableName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.ColumnName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.OrdinalPosition, typeof(int));
		}

		/// <summary>
		/// Collation columns come before character-set columns here, the reverse of the order in
		/// AddColumnColumns.
		/// </summary>
		protected void AddParameterColumns()
		{
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.SpecificCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.SpecificSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.SpecificName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.OrdinalPosition, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.ParameterMode, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.IsResult, typeof(bool));
			m_schemaTable.Columns.Add(SchemaColumnNames.AsLocator, typeof(bool));
			m_schemaTable.Columns.Add(SchemaColumnNames.ParameterName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.DataType, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.CharacterMaximumLength, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.CharacterOctetLength, typeof(int));
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.CollationCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.CollationSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.CollationName, typeof(string));
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.CharacterSetCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.CharacterSetSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.CharacterSetName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.NumericPrecision, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.NumericPrecisionRadix, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.NumericScale, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.DatetimePrecision, typeof(int));
		}

		protected void AddPrimaryKeyColumns()
		{
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.TableCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.TableSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.TableName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.ColumnName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.Ordinal, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.PkName, typeof(string));
		}

		protected void AddProcedureColumns()
		{
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.ProcedureCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.ProcedureSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.ProcedureName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.ProcedureType, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.ProcedureDefinition, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.Description, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.DateCreated, typeof(DateTime));
			m_schemaTable.Columns.Add(SchemaColumnNames.DateModified, typeof(DateTime));
		}

		/// <summary>
		/// Only ProcedureCatalog is optional, so without it every later position in this set drops
		/// by one.
		/// </summary>
		protected void AddProcedureParameterColumns()
		{
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.ProcedureCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.ProcedureSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.ProcedureName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.ParameterName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.OrdinalPosition, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.ParameterType, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.ParameterHasDefault, typeof(bool));
			m_schemaTable.Columns.Add(SchemaColumnNames.ParameterDefault, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.IsNullable, typeof(bool));
			m_schemaTable.Columns.Add(SchemaColumnNames.DataType, typeof(object));
			m_schemaTable.Columns.Add(SchemaColumnNames.CharacterMaximumLength, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.CharacterOctetLength, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.NumericPrecision, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.NumericPrecisionRadix, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.NumericScale, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.Description, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.ProviderDefinedType, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.ProviderGenericType, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.NativeDataType, typeof(string));
		}

		protected void AddReferentialConstraintColumns()
		{
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.ConstraintCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.ConstraintSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.ConstraintName, typeof(string));
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.UniqueConstraintCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.UniqueConstraintSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.UniqueConstraintName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.MatchOption, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.UpdateRule, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.DeleteRule, typeof(string));
		}

		/// <summary>
		/// Four catalog columns are optional here: 31 columns with them and 27 without.
		/// </summary>
		protected void AddRoutineColumns()
		{
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.SpecificCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.SpecificSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.SpecificName, typeof(string));
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.RoutineCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.RoutineSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.RoutineName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.RoutineType, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.DataType, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.CharacterMaximumLength, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.CharacterOctetLength, typeof(int));
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.CollationCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.CollationSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.CollationName, typeof(string));
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.CharacterSetCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.CharacterSetSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.CharacterSetName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.NumericPrecision, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.NumericPrecisionRadix, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.NumericScale, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.DatetimePrecision, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.RoutineBody, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.RoutineDefinition, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.IsDeterministic, typeof(bool));
			m_schemaTable.Columns.Add(SchemaColumnNames.SqlDataAccess, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.IsNullCall, typeof(bool));
			m_schemaTable.Columns.Add(SchemaColumnNames.SchemaLevelRoutine, typeof(bool));
			m_schemaTable.Columns.Add(SchemaColumnNames.MaxDynamicResultSets, typeof(int));
			m_schemaTable.Columns.Add(SchemaColumnNames.IsUserDefinedCast, typeof(bool));
			m_schemaTable.Columns.Add(SchemaColumnNames.IsImplicitlyInvocable, typeof(bool));
			m_schemaTable.Columns.Add(SchemaColumnNames.Created, typeof(DateTime));
			m_schemaTable.Columns.Add(SchemaColumnNames.LastAltered, typeof(DateTime));
		}

		/// <summary>
		/// Unlike Catalogs, CatalogName is optional in this set.
		/// </summary>
		protected void AddSchemataColumns()
		{
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.CatalogName, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.SchemaName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.SchemaOwner, typeof(string));
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.DefaultCharacterSetCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.DefaultCharacterSetSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.DefaultCharacterSetName, typeof(string));
		}

		protected void AddTableConstraintColumns()
		{
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.ConstraintCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.ConstraintSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.ConstraintName, typeof(string));
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.TableCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.TableSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.TableName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.ConstraintType, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.IsDeferrable, typeof(bool));
			m_schemaTable.Columns.Add(SchemaColumnNames.InitiallyDeferred, typeof(bool));
		}

		/// <summary>
		/// The same leading Grantor and Grantee as column privileges, without ColumnName, so the
		/// optional TableCatalog is again at position 2.
		/// </summary>
		protected void AddTablePrivilegeColumns()
		{
			m_schemaTable.Columns.Add(SchemaColumnNames.Grantor, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.Grantee, typeof(string));
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.TableCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.TableSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.TableName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.PrivilegeType, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.IsGrantable, typeof(bool));
		}

		/// <summary>
		/// Seven columns with TableCatalog, six without it.
		/// </summary>
		protected void AddTableColumns()
		{
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.TableCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.TableSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.TableName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.TableType, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.Description, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.DateCreated, typeof(DateTime));
			m_schemaTable.Columns.Add(SchemaColumnNames.DateModified, typeof(DateTime));
		}

		/// <summary>
		/// CheckOption is a bool column here.
		/// </summary>
		protected void AddViewColumns()
		{
			if (m_supportsCatalog)
			{
				m_schemaTable.Columns.Add(SchemaColumnNames.TableCatalog, typeof(string));
			}
			m_schemaTable.Columns.Add(SchemaColumnNames.TableSchema, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.TableName, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.ViewDefinition, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.CheckOption, typeof(bool));
			m_schemaTable.Columns.Add(SchemaColumnNames.IsUpdatable, typeof(bool));
			m_schemaTable.Columns.Add(SchemaColumnNames.Description, typeof(string));
			m_schemaTable.Columns.Add(SchemaColumnNames.DateCreated, typeof(DateTime));
			m_schemaTable.Columns.Add(SchemaColumnNames.DateModified, typeof(DateTime));
		}

		/// <summary>
		/// Releases through Dispose2(true); this class calls Dispose2 only from here.
		/// </summary>
		public void Dispose()
		{
			this.Dispose2(true);
		}

		/// <summary>
		/// Closes a reader that is still held, which after ExecuteQueries' finally block is
		/// normally already null. It then clears the query, connection and table references. The
		/// connection is not closed here, and a table already returned by BuildSchema stays usable
		/// to whoever holds it.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
			if (disposing)
			{
				if (m_dataReader != null)
				{
					m_dataReader.Close();
					m_dataReader = null;
				}
				m_queries = null;
				m_connection = null;
				m_schemaTable = null;
			}
		}
	}
}
