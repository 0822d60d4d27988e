namespace BriveNia.SuiteAnalyticsConnect
{
	/// <summary>
	/// Names that applications use to pick a metadata collection when querying schema information.
	/// Most reuse ConnectionPooling.MetadataNames, so the public name and the internal one always
	/// hold the same value. The VS. names are literals kept only here. Fields are static readonly
	/// rather than const, so compiled callers read each value at run time instead of keeping a copy
	/// baked in at build time.
	/// </summary>
	public static class OpenAccessMetaDataCollectionNames
	{
        internal const string footprint = "$Revision$";

		/// <summary>
		/// Contains the definition of the current catalogs in the data source or metadata repository.
		/// </summary>
        public static readonly string Catalogs = ConnectionPooling.MetadataNames.Catalogs;

		/// <summary>
		/// Contains definitions for columns that result from the execution of a restrictions array with the prepared specified (ADD 3.5).
		/// </summary>
		public static readonly string Columns = ConnectionPooling.MetadataNames.Columns;

		/// <summary>
		/// Contains definitions for foreign keys. This collection is used for advanced access to the metadata.
		/// </summary>
		public static readonly string ForeignKeys = ConnectionPooling.MetadataNames.ForeignKeys;

		/// <summary>
		/// Contains the definition of indexes. This collection is used for advanced access to the metadata.
		/// </summary>
		public static readonly string Indexes = ConnectionPooling.MetadataNames.Indexes;

		/// <summary>
		/// Contains definitions of primary keys. This collection is used for advanced access to the metadata.
		/// </summary>
		public static readonly string PrimaryKeys = ConnectionPooling.MetadataNames.PrimaryKeys;

		/// <summary>
		/// Contains definitions of procedures from the schema (ADD 3.5). 
		/// </summary>
		public static readonly string Procedures = ConnectionPooling.MetadataNames.Procedures;

		/// <summary>
		/// Contains definitions of procedure parameters from the schema. 
		/// </summary>
		public static readonly string ProcedureParameters = ConnectionPooling.MetadataNames.ProcedureParameters;

		/// <summary>
		/// Retrieves the definition of the current schemata, retrieved by calling the SQLTables function. 
        /// </summary>
        public static readonly string Schemata = ConnectionPooling.MetadataNames.Schemata;

        /// <summary>
		/// Contains definitions of tables from the schema. 
		/// </summary>
		public static readonly string Tables = ConnectionPooling.MetadataNames.Tables;

		/// <summary>
		/// Contains the definition of the table privileges (ADD 3.5).
		/// </summary>
		public static readonly string TablePrivileges = ConnectionPooling.MetadataNames.TablePrivileges;

        /// <summary>
        /// Contains definitions of views from the schema. 
        /// </summary>
        public static readonly string Views = ConnectionPooling.MetadataNames.Views;

        /// <summary>
        /// Contains definitions of Visual Studio tables from the schema. 
        /// </summary>
        public static readonly string VsTables = "VS.Tables";

        /// <summary>
        /// Contains definitions of Visual Studio columns from the schema. 
        /// </summary>
        public static readonly string VsColumns = "VS.Columns";

        /// <summary>
        /// Contains definitions of Visual Studio indexes from the schema. 
        /// </summary>
        public static readonly string VsIndexes = "VS.Indexes";

        /// <summary>
        /// Contains definitions of Visual Studio views from the schema. 
        /// </summary>
        public static readonly string VsViews = "VS.Views";

        /// <summary>
        /// Contains definitions of Visual Studio procedures from the schema. 
        /// </summary>
        public static readonly string VsProcedures = "VS.Procedures";

        /// <summary>
        /// Contains definitions of Visual Studio procedure parameters from the schema. 
        /// </summary>
        public static readonly string VsParameters = "VS.Parameters";

        /// <summary>
        /// Contains definitions of Visual Studio unique keys from the schema. 
        /// </summary>
        public static readonly string VsUniqueKeys = "VS.UniqueKeys";

        /// <summary>
        /// Contains definitions of Visual Studio foreign keys from the schema. 
        /// </summary>
        public static readonly string VsForeignKeys = "VS.ForeignKeys";
    }
}
