/*
 * Declares twenty fixed metadata collection names, from Catalogs to Views. Each field's value is
 * identical to its own member name.
 */
namespace ConnectionPooling
{
	/// <summary>
	/// The fields are static readonly rather than const, so code that reads them gets the value at
	/// run time instead of a copy made at compile time.
	/// </summary>
	internal static class MetadataNames
	{
		internal static readonly string Catalogs = "Catalogs";

		internal static readonly string CheckConstraints = "CheckConstraints";

		internal static readonly string ColumnPrivileges = "ColumnPrivileges";

		internal static readonly string Columns = "Columns";

		internal static readonly string ConstraintColumnUsage = "ConstraintColumnUsage";

		internal static readonly string ConstraintTableUsage = "ConstraintTableUsage";

		internal static readonly string KeyColumnUsage = "KeyColumnUsage";

		internal static readonly string ForeignKeys = "ForeignKeys";

		internal static readonly string Indexes = "Indexes";

		internal static readonly string Parameters = "Parameters";

		internal static readonly string PrimaryKeys = "PrimaryKeys";

		internal static readonly string Procedures = "Procedures";

		internal static readonly string ProcedureParameters = "ProcedureParameters";

		internal static readonly string ReferentialConstraints = "ReferentialConstraints";

		internal static readonly string Routines = "Routines";

		/// <summary>
		/// Lookups must use the exact spelling and casing stored here, such as Schemata rather than
		/// Schemas.
		/// </summary>
		internal static readonly string Schemata = "Schemata";

		internal static readonly string TableConstraints = "TableConstraints";

		internal static readonly string TablePrivileges = "TablePrivileges";

		internal static readonly string Tables = "Tables";

		internal static readonly string Views = "Views";
	}
}
