/*
 * Checks how driver errors are built and reported. Exceptions made from an ErrorCode carry a
 * number, a SQL state and a message prefixed with that number. Diagnostic records decoded from a
 * hand-written GETDIAGNOSTIC reply become errors or warnings, and whether they count as fatal
 * follows their SQL state. Every resource key the code looks up must resolve to non-empty text.
 * The diagnostic test writes the reply with WireWriter into a memory stream, rewinds it and gives
 * a WireReader over the same stream to GetDiagnosticsCall, so the written layout must match what
 * decode reads field by field.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using App.Core;
using App.Resources;
using App.Security;
using BriveNia.Common;
using BriveNia.SuiteAnalyticsConnect;
using Connections;
using Xunit;

namespace BackEnd.Tests
{
    public class ErrorsTests
    {
        [Fact]
        public void ErrorFromCodeCarriesItsMessageNumberAndSqlState()
        {
            // The unexpected-value code gets the generic state HY000, yet HasFatalError still
            // reports it as fatal.
            var e = OpenAccessException.FromCode(ErrorCode.SSP_UNEXPECTED_VALUE);
            Assert.Equal("[9517] Unexpected value received from the server.", e.Message);
            Assert.Equal(9517, e.Number);
            Assert.Equal("HY000", e.SqlState);
            Assert.True(e.HasFatalError());

            // FromCodeWithArgs puts the argument into the resource text, so the message ends with
            // the given word after the colon.
            var withArgs = OpenAccessException.FromCodeWithArgs(ErrorCode.SSP_SERVER_EXIT, new[] { "shutdown" });
            Assert.Equal("[9516] The server service exited: shutdown", withArgs.Message);
            Assert.Equal(9516, withArgs.Number);
        }

        // Two records as a GETDIAGNOSTIC reply carries them, converted as SspSession.ReadDiagnostics does.
        [Fact]
        public void FatalDiagnosticIsFatalAndWarningIsNot()
        {
            var stream = new MemoryStream();
            var w = new WireWriter(ServerEncoding.AsciiEncoding);
            w.SetStream(stream);
            // The reply opens with an int written as 0, followed by the record count, 3, as a
            // compact int.
            w.WriteInt(0);
            w.WriteCompactInt(3);
            foreach (var (text, severity) in new[] { ("[08S01]Link lost\n", DiagnosticSeverityLevel.kSSP_DIAG_ERROR), ("Rounded", DiagnosticSeverityLevel.kSSP_DIAG_WARNING), ("[42S02]Table not found", DiagnosticSeverityLevel.kSSP_DIAG_ERROR) })
            {
                // Each record is its text, the native error 7, its severity and source, then an
                // int and two compact ints written as zero. This order must match decode exactly,
                // or every later field is read from the wrong place.
                w.WriteString(text);
                w.WriteCompactInt(7);
                w.WriteShort((int)severity);
                w.WriteShort((int)DiagnosticSource.kSSP_DIAG_SERVERCORE);
                w.WriteInt(0);
                w.WriteCompactInt(0);
                w.WriteCompactInt(0);
            }
            // A trailing compact value follows the last record.
            w.WriteCompact(0xCC);
            // The stream must be rewound because the reader shares the stream the writer has just
            // filled.
            stream.Position = 0;
            var r = new WireReader(ServerEncoding.AsciiEncoding);
            r.SetStream(stream);
            var records = new ArrayList();
            // decode adds the records in reply order, so indexes 0, 1 and 2 match the three tuples
            // written above.
            new GetDiagnosticsCall(records) { sspError = SspReturnCode.kSSP_RC_SUCCESS, sis = r }.decode();

            var errors = new OpenAccessErrorCollection();
            // The bracketed 08S01 is taken out of the text as the SQL state, the trailing newline
            // is dropped and a server prefix is added. Unlike the 42S02 record further down, this
            // one counts as fatal.
            errors.AddError(((DiagnosticRecord)records[0]).toOpenAccessError());
            var fatal = OpenAccessException.FromErrors(errors);
            Assert.True(fatal.HasFatalError());
            Assert.Equal("08S01", fatal.SqlState);
            Assert.Equal(7, fatal.Number);
            Assert.Equal("[SuiteAnalyticsConnect Server]Link lost", fatal.Message);

            var warnings = new OpenAccessErrorCollection();
            // The warning text has no bracketed state, so it gets 01000 and is not fatal.
            warnings.AddError(((DiagnosticRecord)records[1]).toOpenAccessWarning());
            var warning = OpenAccessException.FromErrors(warnings);
            Assert.False(warning.HasFatalError());
            Assert.Equal("01000", warning.SqlState);

            // A statement's own error leaves the session usable.
            var statementErrors = new OpenAccessErrorCollection();
            statementErrors.AddError(((DiagnosticRecord)records[2]).toOpenAccessError());
            Assert.False(OpenAccessException.FromErrors(statementErrors).HasFatalError());
        }

        [Fact]
        public void EveryKeyTheCodeLooksUpHasText()
        {
            // Gathers every key whose text is null or empty, so one run reports all the gaps
            // instead of stopping at the first.
            var missing = new System.Collections.Generic.List<string>();
            void Check(string key, string text) { if (string.IsNullOrEmpty(text)) missing.Add(key); }
            const BindingFlags statics = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly;
            // DeclaredOnly limits the scan to members of the class itself, and every static string
            // property of ResourceStrings is read.
            foreach (var p in typeof(ResourceStrings).GetProperties(statics))
                if (p.PropertyType == typeof(string)) Check("ResourceStrings." + p.Name, (string)p.GetValue(null));
            // Only parameterless static methods that return string are invoked. IsSpecialName
            // skips property getters.
            foreach (var m in typeof(CommonStrings).GetMethods(statics))
                if (m.ReturnType == typeof(string) && m.GetParameters().Length == 0 && !m.IsSpecialName) Check("CommonStrings." + m.Name, (string)m.Invoke(null, null));
            // Each ErrorCode value needs an entry keyed by err.msg. followed by its integer value.
            foreach (ErrorCode code in Enum.GetValues(typeof(ErrorCode)))
                Check("err.msg." + (int)code, ResourceStrings.Resources.GetString("err.msg." + (int)code));
            Check("GENERIC", ResourceStrings.Resources.GetString("GENERIC"));
            // Internal codes are checked through GssException.LookupMessage and labelled by their
            // enum names.
            foreach (InternalErrorCode code in Enum.GetValues(typeof(InternalErrorCode)))
                Check("UtilityStrings." + code, GssException.LookupMessage(code));
            Assert.Empty(missing);
        }
    }
}
