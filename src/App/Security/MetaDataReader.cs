/*
 * Answers schema requests by choosing a collection builder from the requested name, running it for
 * the connection and session, and returning the table it builds. It also fills the keyword table
 * and the one-row provider-information table from session properties. Each of the three entry
 * points casts the passed session to OpenAccessSession and stores it in the Session field before
 * reading from it, so the field holds the session of the most recent of these calls. Three small
 * converters turn raw integer properties into System.Data.Common enums: join operators from two
 * values, identifier case, and group-by behavior.
 */
using System.Data;
using System;
using System.Diagnostics.CodeAnalysis;

using System.Data.Common;
using BriveNia.SuiteAnalyticsConnect;
using String=System.String;
using cc=System.ComponentModel.Component;
using cd=System.Data.Common.DbConnection;
using cs=System.Data.Common.CatalogLocation;

using L=global::App.Resources.SchemaColumnNames;
using Object=System.Object;

namespace App.Security {
    ///<summary>
    ///Supplies the metadata collections, the reserved words and the provider information
    ///that ADO.NET needs to identify the features and capabilities of this provider.
    ///</summary>

    internal class MetaDataReader : global::ConnectionPooling.MetaDataCollectionBase {
        internal const string footprint = "$Revision$";
        /// <summary>
        /// Shared by the overrides here and replaced on each call. The cast that fills it throws
        /// InvalidCastException if a SessionBase of another type is passed.
        /// </summary>
        protected OpenAccessSession Session;

        /// <summary>
        /// Bit masks that ToJoinOperators tests against the outer-join capability property; the
        /// inner-join mask is 32, that is 0x20.
        /// </summary>
        const int SQL_OJ_LEFT = 0x1;
        const int SQL_OJ_RIGHT = 0x2;
        const int SQL_OJ_FULL = 0x4;
        const int SQL_OJ_INNER = 32;

        internal MetaDataReader (string connectionString) : base(connectionString) {
        }

