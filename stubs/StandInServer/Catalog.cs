// Stand-in for the real database server: catalog requests (EXECRSN) answered from information_schema / pg_catalog.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using App.Core;
using Npgsql;
using NpgsqlTypes;

namespace StandInServer
{
	/// <summary>ODBC3 / JDBC2 catalog result layouts as PostgreSQL queries; restrictions are $n parameters (null = no filter).</summary>
	internal static class Catalog
	{
		private const string Cat = "($1::text IS NULL OR $1 = current_database())";

		public static string Query(MetadataReason reason, List<object> restrictions, out List<NpgsqlParameter> parameters)
		{
			string sql;
			int count;
			switch (reason)
			{
			case MetadataReason.kRSRVC_RSN_TABLES_ODBC3: sql = Tables; count = 4; break;
			case MetadataReason.kRSRVC_RSN_COLUMNS_ODBC3: sql = Columns(); count = 4; break;
			case MetadataReason.kRSRVC_RSN_PROCEDURES_ODBC3: sql = Procedures; count = 3; break;
			case MetadataReason.kRSRVC_RSN_PROCEDURECOLUMNS_ODBC3: sql = ProcedureColumns(); count = 4; break;
			case MetadataReason.kRSRVC_RSN_PRIMARYKEYS_ODBC3: sql = PrimaryKeys; count = 3; break;
			case MetadataReason.kRSRVC_RSN_FOREIGNKEYS_ODBC3: sql = ForeignKeys; count = 6; break;
			case MetadataReason.kRSRVC_RSN_STATISTICS_ODBC3: sql = Statistics; count = 5; break;
			case MetadataReason.kRSRVC_RSN_TABLEPRIVILEGES_ODBC3: sql = TablePrivileges; count = 3; break;
			case MetadataReason.kRSRVC_RSN_SCHEMAS_JDBC2: sql = Schemas; count = 2; break;
			case MetadataReason.kRSRVC_RSN_CATALOGS_JDBC2: sql = Catalogs; count = 1; break;
			default: throw new NotSupportedException("catalog request " + reason + " is not supported by the stand-in server");
			}
			parameters = new List<NpgsqlParameter>();
			for (int i = 0; i < count; i++)
			{
				object value = i < restrictions.Count ? restrictions[i] : null;
				if (value is string && ((string)value).Length == 0)
				{
					value = null;
				}
				bool integer = reason == MetadataReason.kRSRVC_RSN_STATISTICS_ODBC3 && i >= 3;
				parameters.Add(new NpgsqlParameter
				{
					Value = value == null ? DBNull.Value : integer ? (object)Convert.ToInt32(value, CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture),
					NpgsqlDbType = integer ? NpgsqlDbType.Integer : NpgsqlDbType.Text
				});
			}
			return sql;
		}

		/// <summary>CASE over a PostgreSQL type name giving the ODBC type (or default length) from TypeInfo.ByName.</summary>
		private static string TypeCase(string udt, string charLength, bool length)
		{
			StringBuilder sql = new StringBuilder("CASE");
			TypeInfo text = TypeInfo.Text();
			sql.Append(" WHEN ").Append(udt).Append(" = 'varchar' AND ").Append(charLength).Append(" IS NULL THEN ").Append(length ? int.MaxValue : text.SqlType);
			foreach (KeyValuePair<string, TypeInfo> pair in TypeInfo.ByName)
			{
				sql.Append(" WHEN ").Append(udt).Append(" = '").Append(pair.Key).Append("' THEN ").Append(length ? pair.Value.Length : pair.Value.SqlType);
			}
			return sql.Append(" ELSE ").Append(length ? text.Length : text.SqlType).Append(" END").ToString();
		}

