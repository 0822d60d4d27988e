/*
 * Maps each metadata collection name to the server catalog request that answers it. For each
 * collection it also says which reply column fills each collection column. Column setup and row
 * copying go through virtual hooks whose defaults fall back to the inherited behaviour, so a
 * subclass can replace one step and keep the others. Views and unique keys reuse the tables and
 * statistics requests, setting a fixed restriction before the inherited query setup runs.
 */
namespace App.Encryption
{
	using System;
	using System.Collections.Generic;
	using global::App.Core;
	using global::ConnectionPooling;

	/// <summary>
	/// Base of the metadata collections that the server answers with a catalog request: the
	/// command sends the request that ReasonOf gives for the collection name, the restrictions
	/// going as its parameters, and each row of the reply (in the ODBC catalog layout) is copied
	/// onto the collection's columns through the column mapping.
	/// </summary>
	internal abstract class CatalogCollectionBase : global::App.Security.SchemaCollectionBase
	{
		/// <summary>
		/// Lookup ignores case, so "tables" and "Tables" resolve alike; several names share one
		/// request, e.g. Tables, Views, VsTables and VsViews all send the ODBC3 tables request.
		/// </summary>
		private static readonly Dictionary<string, MetadataReason> reasons_ = new Dictionary<string, MetadataReason>(StringComparer.InvariantCultureIgnoreCase)
		{
			{ MetadataNames.Tables, MetadataReason.kRSRVC_RSN_TABLES_ODBC3 },
			{ MetadataNames.Views, MetadataReason.kRSRVC_RSN_TABLES_ODBC3 },
			{ MetadataNames.Columns, MetadataReason.kRSRVC_RSN_COLUMNS_ODBC3 },
			{ MetadataNames.Procedures, MetadataReason.kRSRVC_RSN_PROCEDURES_ODBC3 },
			{ MetadataNames.ProcedureParameters, MetadataReason.kRSRVC_RSN_PROCEDURECOLUMNS_ODBC3 },
			{ MetadataNames.PrimaryKeys, MetadataReason.kRSRVC_RSN_PRIMARYKEYS_ODBC3 },
			{ MetadataNames.ForeignKeys, MetadataReason.kRSRVC_RSN_FOREIGNKEYS_ODBC3 },
			{ MetadataNames.Indexes, MetadataReason.kRSRVC_RSN_STATISTICS_ODBC3 },
			{ MetadataNames.TablePrivileges, MetadataReason.kRSRVC_RSN_TABLEPRIVILEGES_ODBC3 },
			{ MetadataNames.Schemata, MetadataReason.kRSRVC_RSN_SCHEMAS_JDBC2 },
			{ MetadataNames.Catalogs, MetadataReason.kRSRVC_RSN_CATALOGS_JDBC2 },
			{ global::BriveNia.SuiteAnalyticsConnect.OpenAccessMetaDataCollectionNames.VsTables, MetadataReason.kRSRVC_RSN_TABLES_ODBC3 },
			{ global::BriveNia.SuiteAnalyticsConnect.OpenAccessMetaDataCollectionNames.VsViews, MetadataReason.kRSRVC_RSN_TABLES_ODBC3 },
			{ global::BriveNia.SuiteAnalyticsConnect.OpenAccessMetaDataCollectionNames.VsColumns, MetadataReason.kRSRVC_RSN_COLUMNS_ODBC3 },
			{ global::BriveNia.SuiteAnalyticsConnect.OpenAccessMetaDataCollectionNames.VsProcedures, MetadataReason.kRSRVC_RSN_PROCEDURES_ODBC3 },
			{ global::BriveNia.SuiteAnalyticsConnect.OpenAccessMetaDataCollectionNames.VsParameters, MetadataReason.kRSRVC_RSN_PROCEDURECOLUMNS_ODBC3 },
			{ global::BriveNia.SuiteAnalyticsConnect.OpenAccessMetaDataCollectionNames.VsIndexes, MetadataReason.kRSRVC_RSN_STATISTICS_ODBC3 },
			{ global::BriveNia.SuiteAnalyticsConnect.OpenAccessMetaDataCollectionNames.VsUniqueKeys, MetadataReason.kRSRVC_RSN_STATISTICS_ODBC3 },
			{ global::BriveNia.SuiteAnalyticsConnect.OpenAccessMetaDataCollectionNames.VsForeignKeys, MetadataReason.kRSRVC_RSN_FOREIGNKEYS_ODBC3 },
		};

