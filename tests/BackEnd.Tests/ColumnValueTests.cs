/*
 * Round-trips values through WireWriter and WireReader over a MemoryStream, both built on one
 * UTF-8 ServerEncoding, to check column decoding, parameter encoding and the partial fetch of long
 * data. Each test writes the bytes one side of the protocol would send, rewinds through Reader,
 * and decodes them with the production classes. Each test then checks that the reader stopped
 * exactly at the stream's end, so no decoder read too few or too many bytes. Writer must be used
 * before Reader on the same stream, because Reader resets Position to 0 before handing the stream
 * over.
 */
using System;
using System.IO;
using System.Text;
using App.Core;
using App.Encryption;
using App.Resources;
using App.Security;
using BriveNia.SuiteAnalyticsConnect;
using ConnectionPooling;
using Xunit;

namespace BackEnd.Tests
{
    public class ColumnValueTests
    {
        /// <summary>
        /// UTF8Encoding(false) emits no byte-order mark, so a string encodes to its UTF-8 bytes
        /// alone; é takes two bytes, yet the VARCHAR column must still give back a five-character
        /// string.
        /// </summary>
        private static readonly ServerEncoding Utf8 = new ServerEncoding("UTF-8", new UTF8Encoding(false));
        /// <summary>
        /// A leap-day timestamp with 1234567 extra ticks, so the full seven-digit fraction of a
        /// second has to survive encoding; the TIMESTAMP column is declared with 7 as its last
        /// argument.
        /// </summary>
        private static readonly DateTime Stamp = new DateTime(2024, 2, 29, 13, 45, 59).AddTicks(1234567);

        /// <summary>
        /// Binds a fresh writer to the stream, and each write goes at the stream's current
        /// position.
        /// </summary>
        private static WireWriter Writer(MemoryStream stream)
        {
            var writer = new WireWriter(Utf8);
            writer.SetStream(stream);
            return writer;
        }

        private static WireReader Reader(MemoryStream stream)
        {
            // Rewinds first, because writing leaves Position at the end, and a reader starting
            // there would find no data.
            stream.Position = 0;
            var reader = new WireReader(Utf8);
            reader.SetStream(stream);
            return reader;
        }