		/// <summary>DATA_TYPE .. NUM_PREC_RADIX and SQL_DATA_TYPE, SQL_DATETIME_SUB expressions shared by COLUMNS and PROCEDURECOLUMNS.</summary>
		private static string[] TypeColumns(string udt, string domain, string charLength, string octetLength, string precision, string scale, string dtPrecision)
		{
			string type = "(CASE WHEN " + udt + " = 'oid' AND " + domain + " IN ('blob', 'lo') THEN 2004 WHEN " + udt + " = 'oid' AND " + domain + " = 'clob' THEN 2005 ELSE " + TypeCase(udt, charLength, false) + " END)";
			string size = "(CASE WHEN " + udt + " = 'numeric' THEN COALESCE(" + precision + ", 28) WHEN " + charLength + " IS NOT NULL THEN " + charLength + " ELSE " + TypeCase(udt, charLength, true) + " END)";
			return new string[]
			{
				type + "::int4 AS \"DATA_TYPE\"",
				size + "::int4 AS \"COLUMN_SIZE\"",
				"COALESCE(" + octetLength + ", " + size + ")::int4 AS \"BUFFER_LENGTH\"",
				"(CASE WHEN " + udt + " = 'numeric' THEN " + scale + " WHEN " + udt + " IN ('int2', 'int4', 'int8') THEN 0 WHEN " + udt + " IN ('time', 'timestamp', 'timestamptz') THEN " + dtPrecision + " END)::int4 AS \"DECIMAL_DIGITS\"",
				"(CASE WHEN " + udt + " IN ('int2', 'int4', 'int8', 'numeric') THEN 10 WHEN " + udt + " IN ('float4', 'float8') THEN 2 END)::int4 AS \"NUM_PREC_RADIX\"",
				"(CASE WHEN " + type + " IN (91, 92, 93) THEN 9 ELSE " + type + " END)::int4 AS \"SQL_DATA_TYPE\"",
				"(CASE " + type + " WHEN 91 THEN 1 WHEN 92 THEN 2 WHEN 93 THEN 3 END)::int4 AS \"SQL_DATETIME_SUB\"",
			};
		}

		private const string Tables =
			"SELECT * FROM (SELECT current_database()::varchar(128) AS \"TABLE_CAT\", n.nspname::varchar(128) AS \"TABLE_SCHEM\", c.relname::varchar(128) AS \"TABLE_NAME\", " +
			"((CASE WHEN n.nspname IN ('pg_catalog', 'information_schema') OR n.nspname LIKE 'pg\\_toast%' THEN 'SYSTEM ' ELSE '' END) || (CASE WHEN c.relkind IN ('v', 'm') THEN 'VIEW' ELSE 'TABLE' END))::varchar(32) AS \"TABLE_TYPE\", " +
			"obj_description(c.oid, 'pg_class')::varchar(254) AS \"REMARKS\" " +
			"FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace WHERE c.relkind IN ('r', 'p', 'v', 'm', 'f') AND " + Cat +
			" AND ($2::text IS NULL OR n.nspname LIKE $2) AND ($3::text IS NULL OR c.relname LIKE $3)) t " +
			"WHERE $4::text IS NULL OR \"TABLE_TYPE\" = ANY (regexp_split_to_array(upper(replace($4, '''', '')), '\\s*,\\s*')) ORDER BY 4, 2, 3";

		private static string Columns()
		{
			string[] types = TypeColumns("udt_name", "domain_name", "character_maximum_length", "character_octet_length", "numeric_precision", "numeric_scale", "datetime_precision");
			return "SELECT table_catalog::varchar(128) AS \"TABLE_CAT\", table_schema::varchar(128) AS \"TABLE_SCHEM\", table_name::varchar(128) AS \"TABLE_NAME\", column_name::varchar(128) AS \"COLUMN_NAME\", " +
				types[0] + ", COALESCE(domain_name, data_type)::varchar(128) AS \"TYPE_NAME\", " + types[1] + ", " + types[2] + ", " + types[3] + ", " + types[4] + ", " +
				"(CASE is_nullable WHEN 'YES' THEN 1 ELSE 0 END)::int4 AS \"NULLABLE\", " +
				"col_description(format('%I.%I', table_schema, table_name)::regclass, ordinal_position::int)::varchar(254) AS \"REMARKS\", column_default::varchar(254) AS \"COLUMN_DEF\", " +
				types[5] + ", " + types[6] + ", character_octet_length::int4 AS \"CHAR_OCTET_LENGTH\", ordinal_position::int4 AS \"ORDINAL_POSITION\", is_nullable::varchar(3) AS \"IS_NULLABLE\" " +
				"FROM information_schema.columns WHERE ($1::text IS NULL OR $1 = table_catalog) AND ($2::text IS NULL OR table_schema LIKE $2) AND ($3::text IS NULL OR table_name LIKE $3) AND ($4::text IS NULL OR column_name LIKE $4) " +
				"ORDER BY 2, 3, 17";
		}