		/// <summary>
		/// The catalog request that serves a collection; kRSRVC_RSN_NONE for any other name.
		/// </summary>
		internal static MetadataReason ReasonOf(string collectionName)
		{
			MetadataReason reason;
			// Names not in the table give kRSRVC_RSN_NONE instead of an exception; a null name
			// throws from TryGetValue.
			return reasons_.TryGetValue(collectionName, out reason) ? reason : MetadataReason.kRSRVC_RSN_NONE;
		}

		/// <summary>
		/// mapping[i] is the reply column copied into column i of the collection (-1 gives DBNull);
		/// none copies the reply as it is.
		/// </summary>
		protected CatalogCollectionBase(params int[] mapping)
		{
			m_supportsCatalog = true;
			// A params call with no arguments passes a zero-length array, not null, so the length
			// test is what marks the copy-as-is case.
			columnMapping = (mapping.Length == 0) ? null : mapping;
		}

		/// <summary>
		/// The catalog request names the collection; there is no SQL text to send.
		/// </summary>
		protected override String CommandText()
		{
			return m_collectionName;
		}

		protected override void AddCollectionColumns()
		{
			InitializeColumns();
		}

		protected virtual void InitializeColumns()
		{
			base.AddCollectionColumns();
		}

		protected override void MapValues(object[] source, object[] target, QueryCommand query)
		{
			CopyRow(source, target, query);
		}

		protected virtual void CopyRow(object[] sourceRow, object[] targetRow, QueryCommand command)
		{
			base.MapValues(sourceRow, targetRow, command);
		}
	}

	internal class TablesCollectionBase : CatalogCollectionBase
	{
		/// <summary>
		/// Seven columns: the first five take ODBC SQLTables reply columns 0-4 (catalog, schema,
		/// name, type, remarks), and the last two are DBNull.
		/// </summary>
		internal TablesCollectionBase() : base(0, 1, 2, 3, 4, -1, -1) { }
	}

	/// <summary>
	/// Views are the tables of type VIEW: the type goes as the fourth restriction.
	/// </summary>
	internal class ViewsCollectionBase : CatalogCollectionBase
	{
		/// <summary>
		/// Nine columns: catalog, schema and name come from reply columns 0-2, column 6 from reply
		/// column 4 (remarks), and the rest are DBNull.
		/// </summary>
		internal ViewsCollectionBase() : base(0, 1, 2, -1, -1, -1, 4, -1, -1) { }

		internal override void PrepareQueries()
		{
			// Makes room for four restrictions so that index 3 exists. The VIEW type then
			// overwrites whatever was at index 3, before base.PrepareQueries turns the
			// restrictions into request parameters.
			ResizeRestrictions(4);
			m_restrictions[3] = "VIEW";
			base.PrepareQueries();
		}
	}

	internal class ColumnsCollectionBase : CatalogCollectionBase
	{
		/// <summary>
		/// 23 columns; some reply columns fill two places, e.g. reply column 6 goes to columns 8
		/// and 10, and reply column 5 to columns 7 and 22.
		/// </summary>
		internal ColumnsCollectionBase() : base(0, 1, 2, 3, 16, 12, 10, 5, 6, 15, 6, 9, 8, -1, -1, -1, -1, -1, -1, -1, 4, 13, 5) { }
	}

	/// <summary>
	/// No mapping is given, so reply rows are copied unchanged.
	/// </summary>
	internal class VsColumnsCollectionBase : CatalogCollectionBase
	{
	}

	internal class ProceduresCollectionBase : CatalogCollectionBase
	{
		internal ProceduresCollectionBase() : base(0, 1, 2, 7, -1, 6, -1, -1) { }
	}

	internal class ProcedureParametersCollectionBase : CatalogCollectionBase
	{
		/// <summary>
		/// 19 columns; reply column 7 fills columns 10 and 12, and reply column 6 fills columns 9
		/// and 18.
		/// </summary>
		internal ProcedureParametersCollectionBase() : base(0, 1, 2, 3, 17, 4, -1, 13, 11, 6, 7, 16, 7, 10, 9, 12, 5, 14, 6) { }

