/*
 * Round-trips about 100 KB of text and bytes through the PostgreSQL server given by the shared
 * fixture. It covers parameters written inline or streamed, chunked reads with GetChars and
 * GetBytes alongside whole reads, several rows holding long, empty and null values, and a
 * large-object column. Each test creates its own tables and drops them at the end. All tests are
 * in the "server" collection, so xUnit runs them one after another against one server.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BriveNia.SuiteAnalyticsConnect;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("server")]
    public class LongDataTests
    {
        /// <summary>
        /// This is the buffer size for chunked reads. The data spans many chunks, so every loop
        /// crosses chunk boundaries many times.
        /// </summary>
        private const int Chunk = 4096;
        private readonly StandInServer server_;

        /// <summary>
        /// xUnit injects the shared server fixture through the "server" collection.
        /// </summary>
        public LongDataTests(StandInServer server)
        {
            server_ = server;
        }

        private static void Run(OpenAccessConnection connection, string sql)
        {
            using (OpenAccessCommand command = new OpenAccessCommand(sql, connection))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Builds text past 100 * 1024 chars from numbered lines that contain non-ASCII letters.
        /// Its UTF-8 byte length is therefore larger than its char length, which exposes any mix-up
        /// between char and byte offsets.
        /// </summary>
        private static string LongText()
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; text.Length < 100 * 1024; i++)
            {
                text.Append("line ").Append(i).Append(" äöü;");
            }
            return text.ToString();
        }

        private static byte[] LongBytes()
        {
            // The size is 100 * 1024 + 7 = 102407 bytes: 25 full chunks of 4096 and a final
            // GetBytes call that returns only 7. Seed 11 makes the bytes the same on every run.
            byte[] data = new byte[100 * 1024 + 7];
            new Random(11).NextBytes(data);
            return data;
        }

        private static string Md5(byte[] data)
        {
            // Lowercase hex matches the form PostgreSQL's md5() returns.
            return Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();
        }

        // Inferred types go inline with a long descriptor; declared long types are streamed (PARTIALBIND).
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LongTextAndBytesWrittenAsParametersAreReadBackInChunksAndWhole(bool declaredLong)
        {
            string text = LongText();
            byte[] data = LongBytes();
            using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString()))
            {
                connection.Open();
                Run(connection, "DROP TABLE IF EXISTS ld_long");
                Run(connection, "CREATE TABLE ld_long (id int, t text, b bytea)");
                using (OpenAccessCommand insert = new OpenAccessCommand("INSERT INTO ld_long VALUES (1, ?, ?)", connection))
                {
                    // With declaredLong the types LVarChar and LVarBinary are set explicitly;
                    // otherwise the type is inferred from the value.
                    insert.Parameters.Add(declaredLong ? new OpenAccessParameter("t", OpenAccessDbType.LVarChar) { Value = text } : new OpenAccessParameter("t", text));
                    insert.Parameters.Add(declaredLong ? new OpenAccessParameter("b", OpenAccessDbType.LVarBinary) { Value = data } : new OpenAccessParameter("b", data));
                    Assert.Equal(1, insert.ExecuteNonQuery());
                }
                // PostgreSQL itself confirms what arrived.
                using (OpenAccessCommand check = new OpenAccessCommand("SELECT (md5(t) || md5(b))::varchar(64) FROM ld_long", connection))
                {
                    // The server hashes the text as UTF-8, so the expected hash is taken over the
                    // UTF-8 bytes. The cast to varchar(64) holds the two 32-character hashes
                    // joined together.
                    Assert.Equal(Md5(Encoding.UTF8.GetBytes(text)) + Md5(data), check.ExecuteScalar());
                }
                using (OpenAccessCommand select = new OpenAccessCommand("SELECT t, b FROM ld_long WHERE id = 1", connection))
                using (OpenAccessDataReader reader = (OpenAccessDataReader)select.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    // A null buffer asks for the total length in chars and copies nothing.
                    Assert.Equal(text.Length, reader.GetChars(0, 0, null, 0, 0));
                    StringBuilder chars = new StringBuilder();
                    char[] charBuffer = new char[Chunk];
                    long read;
                    // Each call copies up to Chunk chars starting at offset, and the loop ends
                    // when a call past the end returns 0.
                    for (long offset = 0; (read = reader.GetChars(0, offset, charBuffer, 0, Chunk)) > 0; offset += read)
                    {
                        chars.Append(charBuffer, 0, (int)read);
                    }
                    Assert.Equal(text, chars.ToString());
                    // The same length query for bytes gives 102407.
                    Assert.Equal(data.Length, reader.GetBytes(1, 0, null, 0, 0));
                    MemoryStream bytes = new MemoryStream();
                    byte[] byteBuffer = new byte[Chunk];
                    for (long offset = 0; (read = reader.GetBytes(1, offset, byteBuffer, 0, Chunk)) > 0; offset += read)
                    {
                        bytes.Write(byteBuffer, 0, (int)read);
                    }
                    Assert.Equal(data, bytes.ToArray());
                    // After the chunked reads, reading the same columns whole must still return
                    // the full values, so chunked access must leave the data available.
                    Assert.Equal(text, reader.GetString(0));
                    Assert.Equal(data, (byte[])reader.GetValue(1));
                    Assert.False(reader.Read());
                }
                Run(connection, "DROP TABLE ld_long");
            }
        }

        // Long values are fetched per row: each row's own value, an empty one and a null come back as written.
        [Fact]
        public void LongColumnsOfSeveralRowsKeepEachRowsValueEmptyAndNull()
        {
            using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString()))
            {
                connection.Open();
                Run(connection, "DROP TABLE IF EXISTS ld_rows");
                Run(connection, "CREATE TABLE ld_rows (id int, t text, b bytea)");
                // Rows 1 and 4 hold 50000 and 70000 characters and bytes, row 2 holds empty values
                // and row 3 holds nulls. decode(repeat('01', n), 'hex') yields n bytes of 0x01.
                Run(connection, "INSERT INTO ld_rows VALUES (1, repeat('a', 50000), decode(repeat('01', 50000), 'hex')), (2, '', ''::bytea), (3, NULL, NULL), (4, repeat('b', 70000), decode(repeat('02', 70000), 'hex'))");
                using (OpenAccessCommand select = new OpenAccessCommand("SELECT t, b FROM ld_rows ORDER BY id", connection))
                using (OpenAccessDataReader reader = (OpenAccessDataReader)select.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal(new string('a', 50000), reader.GetString(0));
                    // Only the length of row 1's bytes is requested, and the next Read must still
                    // move on cleanly.
                    Assert.Equal(50000, reader.GetBytes(1, 0, null, 0, 0));
                    Assert.True(reader.Read());
                    Assert.Equal("", reader.GetString(0));
                    // An empty bytea comes back as an empty array, not as DBNull.
                    Assert.Empty((byte[])reader.GetValue(1));
                    Assert.True(reader.Read());
                    Assert.True(reader.IsDBNull(0));
                    Assert.Equal(DBNull.Value, reader.GetValue(1));
                    Assert.True(reader.Read());
                    // The length query on the last row proves that the value belongs to that row
                    // and was not left over from row 1.
                    Assert.Equal(70000, reader.GetChars(0, 0, null, 0, 0));
                    Assert.Equal(Enumerable.Repeat((byte)2, 70000), (byte[])reader.GetValue(1));
                    Assert.False(reader.Read());
                }
                Run(connection, "DROP TABLE ld_rows");
            }
        }

        // A column of a domain named clob over oid is a large object: its text comes through GetLobData.
        [Fact]
        public void ClobColumnIsReadThroughTheLargeObjectCalls()
        {
            string text = LongText();
            using (OpenAccessConnection connection = new OpenAccessConnection(server_.ConnectionString()))
            {
                connection.Open();
                // A schema of its own lets the domain and table be dropped together with CASCADE
                // at the end.
                Run(connection, "DROP SCHEMA IF EXISTS ld_lob CASCADE");
                Run(connection, "CREATE SCHEMA ld_lob");
                Run(connection, "CREATE DOMAIN ld_lob.clob AS oid");
                Run(connection, "CREATE TABLE ld_lob.ld_clob (id int, c ld_lob.clob)");
                // convert_to turns the parameter into UTF-8 bytes, and lo_from_bytea stores them
                // as a new large object whose oid goes into the row.
                using (OpenAccessCommand insert = new OpenAccessCommand("INSERT INTO ld_lob.ld_clob VALUES (1, lo_from_bytea(0, convert_to(?, 'UTF8')))", connection))
                {
                    insert.Parameters.Add(new OpenAccessParameter("c", OpenAccessDbType.Clob) { Value = text });
                    Assert.Equal(1, insert.ExecuteNonQuery());
                }
                using (OpenAccessCommand select = new OpenAccessCommand("SELECT c FROM ld_lob.ld_clob", connection))
                using (OpenAccessDataReader reader = (OpenAccessDataReader)select.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal(text, reader.GetString(0));
                    char[] buffer = new char[Chunk];
                    // Reads chars 4096 to 8191. The call returns the count it copied, Chunk, and
                    // the chars must equal the same slice of the text.
                    Assert.Equal(Chunk, reader.GetChars(0, Chunk, buffer, 0, Chunk));
                    Assert.Equal(text.Substring(Chunk, Chunk), new string(buffer));
                }
                // lo_unlink frees the large object itself, because dropping the schema only
                // removes the oid stored in the row.
                Run(connection, "SELECT lo_unlink(c) FROM ld_lob.ld_clob");
                Run(connection, "DROP SCHEMA ld_lob CASCADE");
            }
        }
    }
}
