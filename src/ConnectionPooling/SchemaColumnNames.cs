/*
 * Holds the upper-case column-name texts for schema metadata collections, one static readonly
 * string field per name. The fields are listed in runs of related names: catalogs, constraints,
 * privileges, columns and types, routine parameters, referential rules, routines, views, tables,
 * key pairs, indexes, procedures and schemata. Each field is initialized from a literal, so no
 * field depends on another or on initialization order. Because the fields are static readonly
 * instead of const, code that uses them reads the value at run time, and they cannot serve as case
 * labels or attribute arguments.
 */
using System;

namespace ConnectionPooling
{
	/// <summary>
	/// Contains column names for schema metadata collections retrieved from the OpenAccessConnection.
	/// </summary>
	internal static class SchemaColumnNames
	{
        /// <summary>
        /// Most values spell the field name in upper case with underscores (CatalogName gives
        /// CATALOG_NAME). Changing a value changes the text that every user of the field receives.
        /// </summary>
        internal static readonly string CatalogName = "CATALOG_NAME";
        internal static readonly string Description = "DESCRIPTION";
        /// <summary>
        /// The catalog, schema and name triple used here for constraints is repeated by the
        /// character set, collation, table, routine, index and procedure runs below.
        /// </summary>
        internal static readonly string ConstraintCatalog = "CONSTRAINT_CATALOG";
        internal static readonly string ConstraintSchema = "CONSTRAINT_SCHEMA";
        internal static readonly string ConstraintName = "CONSTRAINT_NAME";
        internal static readonly string CheckClause = "CHECK_CLAUSE";
        /// <summary>
        /// Privilege run: grantor, grantee, privilege type and grantable flag.
        /// </summary>
        internal static readonly string Grantor = "GRANTOR";
        internal static readonly string Grantee = "GRANTEE";
        internal static readonly string ColumnName = "COLUMN_NAME";
        internal static readonly string PrivilegeType = "PRIVILEGE_TYPE";
        internal static readonly string IsGrantable = "IS_GRANTABLE";
        internal static readonly string OrdinalPosition = "ORDINAL_POSITION";
        /// <summary>
        /// ColumnHasDefault maps to COLUMN_HASDEFAULT, with no underscore between HAS and DEFAULT,
        /// and ParameterHasDefault below has the same spelling. Neither can be rebuilt by putting
        /// an underscore before each capital letter.
        /// </summary>
        internal static readonly string ColumnHasDefault = "COLUMN_HASDEFAULT";
        internal static readonly string ColumnDefault = "COLUMN_DEFAULT";
        internal static readonly string IsNullable = "IS_NULLABLE";
        /// <summary>
        /// Type-description run: data type, character lengths, numeric precision, radix and scale,
        /// and datetime precision.
        /// </summary>
        internal static readonly string DataType = "DATA_TYPE";
        internal static readonly string CharacterMaximumLength = "CHARACTER_MAXIMUM_LENGTH";
        internal static readonly string CharacterOctetLength = "CHARACTER_OCTET_LENGTH";
        internal static readonly string NumericPrecision = "NUMERIC_PRECISION";
        internal static readonly string NumericPrecisionRadix = "NUMERIC_PRECISION_RADIX";
        internal static readonly string NumericScale = "NUMERIC_SCALE";
        internal static readonly string DatetimePrecision = "DATETIME_PRECISION";
        /// <summary>
        /// Character set and collation each use the catalog, schema and name triple.
        /// </summary>
        internal static readonly string CharacterSetCatalog = "CHARACTER_SET_CATALOG";
        internal static readonly string CharacterSetSchema = "CHARACTER_SET_SCHEMA";
        internal static readonly string CharacterSetName = "CHARACTER_SET_NAME";
        internal static readonly string CollationCatalog = "COLLATION_CATALOG";
        internal static readonly string CollationSchema = "COLLATION_SCHEMA";
        internal static readonly string CollationName = "COLLATION_NAME";
        /// <summary>
        /// The SPECIFIC_ triple plus parameter mode, result flag, locator flag and parameter name
        /// form the routine-parameter run.
        /// </summary>
        internal static readonly string SpecificCatalog = "SPECIFIC_CATALOG";
        internal static readonly string SpecificSchema = "SPECIFIC_SCHEMA";
        internal static readonly string SpecificName = "SPECIFIC_NAME";
        internal static readonly string ParameterMode = "PARAMETER_MODE";
        internal static readonly string IsResult = "IS_RESULT";
        internal static readonly string AsLocator = "AS_LOCATOR";
        internal static readonly string ParameterName = "PARAMETER_NAME";
        /// <summary>
        /// Referential run: the referenced unique constraint's triple, then the match option and
        /// the update and delete rules.
        /// </summary>
        internal static readonly string UniqueConstraintCatalog = "UNIQUE_CONSTRAINT_CATALOG";
        internal static readonly string UniqueConstraintSchema = "UNIQUE_CONSTRAINT_SCHEMA";
        internal static readonly string UniqueConstraintName = "UNIQUE_CONSTRAINT_NAME";
        internal static readonly string MatchOption = "MATCH_OPTION";
        internal static readonly string UpdateRule = "UPDATE_RULE";
        internal static readonly string DeleteRule = "DELETE_RULE";
        /// <summary>
        /// Routine run, from the identity triple through body, definition and flags to CREATED and
        /// LAST_ALTERED. The procedure run further down uses DATE_CREATED and DATE_MODIFIED
        /// instead, so the two families hold different texts.
        /// </summary>
        internal static readonly string RoutineCatalog = "ROUTINE_CATALOG";
        internal static readonly string RoutineSchema = "ROUTINE_SCHEMA";
        internal static readonly string RoutineName = "ROUTINE_NAME";
        internal static readonly string RoutineType = "ROUTINE_TYPE";
        internal static readonly string RoutineBody = "ROUTINE_BODY";
        internal static readonly string RoutineDefinition = "ROUTINE_DEFINITION";
        internal static readonly string IsDeterministic = "IS_DETERMINISTIC";
        internal static readonly string SqlDataAccess = "SQL_DATA_ACCESS";
        internal static readonly string IsNullCall = "IS_NULL_CALL";
        internal static readonly string SchemaLevelRoutine = "SCHEMA_LEVEL_ROUTINE";
        internal static readonly string MaxDynamicResultSets = "MAX_DYNAMIC_RESULT_SETS";
        internal static readonly string IsUserDefinedCast = "IS_USER_DEFINED_CAST";
        internal static readonly string IsImplicitlyInvocable = "IS_IMPLICITLY_INVOCABLE";
        internal static readonly string Created = "CREATED";
        internal static readonly string LastAltered = "LAST_ALTERED";
        /// <summary>
        /// Default character set triple, named with a DEFAULT_ prefix so it differs from the
        /// character set triple above.
        /// </summary>
        internal static readonly string DefaultCharacterSetCatalog = "DEFAULT_CHARACTER_SET_CATALOG";
        internal static readonly string DefaultCharacterSetSchema = "DEFAULT_CHARACTER_SET_SCHEMA";
        internal static readonly string DefaultCharacterSetName = "DEFAULT_CHARACTER_SET_NAME";
        /// <summary>
        /// Constraint type and deferral flags; DEFERRABILITY further down is a separate, single
        /// column name.
        /// </summary>
        internal static readonly string ConstraintType = "CONSTRAINT_TYPE";
        internal static readonly string IsDeferrable = "IS_DEFERRABLE";
        internal static readonly string InitiallyDeferred = "INITIALLY_DEFERRED";
        /// <summary>
        /// View run: definition, check option and updatability.
        /// </summary>
        internal static readonly string ViewDefinition = "VIEW_DEFINITION";
        internal static readonly string CheckOption = "CHECK_OPTION";
        internal static readonly string IsUpdatable = "IS_UPDATABLE";
        /// <summary>
        /// TABLE_CATALOG, TABLE_SCHEMA and TABLE_NAME are the unprefixed forms of the PK_ and FK_
        /// names that follow.
        /// </summary>
        internal static readonly string TableCatalog = "TABLE_CATALOG";
        internal static readonly string TableSchema = "TABLE_SCHEMA";
        internal static readonly string TableName = "TABLE_NAME";
        internal static readonly string TableType = "TABLE_TYPE";
        /// <summary>
        /// The primary-key side and the foreign-key side each have catalog, schema, table and
        /// column names. ORDINAL here is a different text from ORDINAL_POSITION above.
        /// </summary>
        internal static readonly string PkTableCatalog = "PK_TABLE_CATALOG";
        internal static readonly string PkTableSchema = "PK_TABLE_SCHEMA";
        internal static readonly string PkTableName = "PK_TABLE_NAME";
        internal static readonly string PkColumnName = "PK_COLUMN_NAME";
        internal static readonly string FkTableCatalog = "FK_TABLE_CATALOG";
        internal static readonly string FkTableSchema = "FK_TABLE_SCHEMA";
        internal static readonly string FkTableName = "FK_TABLE_NAME";
        internal static readonly string FkColumnName = "FK_COLUMN_NAME";
        internal static readonly string Ordinal = "ORDINAL";
        internal static readonly string PkName = "PK_NAME";
        internal static readonly string FkName = "FK_NAME";
        internal static readonly string Deferrability = "DEFERRABILITY";
        /// <summary>
        /// Index run: the identity triple, then flags and sizing names.
        /// </summary>
        internal static readonly string IndexCatalog = "INDEX_CATALOG";
        internal static readonly string IndexSchema = "INDEX_SCHEMA";
        internal static readonly string IndexName = "INDEX_NAME";
        internal static readonly string PrimaryKey = "PRIMARY_KEY";
        internal static readonly string Unique = "UNIQUE";
        internal static readonly string Clustered = "CLUSTERED";
        /// <summary>
        /// Inside this class the simple name Type means this field, not System.Type, because member
        /// lookup finds it before the namespace brought in by the using directive. Code added here
        /// that needs the reflection type must write System.Type.
        /// </summary>
        internal static readonly string Type = "TYPE";
        internal static readonly string FillFactor = "FILL_FACTOR";
        internal static readonly string InitialSize = "INITIAL_SIZE";
        internal static readonly string Nulls = "NULLS";
        internal static readonly string SortBookmarks = "SORT_BOOKMARKS";
        internal static readonly string AutoUpdate = "AUTO_UPDATE";
        internal static readonly string NullCollation = "NULL_COLLATION";
        internal static readonly string Collation = "COLLATION";
        internal static readonly string Cardinality = "CARDINALITY";
        internal static readonly string Pages = "PAGES";
        internal static readonly string FilterCondition = "FILTER_CONDITION";
        internal static readonly string Integrated = "INTEGRATED";
        /// <summary>
        /// Procedure run, with PROCEDURE_ prefixes where the routine run above uses ROUTINE_.
        /// </summary>
        internal static readonly string ProcedureCatalog = "PROCEDURE_CATALOG";
        internal static readonly string ProcedureSchema = "PROCEDURE_SCHEMA";
        internal static readonly string ProcedureName = "PROCEDURE_NAME";
        internal static readonly string ParameterType = "PARAMETER_TYPE";
        internal static readonly string ProcedureType = "PROCEDURE_TYPE";
        internal static readonly string ProcedureDefinition = "PROCEDURE_DEFINITION";
        internal static readonly string ParameterHasDefault = "PARAMETER_HASDEFAULT";
        internal static readonly string ParameterDefault = "PARAMETER_DEFAULT";
        internal static readonly string DateCreated = "DATE_CREATED";
        internal static readonly string DateModified = "DATE_MODIFIED";
        internal static readonly string SchemaName = "SCHEMA_NAME";
        internal static readonly string SchemaOwner = "SCHEMA_OWNER";
        /// <summary>
        /// Type-mapping names: provider-defined, provider-generic and native data type.
        /// </summary>
        internal static readonly string ProviderDefinedType = "PROVIDER_DEFINED_TYPE";
        internal static readonly string ProviderGenericType = "PROVIDER_GENERIC_TYPE";
        internal static readonly string NativeDataType = "NATIVE_DATA_TYPE";
    }
}
