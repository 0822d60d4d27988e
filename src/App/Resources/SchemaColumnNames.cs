/*
 * Holds the column names that the metadata code uses to index schema tables, so every access uses
 * the same spelling. The metadata reader reaches them through an alias. It writes the ReservedWord
 * cell of each keyword row, and the Host, DefaultSchema and other cells of the
 * provider-information row.
 */
using System.Diagnostics.CodeAnalysis;

using System.Data.Common;

namespace App.Resources {
    /// <summary>
    /// Each field's value is the exact text of its own name, including the capitals of ISBestMatch.
    /// Renaming a field leaves the column text unchanged, but changing a string changes which
    /// column every user of that field reads or writes.
    /// </summary>
    internal static class SchemaColumnNames {
        internal static readonly string TypeName = "TypeName";
        internal static readonly string ProviderDbType = "ProviderDbType";
        internal static readonly string ColumnSize = "ColumnSize";
        internal static readonly string CreateFormat = "CreateFormat";
        internal static readonly string CreateParameters = "CreateParameters";
        internal static readonly string DataType = "DataType";
        internal static readonly string IsAutoIncrementable = "IsAutoIncrementable";
        internal static readonly string ISBestMatch = "ISBestMatch";
        internal static readonly string IsCaseSensitive = "IsCaseSensitive";
        internal static readonly string IsFixedLength = "IsFixedLength";
        internal static readonly string IsFixedPrecisionScale = "IsFixedPrecisionScale";
        internal static readonly string IsLong = "IsLong";
        internal static readonly string IsNullable = "IsNullable";
        internal static readonly string IsSearchable = "IsSearchable";
        internal static readonly string IsSearchableWithLike = "IsSearchableWithLike";
        internal static readonly string IsUnsigned = "IsUnsigned";
        internal static readonly string MaximumScale = "MaximumScale";
        internal static readonly string MinimumScale = "MinimumScale";
        internal static readonly string IsConcurrencyType = "IsConcurrencyType";
        internal static readonly string MaximumVersion = "MaximumVersion";
        internal static readonly string MinimumVersion = "MinimumVersion";

        internal static readonly string IsLiteralSupported = "IsLiteralSupported";
        internal static readonly string LiteralPrefix = "LiteralPrefix";
        internal static readonly string LiteralSuffix = "LiteralSuffix";

        /// <summary>
        /// Host and every field after it except Description are the names the metadata reader
        /// writes into the provider-information row and the keyword rows.
        /// </summary>
        internal static readonly string Description = "Description";
        internal static readonly string Host = "Host";
        internal static readonly string CompositeIdentifierSeparatorPattern = "CompositeIdentifierSeparatorPattern";
        internal static readonly string GroupByBehavior = "GroupByBehavior";
        internal static readonly string IdentifierPattern = "IdentifierPattern";
        internal static readonly string IdentifierCase = "IdentifierCase";
        internal static readonly string OrderByColumnsInSelect = "OrderByColumnsInSelect";
        internal static readonly string QuotedIdentifierCase = "QuotedIdentifierCase";
        internal static readonly string SupportedJoinOperators = "SupportedJoinOperators";
        internal static readonly string DefaultSchema = "DefaultSchema";
        internal static readonly string ReservedWord = "ReservedWord";
    }
}