        protected override System.Data.DataTable ReadCollection(String collection,
                                                  String[] restrictions,
                                                  System.Data.Common.DbConnection connection, 
                                                  global::ConnectionPooling.SessionBase Session) {

            SchemaCollectionBase factory=null;
            System.Data.DataTable dt = null;

            // The session is stored before the name is matched, so the field is updated even when
            // the name is unknown and the call then throws.
            this.Session = (OpenAccessSession)Session;
            // Names are compared case-insensitively with the invariant culture, so "columns" and
            // "COLUMNS" pick the same builder, and the first matching branch wins.
            if (String.Equals(OpenAccessMetaDataCollectionNames.Columns, collection, StringComparison.InvariantCultureIgnoreCase)) {
                factory = new global::App.Encryption.ColumnsCollectionBase();
            }
            else if (String.Equals(OpenAccessMetaDataCollectionNames.Procedures, collection, StringComparison.InvariantCultureIgnoreCase)) {
                factory = new global::App.Encryption.ProceduresCollectionBase();
            }
            else if (String.Equals(OpenAccessMetaDataCollectionNames.PrimaryKeys, collection, StringComparison.InvariantCultureIgnoreCase)) {
                factory = new global::App.Encryption.PrimaryKeysCollectionBase();
            }
            else if (String.Equals(OpenAccessMetaDataCollectionNames.Tables, collection, StringComparison.InvariantCultureIgnoreCase)) {
                factory = new global::App.Encryption.TablesCollectionBase();
            }
            else if (String.Equals(OpenAccessMetaDataCollectionNames.ProcedureParameters, collection, StringComparison.InvariantCultureIgnoreCase)) {
                factory = new global::App.Encryption.ProcedureParametersCollectionBase();
            }
            else if (String.Equals(OpenAccessMetaDataCollectionNames.TablePrivileges, collection, StringComparison.InvariantCultureIgnoreCase)) {
                factory = new global::App.Encryption.TablePrivilegesCollectionBase();
            }
            else if (String.Equals(OpenAccessMetaDataCollectionNames.Indexes, collection, StringComparison.InvariantCultureIgnoreCase)) {
                factory = new global::App.Encryption.IndexesCollectionBase();
            }
            else if (String.Equals(OpenAccessMetaDataCollectionNames.ForeignKeys, collection, StringComparison.InvariantCultureIgnoreCase)) {
                factory = new global::App.Encryption.ForeignKeysCollectionBase();
            }
            else if (String.Equals(OpenAccessMetaDataCollectionNames.Views, collection, StringComparison.InvariantCultureIgnoreCase)) {
                factory = new global::App.Encryption.ViewsCollectionBase();
            }
            else if (String.Equals(OpenAccessMetaDataCollectionNames.Schemata, collection, StringComparison.InvariantCultureIgnoreCase)) {
                factory = new global::App.Encryption.SchemataCollectionBase();
            }
            else if (String.Equals(OpenAccessMetaDataCollectionNames.Catalogs, collection, StringComparison.InvariantCultureIgnoreCase)) {
                factory = new global::App.Encryption.CatalogsCollectionBase();
            }
            else if (String.Equals(OpenAccessMetaDataCollectionNames.VsTables, collection, StringComparison.InvariantCultureIgnoreCase)) {
                // Most of the Vs collections use the derived builders of the AbortSpdu and
                // ListCounting namespaces, which define their own column layouts; VsColumns and
                // VsIndexes use the base builders directly.
                factory = new global::AbortSpdu.TablesCollection();
            }
            else if (String.Equals(OpenAccessMetaDataCollectionNames.VsColumns, collection, StringComparison.InvariantCultureIgnoreCase)) {
                factory = new global::App.Encryption.VsColumnsCollectionBase();
            }
            else if (String.Equals(OpenAccessMetaDataCollectionNames.VsIndexes, collection, StringComparison.InvariantCultureIgnoreCase)) {
                factory = new global::App.Encryption.VsIndexesCollectionBase();
            }
            else if (String.Equals(OpenAccessMetaDataCollectionNames.VsViews, collection, StringComparison.InvariantCultureIgnoreCase)) {
                factory = new global::ListCounting.ViewsCollection();
            }
            else if (String.Equals(OpenAccessMetaDataCollectionNames.VsProcedures, collection, StringComparison.InvariantCultureIgnoreCase)) {
                factory = new global::AbortSpdu.ProceduresCollection();
            }
            else if (String.Equals(OpenAccessMetaDataCollectionNames.VsParameters, collection, StringComparison.InvariantCultureIgnoreCase)) {
                factory = new global::AbortSpdu.ProcedureParametersCollection();
            }
            else if (String.Equals(OpenAccessMetaDataCollectionNames.VsUniqueKeys, collection, StringComparison.InvariantCultureIgnoreCase)) {
                factory = new global::AbortSpdu.UniqueKeysCollection();
            }
            else if (String.Equals(OpenAccessMetaDataCollectionNames.VsForeignKeys, collection, StringComparison.InvariantCultureIgnoreCase)) {
                factory = new global::AbortSpdu.ForeignKeysCollection();
            }
            else {
                // Any name not listed above ends here, before a builder is created, so nothing
                // needs disposing.
                throw global::ConnectionPooling.ExceptionFactory.CreateUndefinedCollection(collection);
            }

            // Initialize must run before BuildSchema. It passes the builder the restriction values
            // together with the inherited m_restrictionsTable. The finally block disposes the
            // builder even when either call throws, and in that case no table is returned.
            try {
                factory.Initialize(collection, restrictions, connection, Session , m_restrictionsTable);
                dt = factory.BuildSchema() ;
            }
            finally {
                factory.Dispose();
            }
            return dt;
        }