		protected virtual string RestrictionPrefix
		{
			get { return string.Empty; }
		}

		protected override void CopyRow(object[] sourceRow, object[] targetRow, QueryCommand command)
		{
			CopyParameterRow(sourceRow, targetRow, command);
		}

		protected virtual void CopyParameterRow(object[] sourceRow, object[] targetRow, QueryCommand command)
		{
			base.CopyRow(sourceRow, targetRow, command);
		}
	}

	internal class PrimaryKeysCollectionBase : CatalogCollectionBase
	{
		internal PrimaryKeysCollectionBase() : base(0, 1, 2, 3, 4, 5) { }
	}

	internal class ForeignKeysCollectionBase : CatalogCollectionBase
	{
		/// <summary>
		/// 14 columns in reply order, except that 11 and 12 are swapped: in SQLForeignKeys order,
		/// column 11 takes PK_NAME and column 12 takes FK_NAME.
		/// </summary>
		internal ForeignKeysCollectionBase() : base(0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 12, 11, 13) { }

		protected override void CopyRow(object[] sourceRow, object[] targetRow, QueryCommand command)
		{
			CopyForeignKeyRow(sourceRow, targetRow, command);
		}

		protected virtual void CopyForeignKeyRow(object[] sourceRow, object[] targetRow, QueryCommand command)
		{
			base.CopyRow(sourceRow, targetRow, command);
		}
	}

	internal class IndexesCollectionBase : CatalogCollectionBase
	{
		/// <summary>
		/// 23 columns; reply column 0 fills columns 0 and 3, reply column 6 fills column 9, and
		/// reply columns 7-12 fill columns 16-21.
		/// </summary>
		internal IndexesCollectionBase() : base(0, 1, 2, 0, 4, 5, -1, -1, -1, 6, -1, -1, -1, -1, -1, -1, 7, 8, 9, 10, 11, 12, -1) { }
	}

	internal class VsIndexesCollectionBase : CatalogCollectionBase
	{
		/// <summary>
		/// VS.UniqueKeys asks for unique indexes only (ODBC Unique argument SQL_INDEX_UNIQUE = 0).
		/// </summary>
		internal override void PrepareQueries()
		{
			// Compared without case, as the request table is; VsIndexes and any other name keep
			// their restrictions as given.
			if (string.Equals(m_collectionName, global::BriveNia.SuiteAnalyticsConnect.OpenAccessMetaDataCollectionNames.VsUniqueKeys, StringComparison.InvariantCultureIgnoreCase))
			{
				ResizeRestrictions(4);
				m_restrictions[3] = "0";
			}
			base.PrepareQueries();
		}

		protected override void CopyRow(object[] sourceRow, object[] targetRow, QueryCommand command)
		{
			CopyKeyRow(sourceRow, targetRow, command);
		}

		protected virtual void CopyKeyRow(object[] sourceRow, object[] targetRow, QueryCommand command)
		{
			base.CopyRow(sourceRow, targetRow, command);
		}
	}

	internal class TablePrivilegesCollectionBase : CatalogCollectionBase
	{
		/// <summary>
		/// The reply order is catalog, schema, table, grantor, grantee, privilege (ODBC
		/// SQLTablePrivileges). The collection puts grantor and grantee first, then catalog,
		/// schema, table and privilege, with DBNull last.
		/// </summary>
		internal TablePrivilegesCollectionBase() : base(3, 4, 0, 1, 2, 5, -1) { }
	}

	internal class SchemataCollectionBase : CatalogCollectionBase
	{
		/// <summary>
		/// The JDBC schemas reply lists schema, then catalog; the swap puts catalog in column 0 and
		/// schema in column 1, followed by four DBNull columns.
		/// </summary>
		internal SchemataCollectionBase() : base(1, 0, -1, -1, -1, -1) { }
	}

	internal class CatalogsCollectionBase : CatalogCollectionBase
	{
		internal CatalogsCollectionBase() : base(0, -1) { }
	}
}
