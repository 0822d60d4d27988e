/*
 * Holds the column names of the VS.* metadata collections as compile-time string constants, so
 * code that fills those tables and code that reads them use one spelling per column. Each value is
 * identical to its identifier. DataTable column lookup by name falls back to a case-insensitive
 * match, but renaming a value still changes the column headers that callers of GetSchema see.
 */
namespace ConnectionPooling
{
	/// <summary>
	/// Column names of the VS.* metadata collections.
	/// </summary>
	internal static class OpenAccessMetaDataCollectionColumns
	{
		internal const string Catalog = "Catalog";
		internal const string Schema = "Schema";
		internal const string Name = "Name";
		internal const string Type = "Type";
		internal const string Table = "Table";
		internal const string Procedure = "Procedure";
		internal const string Ordinal = "Ordinal";
		internal const string Direction = "Direction";
		internal const string NativeDataType = "NativeDataType";
		internal const string Length = "Length";
		internal const string Precision = "Precision";
		internal const string Scale = "Scale";
		internal const string UserDataType = "UserDataType";
		internal const string ProviderDataType = "ProviderDataType";
		internal const string ProviderDbType = "ProviderDbType";
		internal const string FrameworkDataType = "FrameworkDataType";
		internal const string IsPrimary = "IsPrimary";
		internal const string ReferencedTableCatalog = "ReferencedTableCatalog";
		internal const string ReferencedTableSchema = "ReferencedTableSchema";
		internal const string ReferencedTableName = "ReferencedTableName";
		internal const string PrimaryKeyName = "PrimaryKeyName";
	}
}