        /// <summary>
        /// Turns the session's comma-separated keyword property into one row per entry, stored in
        /// the ReservedWord column.
        /// </summary>
        protected override void FillKeywords(System.Data.DataTable dataTypeTable, global::ConnectionPooling.SessionBase Session)
        {
            this.Session = (OpenAccessSession)Session;

			string[] reservedWords;
			// The split does not trim, so "SELECT, FROM" gives "SELECT" and " FROM", and two
			// adjacent commas give an empty entry that also becomes a row. A null property reaches
			// Split and throws NullReferenceException.
			reservedWords = ((string)this.Session.GetProperty(global::App.Core.ConnectionPropertyId.kRSRVC_PID_KEYWORDS, global::App.Resources.ValueKind.String)).Split(',');

			foreach( string reservedWord in reservedWords)
			{
			    DataRow row = dataTypeTable.NewRow();
				row[L.ReservedWord] = reservedWord;
				dataTypeTable.Rows.Add(row);
			}
			// Accepting changes marks the new rows as Unchanged, so the table no longer reports
			// them as pending additions.
			dataTypeTable.AcceptChanges();

        }

        /// <summary>
        /// Lets the base fill the provider-information table first, then overwrites cells of its
        /// first row with values read from the session. The whole update runs under a lock on the
        /// session's options object, so two callers that share that object cannot interleave their
        /// writes.
        /// </summary>
        protected override void FillProviderInfo(System.Data.DataTable dataTypeTable, global::ConnectionPooling.SessionBase Session)
        {
            lock (Session.GetOptions())
            {
                base.FillProviderInfo(dataTypeTable, Session);

                this.Session = (OpenAccessSession)Session;

				// Row 0 must exist after the base call; with an empty table, Rows[0] throws
				// IndexOutOfRangeException.
				dataTypeTable.Rows[0][L.Host] = this.Session.GetHost();
				// The separator is prefixed with a backslash to escape it in a regular expression,
				// so a separator of . gives the pattern \. which matches only a literal dot.
				dataTypeTable.Rows[0][L.CompositeIdentifierSeparatorPattern] = @"\" + this.Session.GetProperty(global::App.Core.ConnectionPropertyId.kRSRVC_PID_CATALOG_NAME_SEPARATOR, global::App.Resources.ValueKind.String);
				// GetProperty returns object, so this cast needs a boxed Int32. The result is then
				// boxed again to pass to ToGroupByBehavior, which unboxes it once more.
				dataTypeTable.Rows[0][L.GroupByBehavior] = ToGroupByBehavior((int)this.Session.GetProperty(global::App.Core.ConnectionPropertyId.kRSRVC_PID_GROUP_BY, global::App.Resources.ValueKind.Integer));
				dataTypeTable.Rows[0][L.IdentifierCase]  = ToIdentifierCase((global::App.Core.IdentifierCase2)this.Session.GetProperty(global::App.Core.ConnectionPropertyId.kRSRVC_PID_IDENTIFIER_CASE, global::App.Resources.ValueKind.Integer));
				// This value is stored as the raw property value, unlike the neighbouring cells,
				// which go through a converter.
				dataTypeTable.Rows[0][L.OrderByColumnsInSelect] = this.Session.GetProperty(global::App.Core.ConnectionPropertyId.kRSRVC_PID_ORDER_BY_COLUMNS_IN_SELECT, global::App.Resources.ValueKind.Integer);
				dataTypeTable.Rows[0][L.QuotedIdentifierCase] = ToIdentifierCase((global::App.Core.IdentifierCase2)this.Session.GetProperty(global::App.Core.ConnectionPropertyId.kRSRVC_PID_QUOTED_IDENTIFIER_CASE, global::App.Resources.ValueKind.Integer));
				// Both values matter: a zero outer-join flag yields None whatever the capability
				// bits say.
				dataTypeTable.Rows[0][L.SupportedJoinOperators] = ToJoinOperators((int)this.Session.GetProperty(global::App.Core.ConnectionPropertyId.kRSRVC_PID_OUTER_JOINS, global::App.Resources.ValueKind.Integer), (int)this.Session.GetProperty(global::App.Core.ConnectionPropertyId.kRSRVC_PID_OJ_CAPABILITIES, global::App.Resources.ValueKind.Integer));
                // The session's user name is what fills the default schema cell.
                dataTypeTable.Rows[0][L.DefaultSchema] = this.Session.GetProperty(global::App.Core.ConnectionPropertyId.kRSRVC_PID_USER_NAME, global::App.Resources.ValueKind.String);
                // Accepts only this row's edits, leaving the state of any other rows as it was.
                dataTypeTable.Rows[0].AcceptChanges();
			}
        }
        