		private const string Procedures =
			"SELECT current_database()::varchar(128) AS \"PROCEDURE_CAT\", n.nspname::varchar(128) AS \"PROCEDURE_SCHEM\", p.proname::varchar(128) AS \"PROCEDURE_NAME\", " +
			"(-1)::int4 AS \"NUM_INPUT_PARAMS\", (-1)::int4 AS \"NUM_OUTPUT_PARAMS\", (-1)::int4 AS \"NUM_RESULT_SETS\", obj_description(p.oid, 'pg_proc')::varchar(254) AS \"REMARKS\", " +
			"(CASE p.prokind WHEN 'p' THEN 1 ELSE 2 END)::int4 AS \"PROCEDURE_TYPE\" " +
			"FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace WHERE p.prokind IN ('f', 'p') AND " + Cat +
			" AND ($2::text IS NULL OR n.nspname LIKE $2) AND ($3::text IS NULL OR p.proname LIKE $3) ORDER BY 2, 3";

		private static string ProcedureColumns()
		{
			string[] parameter = TypeColumns("p.udt_name", "NULL::text", "p.character_maximum_length", "p.character_octet_length", "p.numeric_precision", "p.numeric_scale", "p.datetime_precision");
			string[] returned = TypeColumns("r.type_udt_name", "NULL::text", "r.character_maximum_length", "r.character_octet_length", "r.numeric_precision", "r.numeric_scale", "r.datetime_precision");
			string head = "SELECT r.routine_catalog::varchar(128) AS \"PROCEDURE_CAT\", r.routine_schema::varchar(128) AS \"PROCEDURE_SCHEM\", r.routine_name::varchar(128) AS \"PROCEDURE_NAME\", ";
			// DeriveParameters sends an unquoted name upper-cased (CallStatement.LastIdentifier); PostgreSQL keeps it lower-case.
			string filter = " AND ($1::text IS NULL OR $1 = r.routine_catalog) AND ($2::text IS NULL OR r.routine_schema LIKE $2) AND ($3::text IS NULL OR r.routine_name LIKE $3 OR r.routine_name LIKE lower($3))";
			return head + "COALESCE(p.parameter_name, '')::varchar(128) AS \"COLUMN_NAME\", (CASE p.parameter_mode WHEN 'IN' THEN 1 WHEN 'INOUT' THEN 2 WHEN 'OUT' THEN 4 ELSE 0 END)::int4 AS \"COLUMN_TYPE\", " +
				parameter[0] + ", p.data_type::varchar(128) AS \"TYPE_NAME\", " + parameter[1] + ", " + parameter[2] + ", " + parameter[3] + ", " + parameter[4] + ", 1::int4 AS \"NULLABLE\", NULL::varchar(254) AS \"REMARKS\", " +
				"p.parameter_default::varchar(254) AS \"COLUMN_DEF\", " + parameter[5] + ", " + parameter[6] + ", p.character_octet_length::int4 AS \"CHAR_OCTET_LENGTH\", p.ordinal_position::int4 AS \"ORDINAL_POSITION\", 'YES'::varchar(3) AS \"IS_NULLABLE\" " +
				"FROM information_schema.routines r JOIN information_schema.parameters p ON p.specific_schema = r.specific_schema AND p.specific_name = r.specific_name " +
				"WHERE ($4::text IS NULL OR p.parameter_name LIKE $4)" + filter +
				" UNION ALL " + head + "'RETURN_VALUE'::varchar(128), 5::int4, " +
				returned[0] + ", r.data_type::varchar(128), " + returned[1] + ", " + returned[2] + ", " + returned[3] + ", " + returned[4] + ", 1::int4, NULL::varchar(254), NULL::varchar(254), " +
				returned[5] + ", " + returned[6] + ", r.character_octet_length::int4, 0::int4, 'YES'::varchar(3) " +
				"FROM information_schema.routines r WHERE r.routine_type = 'FUNCTION' AND r.data_type NOT IN ('void', 'record') AND ($4::text IS NULL OR 'RETURN_VALUE' LIKE $4)" + filter +
				" ORDER BY 2, 3, 18";
		}

