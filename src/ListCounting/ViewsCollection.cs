/*
 * Defines collection builders that give the Vs schema requests their own column layouts and map
 * each source result row onto those columns by position. Each builder's InitializeColumns adds its
 * columns to the schema table only when the table has none. Each copy method writes target
 * positions whose order must match those columns. The views, procedures, unique-key and
 * foreign-key builders copy or reorder source positions directly, and the tables builder changes
 * only the columns. The procedure-parameter builder also derives the direction text, type name,
 * precision, scale and type codes from the source values.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

using System.Data.Common;

namespace ListCounting {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;

    using System.Data.Common;

    ///<summary>
    ///Creates a MetaDataCollection that contains information about the Views
    ///in the database.
    ///</summary>
    internal class ViewsCollection : global::App.Encryption.ViewsCollectionBase {

        ///<summary> 
        ///Describe the MetaData Collection
        ///</summary>
        protected override void InitializeColumns () {
            // The column-count check makes repeated calls harmless: a second call finds four
            // columns and adds nothing, whereas adding the same names again would throw
            // DuplicateNameException.
            if (GetOrCreateSchemaTable().Columns.Count == 0) {
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Catalog, typeof (System.String));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Schema, typeof (System.String));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Name, typeof (System.String));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Type, typeof(System.String));
            }
        }

        ///<summary> 
        ///Copy the row values
        ///</summary>
        protected override void CopyRow (object[] sourceRow, object[] targetRow, global::ConnectionPooling.QueryCommand command)
        {
            // Source positions 0 to 3 land in the four columns added above, in the order Catalog,
            // Schema, Name, Type, so the two lists must stay in step.
            targetRow[0] = sourceRow[0];
            targetRow[1] = sourceRow[1];
            targetRow[2] = sourceRow[2];
            targetRow[3] = sourceRow[3];
        }
    }
}

namespace AbortSpdu {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;

    using System.Data.Common;

    ///<summary>
    ///Creates a MetaDataCollection that contains information about the ProcedureParameters
    ///in the database.
    ///</summary>
    internal class ProcedureParametersCollection : global::App.Encryption.ProcedureParametersCollectionBase {

        /// <summary>
        /// Positions in the source row that describes a parameter. c_numericPrecision and
        /// c_characterMaximumLength are both 7, so the same source value is read as the length and
        /// as the numeric precision.
        /// </summary>
        private const int c_ordinalPosition = 17;
        private const int c_parameterType = 4;
        private const int c_isNullable = 18;
        private const int c_characterMaximumLength = 7;
        private const int c_characterOctetLength = 16;
        private const int c_nativeDataType = 5;
        private const int c_numericPrecision = 7;
        private const int c_numericScale = 9;
        /// <summary>
        /// These two are used only as target positions, 12 and 13, which InitializeColumns names
        /// ProviderDbType and FrameworkDataType.
        /// </summary>
        private const int c_description = 12;
        private const int c_hasDefault = 13;

        ///<summary> 
        ///Describe the MetaData Collection
        ///</summary>
        protected override void InitializeColumns () {
            // Fourteen columns whose order fixes the target positions that CopyParameterRow
            // writes: 0 to 3 names, 4 ordinal, 5 direction, 6 type name, 7 length, 8 precision, 9
            // scale, and 10 to 13 the type codes and CLR type.
            if (GetOrCreateSchemaTable().Columns.Count == 0) {
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Catalog, typeof (System.String));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Schema, typeof (System.String));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Procedure, typeof (System.String));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Name, typeof (System.String));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Ordinal, typeof (System.Int32));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Direction, typeof (System.String));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.NativeDataType, typeof (System.String));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Length, typeof (System.Int32));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Precision, typeof (System.Int16));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Scale, typeof (System.Int16));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.UserDataType, typeof (System.Int16));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.ProviderDataType, typeof (System.Int16));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.ProviderDbType, typeof(System.Int16));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.FrameworkDataType, typeof(System.Object));
            }
        }

        ///<summary> 
        ///Copy the row values
        ///</summary>
        protected override void CopyParameterRow (object[] sourceRow, object[] targetRow, global::ConnectionPooling.QueryCommand command)
        {
            // precision and scale are assigned in every branch of the type switch, so both hold a
            // value before they are written to columns 8 and 9.
            BriveNia.SuiteAnalyticsConnect.OpenAccessDbType dbType;
            object scale;
            object precision;

            // Catalog, schema, procedure and parameter name come across unchanged from source
            // positions 0 to 3.
            targetRow[0] = sourceRow[0];
            targetRow[1] = sourceRow[1];
            targetRow[2] = sourceRow[2];
            targetRow[3] = sourceRow[3];
            // The ordinal is read from source position 17; it does not depend on where the row
            // sits in the result.
            targetRow[4] = sourceRow[c_ordinalPosition];

            // The cast requires the mode column to hold a boxed int; a DBNull or another boxed
            // type throws here. COLUMN_TYPE holds the ODBC values (input 1, input/output 2,
            // output 4, return value 5).
            switch ((int)sourceRow[c_parameterType]) {
            case ((int)global::App.Core.ParameterMode.kRSRVC_DESCRIBE_PARAM_MODE_UNKNOWN):
                targetRow[5] = "UNKNOWN";
                break;
            case ((int)global::App.Core.ParameterMode.kRSRVC_DESCRIBE_PARAM_MODE_IN):
                targetRow[5] = "INPUT";
                break;
            case 4:
                targetRow[5] = "OUTPUT";
                break;
            case 2:
                targetRow[5] = "INOUT";
                break;
            // Every code that none of the four cases matches gets the RETURN VALUE label from this
            // default branch.
            default:
                targetRow[5] = "RETURN VALUE";
                break;
            }

            // Source position 7 gives the length. DBNull becomes 0, and any other value must be a
            // boxed int or the cast throws.
            int length = ((sourceRow[7] == System.DBNull.Value) ? 0 : (int)(sourceRow[7]));
            int octetLength;
            if ((sourceRow[c_characterOctetLength] != System.DBNull.Value)) {
                octetLength = (int)sourceRow[c_characterOctetLength];
            } else {
                // CHARACTER_OCTET_LENGTH is only set for character types, so fall back to the
                // character length of the field.
                octetLength = length;
            }

            // A present type name is parsed into an OpenAccessDbType, and a missing one yields
            // Unknown, which later sends the row to the default branch of the precision switch.
            if ((sourceRow[6] != System.DBNull.Value)) {
                targetRow[6] = sourceRow[6];
                dbType = global::App.Resources.TypeMapping.ParseDbType((string)(sourceRow[6]));
            } else {
                targetRow[6] = BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Unknown.ToString();
                dbType = BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Unknown;
            }


            // Numeric and Decimal take both precision and scale from the source. The other numeric
            // types pair a fixed precision with the source scale, and the date and time types use
            // fixed pairs.
            switch (dbType) {
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Numeric:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Decimal:
                    precision = sourceRow[c_numericPrecision];
                    scale = sourceRow[c_numericScale];
                    break;
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Float:
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Double:
                    // For example, a Double parameter whose source scale is DBNull ends with
                    // precision 53 and scale DBNull.
                    precision = 53;
                    scale = sourceRow[c_numericScale];
                    break;
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Int:
                    precision = 31;
                    scale = sourceRow[c_numericScale];
                    break;
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Single:
                    precision = 24;
                    scale = sourceRow[c_numericScale];
                    break;
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.SmallInt:
                    precision = 15;
                    scale = sourceRow[c_numericScale];
                    break;
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Bit:
                    precision = 1;
                    scale = sourceRow[c_numericScale];
                    break;
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.BigInt:
                    precision = 19;
                    scale = sourceRow[c_numericScale];
                    break;
                // Date, Time and TimeStamp fix both values; for example, TimeStamp gives precision
                // 23 and scale 3. Column 8 is also written after the switch with the same value.
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Date:
                    precision = 10;
                    scale = 0;
                    targetRow[8] = precision;
                    break;
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.Time:
                    precision = 12;
                    scale = 3;
                    targetRow[8] = precision;
                    break;
                case BriveNia.SuiteAnalyticsConnect.OpenAccessDbType.TimeStamp:
                    precision = 23;
                    scale = 3;
                    targetRow[8] = precision;
                    break;
                // Any type not listed above, Unknown included, gets DBNull precision and scale.
                // This is the only branch that writes the length into column 7, so a parameter of
                // such a type with source length 40 shows Length 40, while the listed types leave
                // column 7 unset.
                default:
                    precision = System.DBNull.Value;
                    scale = System.DBNull.Value;
                    targetRow[7] = length;
                    break;
            }

            // Column 6 ends up holding the enum name, replacing the source text written earlier,
            // so a missing type name shows as "Unknown".
            targetRow[6] = dbType.ToString();
            targetRow[8] = precision;
            targetRow[9] = scale;
            // UserDataType and ProviderDataType both receive the same code converted by ToDbType.
            targetRow[10] = global::App.Resources.TypeConversion.ToDbType(dbType);
            targetRow[11] = global::App.Resources.TypeConversion.ToDbType(dbType);
            // Position 12, the ProviderDbType column, receives the enum value itself, and position
            // 13, FrameworkDataType, receives the CLR type returned by ToClrType.
            targetRow[c_description] = dbType;
            targetRow[c_hasDefault] = global::App.Resources.TypeConversion.ToClrType(dbType);
        }

        protected override string RestrictionPrefix {
            get {
                return string.Empty;
            }
        }
    }
}


namespace AbortSpdu {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;

    using System.Data.Common;

    ///<summary>
    ///Creates a MetaDataCollection that contains information about the composition of the procedures available
    ///from the database.
    ///</summary>
    internal class ProceduresCollection : global::App.Encryption.ProceduresCollectionBase {

        ///<summary> 
        ///Describe the MetaData Collection
        ///</summary>
        protected override void InitializeColumns () {
            // Same guard as the other builders: the columns are added once, so repeated
            // initialization still leaves four columns.
            if (GetOrCreateSchemaTable().Columns.Count == 0) {
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Catalog, typeof (System.String));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Schema, typeof (System.String));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Name, typeof (System.String));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Type, typeof(System.String));
            }
        }

        ///<summary> 
        ///Copy the row values
        ///</summary>
        protected override void CopyRow (object[] sourceRow, object[] targetRow, global::ConnectionPooling.QueryCommand command)
        {
            // Catalog, schema and name are in positions 0 to 2 and PROCEDURE_TYPE in 7 of the
            // ODBC procedures layout.
            targetRow[0] = sourceRow[0];
            targetRow[1] = sourceRow[1];
            targetRow[2] = sourceRow[2];
            // Source positions 3 to 6 are skipped, and the type column takes source position 7.
            targetRow[3] = sourceRow[7];
        }
    }
}

namespace AbortSpdu {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;

    using System.Data.Common;

    ///<summary>
    ///Creates a MetaDataCollection that contains information about the composition of the tables available
    ///from the database.
    ///</summary>
    internal class TablesCollection : global::App.Encryption.TablesCollectionBase {

        ///<summary> 
        ///Describe the MetaData Collection
        ///</summary>
        protected override void InitializeColumns () {
            // Only the column layout differs from the base builder; there is no copy override
            // here, so rows are filled by the inherited copy method.
            if (GetOrCreateSchemaTable().Columns.Count == 0) {
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Catalog, typeof (System.String));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Schema, typeof (System.String));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Name, typeof (System.String));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Type, typeof(System.String));
            }
        }
    }
}

namespace AbortSpdu {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;

    using System.Data.Common;

    ///<summary>
    ///Creates a MetaDataCollection that contains information about the indexes
    ///on the tables in the database.
    ///</summary>
    internal class UniqueKeysCollection : global::App.Encryption.VsIndexesCollectionBase {

        ///<summary> 
        ///Describe the MetaData Collection
        ///</summary>
        protected override void InitializeColumns () {
            // Five columns matching target positions 0 to 4 of CopyKeyRow; IsPrimary is Boolean,
            // which fits the false written there.
            if (GetOrCreateSchemaTable().Columns.Count == 0) {
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Catalog, typeof (System.String));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Schema, typeof (System.String));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Table, typeof (System.String));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Name, typeof (System.String));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.IsPrimary, typeof (System.Boolean));
            }
        }

        ///<summary> 
        ///Copy the row values
        ///</summary>
        protected override void CopyKeyRow (object[] sourceRow, object[] targetRow, global::ConnectionPooling.QueryCommand command) {

            // ODBC statistics layout: schema and table at 1 and 2, index name at 5.
            targetRow[0] = sourceRow[0];  //catalog
            targetRow[1] = sourceRow[1];  //table_schem
            targetRow[2] = sourceRow[2];  //table_name
            // Source positions 3 and 4 are not copied; the index name comes from position 5.
            targetRow[3] = sourceRow[5];  //indexname
            // Every row is reported as not primary, whatever the source row says about the index.
            targetRow[4] = false;   //primary_key
        }
    }
}

namespace AbortSpdu {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;

    using System.Data.Common;

    ///<summary>
    ///Creates a MetaDataCollection that contains information about the ForeignKeys
    ///constraints in the database.
    ///</summary>
    internal class ForeignKeysCollection : global::App.Encryption.ForeignKeysCollectionBase {

        ///<summary> 
        ///Describe the MetaData Collection
        ///</summary>
        protected override void InitializeColumns () {
            // Eight columns in the order CopyForeignKeyRow fills them: the referencing table and
            // constraint name at 0 to 3, then the referenced table and key name at 4 to 7.
            if (GetOrCreateSchemaTable().Columns.Count == 0) {
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Catalog, typeof (System.String));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Schema, typeof (System.String));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Table, typeof (System.String));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.Name, typeof (System.String));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.ReferencedTableCatalog, typeof (System.String));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.ReferencedTableSchema, typeof (System.String));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.ReferencedTableName, typeof (System.String));
                GetOrCreateSchemaTable().Columns.Add(global::ConnectionPooling.OpenAccessMetaDataCollectionColumns.PrimaryKeyName, typeof (System.String));
            }
        }

        ///<summary> 
        ///Copy the row values
        ///</summary>
        protected override void CopyForeignKeyRow (object[] sourceRow, object[] targetRow, global::ConnectionPooling.QueryCommand command) {

            // The referencing side (source 4 to 6) becomes catalog, schema and table, and source
            // 11 (FK_NAME) is the constraint name.
            targetRow[0] = sourceRow[4];
            targetRow[1] = sourceRow[5];
            targetRow[2] = sourceRow[6];
            targetRow[3] = sourceRow[11];

            // The referenced side (source 0 to 2) fills the referenced table columns, and source
            // 12 (PK_NAME) is the referenced key name.
            targetRow[4] = sourceRow[0];
            targetRow[5] = sourceRow[1];
            targetRow[6] = sourceRow[2];
            targetRow[7] = sourceRow[12];
        }
    }
}