        /// <summary>
        /// For example, outerjoins 1 and capabilities 0x23 (1 + 2 + 32) give LeftOuter | RightOuter
        /// | Inner, and 0x04 alone gives FullOuter. Bits outside the four masks are ignored, and
        /// the result is returned boxed.
        /// </summary>
        private Object ToJoinOperators(int outerjoins, int outerjoinsCapabilities) 
        {
            System.Data.Common.SupportedJoinOperators joinOperators = System.Data.Common.SupportedJoinOperators.None;
            if (outerjoins == 0) 
                return joinOperators;

            if ((outerjoinsCapabilities & SQL_OJ_LEFT) == SQL_OJ_LEFT) {
                   joinOperators |= System.Data.Common.SupportedJoinOperators.LeftOuter;
            }

            if ((outerjoinsCapabilities & SQL_OJ_RIGHT) == SQL_OJ_RIGHT) {
                   joinOperators |= System.Data.Common.SupportedJoinOperators.RightOuter;
            }

            if ((outerjoinsCapabilities & SQL_OJ_FULL) == SQL_OJ_FULL) {
                   joinOperators |= System.Data.Common.SupportedJoinOperators.FullOuter;
            }

            if ((outerjoinsCapabilities & SQL_OJ_INNER) == SQL_OJ_INNER) {
                   joinOperators |= System.Data.Common.SupportedJoinOperators.Inner;
            }

        return joinOperators;
        }
        
        /// <summary>
        /// NONE maps to Unknown and SENSITIVE to Sensitive; MIXED and every other value, including
        /// values outside the enum, map to Insensitive.
        /// </summary>
        private Object ToIdentifierCase(global::App.Core.IdentifierCase2 Identifier)
        {
            switch (Identifier)
            {
                case global::App.Core.IdentifierCase2.kRSRVC_IC_NONE:
                    return System.Data.Common.IdentifierCase.Unknown;
                case global::App.Core.IdentifierCase2.kRSRVC_IC_SENSITIVE:
                    return System.Data.Common.IdentifierCase.Sensitive;
                case global::App.Core.IdentifierCase2.kRSRVC_IC_MIXED:
                default:
                    return System.Data.Common.IdentifierCase.Insensitive;
            }
        }

        /// <summary>
        /// Unboxes the argument as int, so anything other than a boxed Int32 throws. It then maps 0
        /// to NotSupported, 1 and 4 to ExactMatch, 2 to MustContainAll, 3 to Unrelated, and any
        /// other number to Unknown.
        /// </summary>
        private Object ToGroupByBehavior(Object Behavior)
        {
            switch ((int)Behavior)
            {
                case 0:
                    return System.Data.Common.GroupByBehavior.NotSupported;
                case 1:
                case 4:
                    return System.Data.Common.GroupByBehavior.ExactMatch;
                case 2:
                    return System.Data.Common.GroupByBehavior.MustContainAll;
                case 3:
                    return System.Data.Common.GroupByBehavior.Unrelated;
                default:
                    return System.Data.Common.GroupByBehavior.Unknown;
            }
        }

        /// <summary>
        /// Returns the base result unchanged, so row filtering here is exactly the inherited
        /// filtering.
        /// </summary>
        protected override bool ShouldIncludeRow(DataTable schemaTable, DataRow dataRow, global::ConnectionPooling.SessionBase Session) {
           return base.ShouldIncludeRow(schemaTable, dataRow, Session);
        }

        /// <summary>
        /// Also passes straight through, so column values are read exactly as the base class reads
        /// them.
        /// </summary>
        protected override Object GetColumnValue(DataColumn dataColumn, DataRow dataRow, DataTable schemaTable, global::ConnectionPooling.SessionBase Session)
        {
            return base.GetColumnValue(dataColumn, dataRow, schemaTable, Session);
        }
    }
}