        [Fact]
        public void RowOfEachWireTypeDecodesToClrValuesAndNullRowToDBNull()
        {
            // Thirteen columns numbered from 1, one per wire type; expected below holds their
            // decoded CLR values in the same order, so index i matches column i+1.
            var columns = new ColumnCollection(null, new ColumnDescriptorCollection[0]);
            columns.Add(new ValueColumn(columns, 1, ICredential.kRSRVC_TYPE_BIT, 1, 1, 0));
            columns.Add(new ValueColumn(columns, 2, ICredential.kRSRVC_TYPE_SMALLINT, 2, 5, 0));
            columns.Add(new ValueColumn(columns, 3, ICredential.kRSRVC_TYPE_INTEGER, 4, 10, 0));
            // A CHAR column of length 3: the row carries "abcdef" but the expected value is "abc",
            // so the bounded string column cuts the value to its declared length.
            columns.Add(new BoundedStringColumn(columns, 4, ICredential.kRSRVC_TYPE_CHAR, 3, 3, 0, Utf8));
            columns.Add(new UnboundedStringColumn(columns, 5, ICredential.kRSRVC_TYPE_VARCHAR, 20, 20, 0, Utf8));
            columns.Add(new ValueColumn(columns, 6, ICredential.kRSRVC_TYPE_BINARY, 3, 3, 0));
            columns.Add(new ValueColumn(columns, 7, ICredential.kRSRVC_TYPE_REAL, 4, 7, 0));
            columns.Add(new ValueColumn(columns, 8, ICredential.kRSRVC_TYPE_DOUBLE, 8, 15, 0));
            columns.Add(new ValueColumn(columns, 9, ICredential.kRSRVC_TYPE_DATE, 6, 10, 0));
            columns.Add(new ValueColumn(columns, 10, ICredential.kRSRVC_TYPE_TIME, 6, 8, 0));
            columns.Add(new ValueColumn(columns, 11, ICredential.kRSRVC_TYPE_TIMESTAMP, 16, 23, 7));
            columns.Add(new DecimalAccessor(columns, 12, ICredential.kRSRVC_TYPE_DECIMAL, 10, 10, 2));
            columns.Add(new Int64Accessor(columns, 13, ICredential.kRSRVC_TYPE_BIGINT, 19, 19, 0));
            // The exact CLR types matter, such as (short)-7 and 9000000000L: Assert.Equal on boxed
            // objects compares type as well as value, so a boxed int -7 would not match a short
            // column.
            object[] expected = { true, (short)-7, 123456, "abc", "h\u00e9llo", new byte[] { 1, 2, 3 }, 1.5f, -2.25d,
                new DateTime(2024, 2, 29), new TimeSpan(23, 59, 58), Stamp, -123.45m, 9000000000L };

            // Row-major, an indicator before each value; row 2 is all NULL.
            var stream = new MemoryStream();
            var w = Writer(stream);
            SspIndicator ok = SspIndicator.kSSP_INDICATOR_OK;
            w.WriteIndicator(ok); w.WriteByte(1);
            w.WriteIndicator(ok); w.WriteShort(-7);
            w.WriteIndicator(ok); w.WriteInt(123456);
            w.WriteIndicator(ok); w.WriteString("abcdef");
            w.WriteIndicator(ok); w.WriteString("h\u00e9llo");
            w.WriteIndicator(ok); w.WriteBytes(new byte[] { 1, 2, 3 });
            w.WriteIndicator(ok); w.WriteFloat(1.5f);
            w.WriteIndicator(ok); w.WriteDouble(-2.25d);
            w.WriteIndicator(ok); w.WriteDate(new DateTime(2024, 2, 29));
            w.WriteIndicator(ok); w.WriteTimeSpan(new TimeSpan(23, 59, 58));
            w.WriteIndicator(ok); w.WriteTimestamp(Stamp);
            w.WriteIndicator(ok); w.WriteDecimal(-123.45m);
            // The BIGINT value is written with WriteDecimal, and Int64Accessor still has to return
            // it as a long.
            w.WriteIndicator(ok); w.WriteDecimal(9000000000L);
            // Row 2 has only a NULL indicator for each column, with no value bytes after it.
            for (int i = 0; i < columns.Count; i++)
            {
                w.WriteIndicator(SspIndicator.kSSP_INDICATOR_NULL);
            }

            WireReader reader = Reader(stream);
            // Decodes both rows in one call; the first row is current afterwards, and the first
            // loop reads it before SetCurrentRow(1) moves to the NULL row.
            columns.readNormalVariables(reader, 2);

            // A decoder that consumed the wrong byte count for its type would shift every later
            // column, and the final position would no longer equal the stream length.
            Assert.Equal(stream.Length, reader.GetPosition());
            for (int i = 0; i < expected.Length; i++)
            {
                Assert.Equal(expected[i], columns.GetColumn(i).GetData().GetObject());
            }
            columns.SetCurrentRow(1);
            for (int i = 0; i < expected.Length; i++)
            {
                // Assert.Same requires NULL to come back as the DBNull.Value singleton, not as
                // null or a default value.
                Assert.Same(DBNull.Value, columns.GetColumn(i).GetData().GetObject());
            }
        }

