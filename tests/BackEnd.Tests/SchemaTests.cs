/*
 * Exercises the provider's schema collections, connection properties and tracing against the
 * server fixture, opening a fresh connection in each test. Tests that need database objects call
 * CreateObjects, which first drops and then builds two tables linked by a foreign key, an index, a
 * view and a procedure. They remove these again in a finally block, so a failed assertion does not
 * leave objects behind for the next run. Most assertions read a schema table through Column, which
 * turns every cell into a string.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using BriveNia.SuiteAnalyticsConnect;
using Xunit;

namespace BackEnd.Tests
{
	/// <summary>
	/// Classes in the same xunit collection never run in parallel, and the constructor receives the
	/// fixture that collection shares.
	/// </summary>
	[Collection("server")]
	public class SchemaTests
	{
		private readonly StandInServer server_;

		public SchemaTests(StandInServer server)
		{
			server_ = server;
		}

		/// <summary>
		/// Statements run one command each, in the given order; the first one that fails throws and
		/// the rest are skipped.
		/// </summary>
		private static void Execute(OpenAccessConnection connection, params string[] statements)
		{
			foreach (string sql in statements)
			{
				using (OpenAccessCommand command = connection.CreateCommand())
				{
					command.CommandText = sql;
					command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Dropping first means leftovers from an interrupted run cannot make the CREATE statements
		/// fail; gs_parent is created before gs_child because the child's foreign key references
		/// it.
		/// </summary>
		private static void CreateObjects(OpenAccessConnection connection)
		{
			DropObjects(connection);
			Execute(connection,
				"CREATE TABLE gs_parent (id integer PRIMARY KEY, name varchar(20) NOT NULL, amount numeric(10,2))",
				"CREATE TABLE gs_child (cid integer PRIMARY KEY, pid integer CONSTRAINT gs_child_fk REFERENCES gs_parent(id), note varchar(40))",
				"CREATE INDEX gs_child_note ON gs_child(note)",
				"CREATE VIEW gs_view AS SELECT id, name FROM gs_parent",
				"CREATE PROCEDURE gs_proc(a integer, INOUT b varchar) LANGUAGE sql AS $$ SELECT b || a $$");
		}

		private static void DropObjects(OpenAccessConnection connection)
		{
			// The view is dropped before the table it selects from, and the child table before the
			// parent. gs_half is dropped here because the VS collections test creates it.
			Execute(connection, "DROP VIEW IF EXISTS gs_view", "DROP TABLE IF EXISTS gs_child", "DROP TABLE IF EXISTS gs_parent CASCADE", "DROP PROCEDURE IF EXISTS gs_proc(integer, varchar)", "DROP FUNCTION IF EXISTS gs_half(numeric)");
		}

		/// <summary>
		/// Convert.ToString turns DBNull into an empty string and booleans into "True" or "False",
		/// which is why the nullability and ordinal checks below compare strings.
		/// </summary>
		private static string[] Column(DataTable table, string name)
		{
			return table.Rows.Cast<DataRow>().Select(row => Convert.ToString(row[name])).ToArray();
		}

		[Fact]
		public void CollectionsRestrictionsAndDataSourceInformationComeFromTheResourceAndTheServer()
		{
			using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString()))
			{
				connection.Open();
				DataTable collections = connection.GetSchema();
				// Assert.Subset takes the superset first, so every listed name must be offered
				// while the server may offer further collections.
				Assert.Subset(Column(collections, "CollectionName").ToHashSet(), new[] { "DataSourceInformation", "Restrictions", "Tables", "Columns", "Procedures", "ForeignKeys", "VS.Tables" }.ToHashSet());
				DataRow tables = collections.Select("CollectionName = 'Tables'").Single();
				Assert.Equal(4, tables["NumberOfRestrictions"]);

				DataTable restrictions = connection.GetSchema(DbMetaDataCollectionNames.Restrictions);
				// Sorting by RestrictionNumber puts the names in restriction order.
				// CopyToDataTable throws if no Columns restriction rows exist.
				Assert.Equal(new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "COLUMN_NAME" }, Column(restrictions.Select("CollectionName = 'Columns'", "RestrictionNumber").CopyToDataTable(), "RestrictionName"));

				DataRow info = connection.GetSchema(DbMetaDataCollectionNames.DataSourceInformation).Rows[0];
				Assert.Equal(connection.ServerVersion, info[DbMetaDataColumnNames.DataSourceProductVersion]);
				Assert.Equal("127.0.0.1", info["Host"]);
				Assert.Equal("backend", info["DefaultSchema"]);
				// The verbatim string keeps the backslash, so the pattern matches a literal dot.
				Assert.Equal(@"\.", info[DbMetaDataColumnNames.CompositeIdentifierSeparatorPattern]);
				Assert.Equal(SupportedJoinOperators.Inner | SupportedJoinOperators.LeftOuter | SupportedJoinOperators.RightOuter | SupportedJoinOperators.FullOuter,
					(SupportedJoinOperators)(int)info[DbMetaDataColumnNames.SupportedJoinOperators]);
				Assert.Contains("SELECT", Column(connection.GetSchema(DbMetaDataCollectionNames.ReservedWords), "ReservedWord"));

				ArgumentException e = Assert.Throws<ArgumentException>(() => connection.GetSchema("gs_NoSuchCollection"));
				Assert.Contains("gs_NoSuchCollection", e.Message);
			}
		}

		[Fact]
		public void TablesColumnsAndProceduresListTheServersObjectsNarrowedByRestrictions()
		{
			using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString()))
			{
				connection.Open();
				CreateObjects(connection);
				try
				{
					// Restrictions are positional, and a null entry leaves that position
					// unfiltered. Here the schema is public and the name is matched with % as a
					// wildcard.
					DataTable tables = connection.GetSchema("Tables", new[] { null, "public", "gs_%" });
					// Sorting first means the order in which the server returns rows is not
					// asserted.
					Assert.Equal(new[] { "gs_child", "gs_parent", "gs_view" }, Column(tables, "TABLE_NAME").OrderBy(n => n));
					Assert.Equal("backend", tables.Rows[0]["TABLE_CATALOG"]);
					// The fourth restriction, the table type, drops gs_view from the otherwise
					// identical result.
					Assert.Equal(new[] { "gs_child", "gs_parent" }, Column(connection.GetSchema("Tables", new[] { null, null, "gs_%", "TABLE" }), "TABLE_NAME").OrderBy(n => n));

					DataTable columns = connection.GetSchema("Columns", new[] { null, null, "gs_parent" });
					Assert.Equal(new[] { "id", "name", "amount" }, Column(columns, "COLUMN_NAME"));
					Assert.Equal(new[] { "1", "2", "3" }, Column(columns, "ORDINAL_POSITION"));
					// id is a primary key and name is NOT NULL, so only amount is nullable.
					Assert.Equal(new[] { "False", "False", "True" }, Column(columns, "IS_NULLABLE"));
					Assert.Equal(20, columns.Rows[1]["CHARACTER_MAXIMUM_LENGTH"]);
					Assert.Equal(2, columns.Rows[2]["NUMERIC_SCALE"]);
					DataRow name = connection.GetSchema("Columns", new[] { null, null, "gs_parent", "name" }).Rows.Cast<DataRow>().Single();
					Assert.Equal(12, name["PROVIDER_DEFINED_TYPE"]);

					DataTable procedures = connection.GetSchema("Procedures", new[] { null, null, "gs_%" });
					Assert.Equal("gs_proc", procedures.Rows.Cast<DataRow>().Single()["PROCEDURE_NAME"]);
					// Restricting the schema to pg_catalog excludes gs_proc, which was created in
					// the default schema.
					Assert.Empty(connection.GetSchema("Procedures", new[] { null, "pg_catalog", "gs_%" }).Rows);
				}
				finally
				{
					DropObjects(connection);
				}
			}
		}

		[Fact]
		public void KeyIndexViewAndParameterCollectionsMapTheCatalogReplies()
		{
			using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString()))
			{
				connection.Open();
				CreateObjects(connection);
				try
				{
					Assert.Equal(new[] { "gs_view" }, Column(connection.GetSchema("Views", new[] { null, null, "gs_%" }), "TABLE_NAME"));

					DataRow key = connection.GetSchema("PrimaryKeys", new[] { null, null, "gs_parent" }).Rows.Cast<DataRow>().Single();
					Assert.Equal(new object[] { "id", 1, "gs_parent_pkey" }, new[] { key["COLUMN_NAME"], key["ORDINAL"], key["PK_NAME"] });

					// The ForeignKeys restriction matches the referenced table, so gs_parent
					// yields the child's key and gs_child yields none.
					DataRow foreign = connection.GetSchema("ForeignKeys", new[] { null, null, "gs_parent" }).Rows.Cast<DataRow>().Single();
					Assert.Equal(new object[] { "id", "gs_child", "pid", "gs_child_fk", "gs_parent_pkey" },
						new[] { foreign["PK_COLUMN_NAME"], foreign["FK_TABLE_NAME"], foreign["FK_COLUMN_NAME"], foreign["FK_NAME"], foreign["PK_NAME"] });
					Assert.Empty(connection.GetSchema("ForeignKeys", new[] { null, null, "gs_child" }).Rows);

					DataTable indexes = connection.GetSchema("Indexes", new[] { null, null, "gs_child" });
					// The index name and column are joined with a slash and then sorted, so both
					// indexes on gs_child are checked regardless of the order rows come back.
					Assert.Equal(new[] { "gs_child_note/note", "gs_child_pkey/cid" }, indexes.Rows.Cast<DataRow>().Select(r => r["INDEX_NAME"] + "/" + r["COLUMN_NAME"]).OrderBy(n => n));

					DataTable parameters = connection.GetSchema("ProcedureParameters", new[] { null, null, "gs_proc" });
					Assert.Equal(new[] { "a", "b" }, Column(parameters, "PARAMETER_NAME"));
					Assert.Equal(new[] { "1", "2" }, Column(parameters, "ORDINAL_POSITION"));
					// A fourth restriction narrows the result to a single parameter name.
					Assert.Equal("b", Column(connection.GetSchema("ProcedureParameters", new[] { null, null, "gs_proc", "b" }), "PARAMETER_NAME").Single());
				}
				finally
				{
					DropObjects(connection);
				}
			}
		}

		[Fact]
		public void VsCollectionsTakeTheirColumnsFromTheOdbcLayout()
		{
			using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString()))
			{
				connection.Open();
				CreateObjects(connection);
				try
				{
					// As CopyForeignKeyRow maps it, Table is the referencing table gs_child and
					// ReferencedTableName is gs_parent.
					DataRow foreign = connection.GetSchema("VS.ForeignKeys", new[] { null, null, "gs_parent" }).Rows.Cast<DataRow>().Single();
					Assert.Equal(new object[] { "public", "gs_child", "gs_child_fk", "gs_parent", "gs_parent_pkey" },
						new[] { foreign["Schema"], foreign["Table"], foreign["Name"], foreign["ReferencedTableName"], foreign["PrimaryKeyName"] });

					// Single() requires exactly one row, so the non-unique gs_child_note index
					// must not appear.
					DataRow unique = connection.GetSchema("VS.UniqueKeys", new[] { null, null, "gs_child" }).Rows.Cast<DataRow>().Single();
					Assert.Equal(new object[] { "public", "gs_child", "gs_child_pkey" }, new[] { unique["Schema"], unique["Table"], unique["Name"] });

					// Type is a string column filled from the procedure type position, so the
					// expected value is the string "1".
					Assert.Equal("1", connection.GetSchema("VS.Procedures", new[] { null, null, "gs_proc" }).Rows[0]["Type"]);

					DataTable parameters = connection.GetSchema("VS.Parameters", new[] { null, null, "gs_proc" });
					// The direction text comes from the mode switch, and NativeDataType is the
					// parsed type name rather than the server's spelling, which is Unknown for b.
					Assert.Equal(new[] { "a:INPUT:Int", "b:INOUT:Unknown" }, parameters.Rows.Cast<DataRow>().Select(r => r["Name"] + ":" + r["Direction"] + ":" + r["NativeDataType"]));

					// A numeric parameter's precision is its COLUMN_SIZE (28 when the type has no typmod), not its radix.
					Execute(connection, "CREATE FUNCTION gs_half(x numeric) RETURNS numeric LANGUAGE sql AS $$ SELECT x / 2 $$");
					// The predicate picks x out of any other rows reported for the function.
					DataRow numeric = connection.GetSchema("VS.Parameters", new[] { null, null, "gs_half" }).Rows.Cast<DataRow>().Single(r => "x".Equals(r["Name"]));
					// Decimal takes its precision from the source row. It is compared as a short
					// because the parameter collection declares Precision as Int16.
					Assert.Equal(new object[] { "Decimal", (short)28 }, new[] { numeric["NativeDataType"], numeric["Precision"] });
				}
				finally
				{
					DropObjects(connection);
				}
			}
		}

		[Fact]
		public void ChangeDatabaseAndTheConnectionProperties()
		{
			using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString("application id=gs_app;")))
			{
				Assert.Equal("127.0.0.1", connection.Host);
				// Setting ApplicationID before Open throws; after Open, the same setter succeeds.
				Assert.Throws<InvalidOperationException>(() => connection.ApplicationID = "gs_app");
				connection.Open();
				Assert.Equal("Default", connection.DataSource);
				Assert.Equal(server_.Port, connection.Port);
				Assert.Matches(@"^\d\d\.\d\d\.\d{4}$", connection.ServerVersion);
				connection.ApplicationID = "gs_other";
				using (OpenAccessCommand command = connection.CreateCommand())
				{
					// The command is created before ChangeDatabase, and each ExecuteScalar reports
					// the database that is current at execution time.
					command.CommandText = "SELECT current_database()";
					connection.ChangeDatabase("backend2");
					Assert.Equal("backend2", connection.Database);
					Assert.Equal("backend2", command.ExecuteScalar());
					connection.ChangeDatabase("backend");
					Assert.Equal("backend", connection.Database);
					Assert.Equal("backend", command.ExecuteScalar());
				}
				// A name made only of whitespace is rejected.
				Assert.Throws<ArgumentException>(() => connection.ChangeDatabase(" "));
			}
		}

		[Fact]
		public void EnableTraceAndTraceFileWriteTheTracedCalls()
		{
			// A fresh GUID in the name keeps repeated runs from sharing or overwriting a trace
			// file.
			string file = Path.Combine(Path.GetTempPath(), "gs_trace_" + Guid.NewGuid().ToString("N") + ".txt");
			try
			{
				using (OpenAccessConnection connection = server_.TracedConnection(file))
				{
					connection.Open();
					connection.GetSchema("Tables", new[] { null, null, "gs_none" });
				}
				string text = StandInServer.ReadTrace(file);
				Assert.Contains("Connection::Open ENTER", text);
				Assert.Contains("Connection::GetSchema ENTER", text);
				// Restriction values are traced in order, with null shown as <NULL> and strings in
				// quotes.
				Assert.Contains("<NULL>,<NULL>,\"gs_none\"", text);
				Assert.DoesNotContain("password=backend", text);
				// Clearing the private static writer means the next EnableTrace has to open
				// TraceFile again instead of reusing the writer from the first connection.
				typeof(global::ConnectionPooling.TraceLog).GetField("m_writer", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
				// This path treats the trace file itself as a directory, so creating it fails.
				// ThrowsAny also accepts exceptions derived from IOException.
				OpenAccessTrace.TraceFile = Path.Combine(file, "trace.txt");
				Assert.ThrowsAny<IOException>(() => OpenAccessTrace.EnableTrace = 1);
				// A connection must still open after enabling the trace has failed.
				using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString()))
				{
					connection.Open();
				}
			}
			finally
			{
				// Tracing is switched off before the file is deleted so later tests are not
				// traced.
				OpenAccessTrace.EnableTrace = 0;
				File.Delete(file);
			}
		}
	}
}