		private const string PrimaryKeys =
			"SELECT current_database()::varchar(128) AS \"TABLE_CAT\", n.nspname::varchar(128) AS \"TABLE_SCHEM\", c.relname::varchar(128) AS \"TABLE_NAME\", a.attname::varchar(128) AS \"COLUMN_NAME\", " +
			"k.ord::int4 AS \"KEY_SEQ\", con.conname::varchar(128) AS \"PK_NAME\" " +
			"FROM pg_constraint con JOIN pg_class c ON c.oid = con.conrelid JOIN pg_namespace n ON n.oid = c.relnamespace " +
			"CROSS JOIN LATERAL unnest(con.conkey) WITH ORDINALITY AS k(attnum, ord) JOIN pg_attribute a ON a.attrelid = c.oid AND a.attnum = k.attnum " +
			"WHERE con.contype = 'p' AND " + Cat + " AND ($2::text IS NULL OR n.nspname = $2) AND ($3::text IS NULL OR c.relname = $3) ORDER BY 2, 3, 5";

		private const string ForeignKeys =
			"SELECT current_database()::varchar(128) AS \"PKTABLE_CAT\", pn.nspname::varchar(128) AS \"PKTABLE_SCHEM\", pc.relname::varchar(128) AS \"PKTABLE_NAME\", pa.attname::varchar(128) AS \"PKCOLUMN_NAME\", " +
			"current_database()::varchar(128) AS \"FKTABLE_CAT\", fn.nspname::varchar(128) AS \"FKTABLE_SCHEM\", fc.relname::varchar(128) AS \"FKTABLE_NAME\", fa.attname::varchar(128) AS \"FKCOLUMN_NAME\", " +
			"k.ord::int4 AS \"KEY_SEQ\", (CASE con.confupdtype WHEN 'c' THEN 0 WHEN 'r' THEN 1 WHEN 'n' THEN 2 WHEN 'd' THEN 4 ELSE 3 END)::int4 AS \"UPDATE_RULE\", " +
			"(CASE con.confdeltype WHEN 'c' THEN 0 WHEN 'r' THEN 1 WHEN 'n' THEN 2 WHEN 'd' THEN 4 ELSE 3 END)::int4 AS \"DELETE_RULE\", con.conname::varchar(128) AS \"FK_NAME\", " +
			"(SELECT pk.conname FROM pg_constraint pk WHERE pk.conrelid = pc.oid AND pk.conindid = con.conindid AND pk.contype IN ('p', 'u') LIMIT 1)::varchar(128) AS \"PK_NAME\", " +
			"(CASE WHEN con.condeferrable AND con.condeferred THEN 5 WHEN con.condeferrable THEN 6 ELSE 7 END)::int4 AS \"DEFERRABILITY\" " +
			"FROM pg_constraint con JOIN pg_class fc ON fc.oid = con.conrelid JOIN pg_namespace fn ON fn.oid = fc.relnamespace " +
			"JOIN pg_class pc ON pc.oid = con.confrelid JOIN pg_namespace pn ON pn.oid = pc.relnamespace " +
			"CROSS JOIN LATERAL unnest(con.conkey, con.confkey) WITH ORDINALITY AS k(fk, pk, ord) " +
			"JOIN pg_attribute fa ON fa.attrelid = fc.oid AND fa.attnum = k.fk JOIN pg_attribute pa ON pa.attrelid = pc.oid AND pa.attnum = k.pk " +
			"WHERE con.contype = 'f' AND " + Cat + " AND ($2::text IS NULL OR pn.nspname = $2) AND ($3::text IS NULL OR pc.relname = $3) " +
			"AND ($4::text IS NULL OR $4 = current_database()) AND ($5::text IS NULL OR fn.nspname = $5) AND ($6::text IS NULL OR fc.relname = $6) " +
			"ORDER BY (CASE WHEN $3::text IS NULL THEN fn.nspname ELSE pn.nspname END), (CASE WHEN $3::text IS NULL THEN fc.relname ELSE pc.relname END), 9";