        [Fact]
        public void ParametersEncodeDescriptorsAndValuesTheServerReadsBack()
        {
            // Types come from AddWithValue inference, except "date", which is set explicitly to
            // Date; left to inference, a DateTime becomes TimeStamp, as CommandRulesTests expects.
            var collection = new OpenAccessParameterCollection();
            collection.AddWithValue("bit", true);
            collection.AddWithValue("tiny", (byte)7);
            collection.AddWithValue("small", (short)-2);
            collection.AddWithValue("int", 123456);
            collection.AddWithValue("big", 9000000000L);
            collection.AddWithValue("real", 1.5f);
            collection.AddWithValue("double", -2.25d);
            collection.AddWithValue("dec", -123.45m);
            collection.AddWithValue("text", "h\u00e9llo");
            collection.AddWithValue("bin", new byte[] { 1, 2, 3 });
            collection.AddWithValue("time", new TimeSpan(23, 59, 58));
            collection.AddWithValue("stamp", Stamp);
            collection.Add("date", OpenAccessDbType.Date).Value = new DateTime(2024, 2, 29);
            collection.AddWithValue("null", DBNull.Value);
            OpenAccessParameter[] parameters = collection.GetParameterArray(collection.Count);
            // The wire type expected for each parameter, in order: bit goes as INT8, byte and
            // short both as INT16, long as BCD like decimal, and DBNull as CHAR.
            SspDataType[] wireTypes = { SspDataType.kSSP_TYPE_INT8, SspDataType.kSSP_TYPE_INT16, SspDataType.kSSP_TYPE_INT16,
                SspDataType.kSSP_TYPE_INT32, SspDataType.kSSP_TYPE_BCD, SspDataType.kSSP_TYPE_REAL, SspDataType.kSSP_TYPE_FLOAT,
                SspDataType.kSSP_TYPE_BCD, SspDataType.kSSP_TYPE_CHAR, SspDataType.kSSP_TYPE_BINARY, SspDataType.kSSP_TYPE_TIME,
                SspDataType.kSSP_TYPE_TIMESTAMP, SspDataType.kSSP_TYPE_DATE, SspDataType.kSSP_TYPE_CHAR };
            // Values come back changed where the wire form widens them: the byte 7 returns as
            // short 7, and DBNull returns as null, because the loop below maps a NULL indicator to
            // null instead of decoding a value.
            object[] expected = { true, (short)7, (short)-2, 123456, 9000000000L, 1.5f, -2.25d, -123.45m, "h\u00e9llo",
                new byte[] { 1, 2, 3 }, new TimeSpan(23, 59, 58), Stamp, new DateTime(2024, 2, 29), null };

            // As the command sends them: EXTENDEDDEFINE descriptors, then EXEC values.
            var stream = new MemoryStream();
            WireWriter writer = Writer(stream);
            OpenAccessParameterCollection.WriteTypeDescriptors(parameters, writer);
            // All descriptors are written before any value, and the reader below follows that
            // order: every descriptor first, then one indicator and value per parameter.
            OpenAccessParameterCollection.WriteInputValues(parameters, writer, -1);

            // Read back the way the stand-in server does (Dispatcher ExtendedDefine / ReadValues).
            WireReader reader = Reader(stream);
            var sqlTypes = new ICredential[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                // Each descriptor holds a 1-based position, the wire type, the SQL type id as a
                // signed byte, and the bind kind INPUT, followed by three compact ints around an
                // empty string that are skipped without checks.
                Assert.Equal(i + 1, reader.ReadCompactInt());
                Assert.Equal(wireTypes[i], (SspDataType)reader.ReadByte());
                // The SQL type id is kept because ReadValue takes both it and the wire type; for
                // example, the INT8 of the bit parameter must decode to the bool true.
                sqlTypes[i] = (ICredential)reader.ReadSByte();
                Assert.Equal((int)SspBindKind.kSSP_KIND_INPUT, reader.ReadByte());
                reader.ReadCompactInt();
                Assert.Equal("", reader.ReadString());
                reader.ReadCompactInt();
                reader.ReadCompactInt();
            }
            for (int i = 0; i < parameters.Length; i++)
            {
                SspIndicator indicator = reader.ReadIndicator();
                object value = indicator == SspIndicator.kSSP_INDICATOR_NULL ? null
                    : ProviderBase.ReadValue(reader, wireTypes[i], sqlTypes[i]).GetObject();
                Assert.Equal(expected[i], value);
            }
            Assert.Equal(stream.Length, reader.GetPosition());
        }

