/*
 * Checks OpenAccessDataReader against the server. It covers typed getters for common PostgreSQL
 * types and a row of nulls, the schema table with key information, and row counts from
 * ExecuteNonQuery with values from ExecuteScalar. It also walks NextResult over a batch that mixes
 * queries and an update. Each test creates its own table and drops it at the end.
 */
using System;
using System.Data;
using BriveNia.SuiteAnalyticsConnect;
using Xunit;

namespace BackEnd.Tests
{
	[Collection("server")]
	public class ReaderTests
	{
		private readonly StandInServer server_;

		public ReaderTests(StandInServer server)
		{
			server_ = server;
		}

		/// <summary>
		/// Returns the count from ExecuteNonQuery so tests can assert on it.
		/// </summary>
		private static int Run(OpenAccessConnection connection, string sql)
		{
			return new OpenAccessCommand(sql, connection).ExecuteNonQuery();
		}

		[Fact]
		public void ReadsEachCommonTypeAndNulls()
		{
			using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString()))
			{
				connection.Open();
				Run(connection, "DROP TABLE IF EXISTS rd_types");
				Run(connection, "CREATE TABLE rd_types (k int, i int, s smallint, b bigint, n numeric(10,2), r real, d double precision, vc varchar(20), c char(5), t text, dt date, tm time, ts timestamp, bo boolean, by bytea)");
				// The C# literal '\\x00ff10' reaches SQL as \x00ff10, the hex form of the three
				// bytes 0, 255 and 16.
				Run(connection, "INSERT INTO rd_types VALUES (1, -7, 300, 9000000000, -1234.56, 1.5, 2.25, 'abc', 'xy', 'long text', '2024-02-29', '13:45:10', '2024-02-29 13:45:10.5', true, '\\x00ff10'::bytea)");
				// Only k is set here, so every selected column of row 2 is NULL.
				Run(connection, "INSERT INTO rd_types (k) VALUES (2)");
				using (OpenAccessDataReader reader = new OpenAccessCommand("SELECT i, s, b, n, r, d, vc, c, t, dt, tm, ts, bo, by FROM rd_types ORDER BY k", connection).ExecuteReader())
				{
					Assert.True(reader.Read());
					Assert.Equal(-7, reader.GetInt32(0));
					Assert.Equal((short)300, reader.GetInt16(1));
					Assert.Equal(9000000000L, reader.GetInt64(2));
					Assert.Equal(-1234.56m, reader.GetDecimal(3));
					Assert.Equal(1.5f, reader.GetFloat(4));
					Assert.Equal(2.25, reader.GetDouble(5));
					Assert.Equal("abc", reader.GetString(6));
					// char(5) pads 'xy' with three trailing spaces.
					Assert.Equal("xy   ", reader.GetString(7));
					Assert.Equal("long text", reader.GetString(8));
					Assert.Equal(new DateTime(2024, 2, 29), reader.GetDateTime(9));
					// A time column comes back from GetValue as a TimeSpan.
					Assert.Equal(new TimeSpan(13, 45, 10), reader.GetValue(10));
					// The fractional .5 seconds appears as 500 milliseconds.
					Assert.Equal(new DateTime(2024, 2, 29, 13, 45, 10, 500), reader.GetDateTime(11));
					Assert.True(reader.GetBoolean(12));
					Assert.Equal(new byte[] { 0, 255, 16 }, (byte[])reader.GetValue(13));
					Assert.True(reader.Read());
					for (int i = 0; i < reader.FieldCount; i++)
					{
						// The column name is passed as the message, so a failure shows which
						// column was not null.
						Assert.True(reader.IsDBNull(i), reader.GetName(i));
						Assert.Equal(DBNull.Value, reader.GetValue(i));
					}
					Assert.False(reader.Read());
				}
				Run(connection, "DROP TABLE rd_types");
			}
		}

		[Fact]
		public void SchemaTableDescribesColumnsAndKeys()
		{
			using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString()))
			{
				connection.Open();
				Run(connection, "DROP TABLE IF EXISTS rd_keys");
				Run(connection, "CREATE TABLE rd_keys (id int PRIMARY KEY, name varchar(30) NOT NULL, price numeric(8,2), note text)");
				// KeyInfo asks for key and base-table details, which fill IsKey and BaseTableName.
				using (OpenAccessDataReader reader = new OpenAccessCommand("SELECT id, name, price, note FROM rd_keys", connection).ExecuteReader(CommandBehavior.KeyInfo))
				{
					DataTable schema = reader.GetSchemaTable();
					Assert.Equal(4, schema.Rows.Count);
					DataRow id = schema.Rows[0], name = schema.Rows[1], price = schema.Rows[2], note = schema.Rows[3];
					Assert.Equal("id", id["ColumnName"]);
					Assert.Equal(typeof(int), id["DataType"]);
					Assert.True((bool)id["IsKey"]);
					Assert.Equal("name", name["ColumnName"]);
					Assert.Equal(typeof(string), name["DataType"]);
					// ColumnSize is the declared varchar length, 30.
					Assert.Equal(30, name["ColumnSize"]);
					Assert.False((bool)name["IsKey"]);
					Assert.False((bool)name["AllowDBNull"]);
					Assert.Equal(typeof(decimal), price["DataType"]);
					Assert.Equal(8, Convert.ToInt32(price["NumericPrecision"]));
					Assert.Equal(2, Convert.ToInt32(price["NumericScale"]));
					// The text column is reported as long.
					Assert.True((bool)note["IsLong"]);
					Assert.Equal("rd_keys", id["BaseTableName"]);
				}
				Run(connection, "DROP TABLE rd_keys");
			}
		}

		[Fact]
		public void NonQueryCountsRowsAndScalarReturnsTheFirstValue()
		{
			using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString()))
			{
				connection.Open();
				Run(connection, "DROP TABLE IF EXISTS rd_counts");
				// DDL reports -1, not 0.
				Assert.Equal(-1, Run(connection, "CREATE TABLE rd_counts (id int, name varchar(10))"));
				Assert.Equal(3, Run(connection, "INSERT INTO rd_counts VALUES (1, 'a'), (2, 'b'), (3, 'c')"));
				Assert.Equal(2, Run(connection, "UPDATE rd_counts SET name = 'z' WHERE id >= 2"));
				Assert.Equal(0, Run(connection, "UPDATE rd_counts SET name = 'z' WHERE id > 9"));
				// The counts in a batch are summed: 1 row updated plus 2 rows deleted gives 3.
				Assert.Equal(3, Run(connection, "UPDATE rd_counts SET name = 'z' WHERE id = 3; DELETE FROM rd_counts WHERE id < 3"));
				// count(*) is a bigint, so the scalar comes back as a long.
				Assert.Equal(1L, new OpenAccessCommand("SELECT count(*) FROM rd_counts", connection).ExecuteScalar());
				Assert.Equal("z", new OpenAccessCommand("SELECT name FROM rd_counts ORDER BY id", connection).ExecuteScalar());
				// A query with no rows gives null, not DBNull.
				Assert.Null(new OpenAccessCommand("SELECT name FROM rd_counts WHERE id > 9", connection).ExecuteScalar());
				Run(connection, "DROP TABLE rd_counts");
			}
		}

		[Fact]
		public void NextResultPassesOverRowCountsAndAddsThemToRecordsAffected()
		{
			using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString()))
			{
				connection.Open();
				Run(connection, "DROP TABLE IF EXISTS rd_batch");
				Run(connection, "CREATE TABLE rd_batch (id int, name varchar(10))");
				Run(connection, "INSERT INTO rd_batch VALUES (1, 'a'), (2, 'b')");
				// The batch yields a query, a row count and then another query.
				using (OpenAccessDataReader reader = new OpenAccessCommand("SELECT id FROM rd_batch ORDER BY id; UPDATE rd_batch SET name = 'z'; SELECT name, id FROM rd_batch ORDER BY id", connection).ExecuteReader())
				{
					Assert.Equal("id", reader.GetName(0));
					Assert.True(reader.Read());
					Assert.Equal(1, reader.GetInt32(0));
					// RecordsAffected stays -1 while only a SELECT has run.
					Assert.Equal(-1, reader.RecordsAffected);
					Assert.True(reader.NextResult());
					// NextResult passes over the UPDATE's count and adds its 2 rows to
					// RecordsAffected.
					Assert.Equal(2, reader.RecordsAffected);
					// The result now current is the last select, with its two columns name and id.
					Assert.Equal(2, reader.GetSchemaTable().Rows.Count);
					Assert.True(reader.Read());
					Assert.Equal("z", reader.GetString(0));
					Assert.True(reader.Read());
					Assert.False(reader.Read());
					// Nothing follows the last select, so NextResult returns false.
					Assert.False(reader.NextResult());
				}
				Run(connection, "DROP TABLE rd_batch");
			}
		}
	}
}