		private const string Statistics =
			"SELECT current_database()::varchar(128) AS \"TABLE_CAT\", n.nspname::varchar(128) AS \"TABLE_SCHEM\", c.relname::varchar(128) AS \"TABLE_NAME\", " +
			"(CASE WHEN i.indisunique THEN 0 ELSE 1 END)::int4 AS \"NON_UNIQUE\", n.nspname::varchar(128) AS \"INDEX_QUALIFIER\", ic.relname::varchar(128) AS \"INDEX_NAME\", " +
			"(CASE am.amname WHEN 'hash' THEN 2 ELSE 3 END)::int4 AS \"TYPE\", k.ord::int4 AS \"ORDINAL_POSITION\", pg_get_indexdef(i.indexrelid, k.ord::int, true)::varchar(128) AS \"COLUMN_NAME\", " +
			"(CASE WHEN (i.indoption[k.ord - 1] & 1) = 1 THEN 'D' ELSE 'A' END)::varchar(1) AS \"ASC_OR_DESC\", greatest(ic.reltuples, 0)::int4 AS \"CARDINALITY\", ic.relpages::int4 AS \"PAGES\", " +
			"pg_get_expr(i.indpred, i.indrelid)::varchar(254) AS \"FILTER_CONDITION\" " +
			"FROM pg_index i JOIN pg_class ic ON ic.oid = i.indexrelid JOIN pg_class c ON c.oid = i.indrelid JOIN pg_namespace n ON n.oid = c.relnamespace JOIN pg_am am ON am.oid = ic.relam " +
			"CROSS JOIN LATERAL generate_series(1, i.indnkeyatts::int) AS k(ord) " +
			"WHERE " + Cat + " AND ($2::text IS NULL OR n.nspname = $2) AND ($3::text IS NULL OR c.relname = $3) AND ($4::int4 IS NULL OR $4 <> 0 OR i.indisunique) AND ($5::int4 IS NULL OR TRUE) " +
			"ORDER BY 4, 7, 6, 8";

		private const string TablePrivileges =
			"SELECT table_catalog::varchar(128) AS \"TABLE_CAT\", table_schema::varchar(128) AS \"TABLE_SCHEM\", table_name::varchar(128) AS \"TABLE_NAME\", grantor::varchar(128) AS \"GRANTOR\", " +
			"grantee::varchar(128) AS \"GRANTEE\", privilege_type::varchar(128) AS \"PRIVILEGE\", is_grantable::varchar(3) AS \"IS_GRANTABLE\" FROM information_schema.table_privileges " +
			"WHERE ($1::text IS NULL OR $1 = table_catalog) AND ($2::text IS NULL OR table_schema LIKE $2) AND ($3::text IS NULL OR table_name LIKE $3) ORDER BY 2, 3, 6";

		private const string Schemas =
			"SELECT nspname::varchar(128) AS \"TABLE_SCHEM\", current_database()::varchar(128) AS \"TABLE_CATALOG\" FROM pg_namespace " +
			"WHERE " + Cat + " AND ($2::text IS NULL OR nspname LIKE $2) ORDER BY 1";

		private const string Catalogs =
			"SELECT datname::varchar(128) AS \"TABLE_CAT\" FROM pg_database WHERE datallowconn AND NOT datistemplate AND ($1::text IS NULL OR datname LIKE $1) ORDER BY 1";
	}
}