        /// <summary>
        /// A minimal statement-kind request context whose Reference, 9, is the value the encoded
        /// partial fetch must carry; its Process does nothing.
        /// </summary>
        private sealed class StatementContext : RequestBase
        {
            internal StatementContext() : base(ReferenceKind.kSSP_REFNUM_STMT)
            {
                Reference = 9;
            }

            internal override void Process(ErrorsHandler errors)
            {
            }
        }

        [Fact]
        public void LongColumnIsFetchedInChunksThroughPartialFetch()
        {
            // A long binary column at index 3, built with zero lengths; the encoded request
            // reports that index and BINARY as its wire type.
            var column = new LongDataColumn(null, 3, ICredential.kRSRVC_TYPE_LONGVARBINARY, 0, 0, 0);
            var request = new PartialFetchRequest(column, new StatementContext());
            var stream = new MemoryStream();
            request.sos = Writer(stream);
            // The 8-byte buffer makes the request ask for 8 bytes, and the 3 set by
            // setOffsetAtServer is the last compact int read back below.
            request.setData(new byte[8], 0, 8);
            request.setOffsetAtServer(3);
            request.encode();
            WireReader reader = Reader(stream);
            Assert.Equal((uint)SspFunction.kSSP_FUNC_PARTIALFETCH, reader.ReadUInt32());
            // The second header word equals the byte count that follows the two 4-byte header
            // fields, so it is the stream length minus 8.
            Assert.Equal(stream.Length - 8, reader.ReadInt());
            Assert.Equal(9, reader.ReadReference());
            Assert.Equal(3, reader.ReadCompactInt());
            Assert.Equal((int)SspDataType.kSSP_TYPE_BINARY, reader.ReadByte());
            Assert.Equal(8, reader.ReadCompactInt());
            Assert.Equal("", reader.ReadString());
            Assert.Equal(3, reader.ReadCompactInt());

            // Replies: total length 5 with the first 3 bytes, then the last 2 with OK, then NULL.
            byte[] data = new byte[5];
            var replies = new MemoryStream();
            WireWriter w = Writer(replies);
            // Each reply is a leading int, the indicator, the returned bytes with their count, and
            // a compact trailer; the NULL reply carries no bytes.
            w.WriteInt(11); w.WriteInt(5); w.WriteCountedBytes(new byte[] { 1, 2, 3 }, 0, 3); w.WriteCompact(0xCC);
            w.WriteInt(10); w.WriteInt(0); w.WriteCountedBytes(new byte[] { 4, 5 }, 0, 2); w.WriteCompact(0xCC);
            w.WriteInt(4); w.WriteInt(-1); w.WriteCompact(0xCC);
            WireReader input = Reader(replies);
            // The second fetch starts at offset 3, so its 2 bytes land after the first 3 in the
            // shared buffer: bytes 0..2, then 3..4, giving 1,2,3,4,5.
            int[] offsets = { 0, 3, 0 };
            int[] lengths = { 3, 2, 0 };
            // The first indicator is the total length 5, larger than the 3 bytes that chunk
            // returns; the NULL reply returns length 0.
            int[] indicators = { 5, 0, -1 };
            for (int i = 0; i < 3; i++)
            {
                var fetch = new PartialFetchRequest(column, null);
                fetch.sis = input;
                // Capacity is what remains of the buffer past the offset: 5, then 2, then 5.
                fetch.setData(data, offsets[i], data.Length - offsets[i]);
                fetch.decode();
                Assert.Equal(lengths[i], fetch.getLengthReturned());
                Assert.Equal(indicators[i], fetch.getIndicator().IndicatorValue());
            }
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, data);
            // Proves that decode read each reply fully, trailer included, and stopped at the end
            // of the last one.
            Assert.Equal(replies.Length, input.GetPosition());
        }
    }
}
