/*
 * Checks command and parameter rules that need no server: the OpenAccessDbType and DbType inferred
 * from a parameter's CLR value, rejection of unmapped values, the switch to long types past 8000
 * elements in the encoded type descriptor, and refusal to execute or prepare on an unopened
 * connection.
 */
using System;
using System.Data;
using System.IO;
using App.Core;
using App.Resources;
using BriveNia.SuiteAnalyticsConnect;
using Xunit;

namespace BackEnd.Tests
{
    public class CommandRulesTests
    {
        /// <summary>
        /// Mappings to note: ushort becomes Int and uint becomes Decimal, string becomes VarChar
        /// while reporting DbType.AnsiString, a DateTime becomes TimeStamp rather than Date, Guid
        /// goes as Binary, and DBNull falls back to NVarChar with DbType.String.
        /// </summary>
        public static TheoryData<object, OpenAccessDbType, DbType> InferredTypes => new TheoryData<object, OpenAccessDbType, DbType>
        {
            { 42, OpenAccessDbType.Int, DbType.Int32 },
            { 42L, OpenAccessDbType.BigInt, DbType.Int64 },
            { (short)4, OpenAccessDbType.SmallInt, DbType.Int16 },
            { (ushort)4, OpenAccessDbType.Int, DbType.Int32 },
            { 4u, OpenAccessDbType.Decimal, DbType.Decimal },
            { 1.5m, OpenAccessDbType.Decimal, DbType.Decimal },
            { 1.5d, OpenAccessDbType.Double, DbType.Double },
            { true, OpenAccessDbType.Bit, DbType.Boolean },
            { "abc", OpenAccessDbType.VarChar, DbType.AnsiString },
            { new byte[] { 1 }, OpenAccessDbType.VarBinary, DbType.Binary },
            { new DateTime(2024, 1, 2), OpenAccessDbType.TimeStamp, DbType.DateTime },
            { TimeSpan.FromHours(1), OpenAccessDbType.Time, DbType.Time },
            { Guid.Empty, OpenAccessDbType.Binary, DbType.Binary },
            { DBNull.Value, OpenAccessDbType.NVarChar, DbType.String },
        };

        [Theory]
        [MemberData(nameof(InferredTypes))]
        public void ParameterTypeIsInferredFromItsValue(object value, OpenAccessDbType expected, DbType expectedDbType)
        {
            // Each assertion builds its own parameter, so neither property's inference depends on
            // the other having been read first.
            Assert.Equal(expected, new OpenAccessParameter("p", value).OpenAccessDbType);
            Assert.Equal(expectedDbType, new OpenAccessParameter("p", value).DbType);
        }

        [Fact]
        public void ParameterOfUnmappedValueTypeIsRefused()
        {
            // A plain object matches no mapping, so getting its type must end in ArgumentException
            // rather than a default type.
            Assert.Throws<ArgumentException>(() => new OpenAccessParameter("p", new object()).OpenAccessDbType);
        }

        // The descriptor sent to the server names the long type once a string or byte[] exceeds 8000 elements.
        [Theory]
        [InlineData(false, 8000, OpenAccessDbType.VarChar)]
        [InlineData(false, 8001, OpenAccessDbType.LVarChar)]
        [InlineData(true, 8000, OpenAccessDbType.VarBinary)]
        [InlineData(true, 8001, OpenAccessDbType.LVarBinary)]
        public void LongStringOrBinaryValueIsDescribedAsTheLongType(bool binary, int length, OpenAccessDbType expected)
        {
            var parameter = new OpenAccessParameter("p", binary ? new byte[length] : (object)new string('x', length));
            var stream = new MemoryStream();
            // ASCII encoding is enough here, because only the descriptor's bytes are inspected.
            var writer = new WireWriter(ServerEncoding.AsciiEncoding);
            writer.SetStream(stream);
            // Only the descriptor is written; the type id sent for the value is all the assertion
            // needs.
            OpenAccessParameterCollection.WriteTypeDescriptors(new[] { parameter }, writer);
            // position (int32), wire type (byte), then the service type id
            Assert.Equal((byte)TypeConversion.ToServiceType(expected), stream.ToArray()[5]);
        }

        [Theory]
        [InlineData("ExecuteReader")]
        [InlineData("ExecuteNonQuery")]
        [InlineData("ExecuteScalar")]
        [InlineData("Prepare")]
        public void ExecutionOnAClosedConnectionIsRefused(string method)
        {
            // The connection is built without a connection string and never opened, so every
            // execution path, Prepare included, must refuse it with InvalidOperationException.
            var command = new OpenAccessCommand("SELECT 1", new OpenAccessConnection());
            Action run = method switch
            {
                "ExecuteReader" => () => command.ExecuteReader(),
                "ExecuteNonQuery" => () => command.ExecuteNonQuery(),
                "ExecuteScalar" => () => command.ExecuteScalar(),
                _ => command.Prepare,
            };
            Assert.Throws<InvalidOperationException>(run);
        }
    }
}
