/*
 * Checks how SqlStatement parses command text: ODBC-style escape clauses are rewritten, parameter
 * markers are found according to the dialect, an IN subquery becomes an IN-predicate node, and
 * statements are classified by type. Most tests build statements through Parse, using the same
 * flags for every case, and compare the text sent to the server through Sent. Parameter counts are
 * checked alongside the rewritten text, so a marker that is added or dropped also fails a test.
 */
using System.Text.RegularExpressions;
using App.Security;
using Connections;
using Xunit;

namespace BackEnd.Tests
{
    public class SqlTextTests
    {
        // As OpenAccessCommand.BuildSql parses a command's text; the dialect follows the parameter mode
        // (Ansi for ANSI, SuiteAnalyticsConnect for the native modes).
        private static SqlStatement Parse(string sql, DatabaseVendor dialect)
        {
            // The flags are bitwise-ORed, so only parameter and escape processing run; predicate
            // parsing is left out, unlike the IN test below.
            return new SqlStatement(sql, SqlStatement.PROCESS_PARAMS | SqlStatement.PROCESS_ESCAPES, '"', false, new SqlFunctionRewriter(), dialect);
        }

        /// <summary>
        /// Collapses each run of whitespace to one space and trims the ends, so the expected
        /// strings do not depend on the spacing the rewriter puts around translated escapes.
        /// </summary>
        private static string Sent(SqlStatement statement)
        {
            return Regex.Replace(statement.GetRawSqlText(), @"\s+", " ").Trim();
        }

        [Theory]
        [InlineData("SELECT {fn SUBSTRING(a, 1, 2)} FROM t", "SELECT SUBSTR(a, 1, 2) FROM t")]
        [InlineData("SELECT {d '2024-01-05'} FROM t", "SELECT DATE('2024-01-05') FROM t")]
        [InlineData("SELECT {t '13:45:00'} FROM t", "SELECT TIME('13.45.00') FROM t")]
        [InlineData("SELECT {ts '2024-01-05 13:45:00'} FROM t", "SELECT TIMESTAMP('2024-01-05-13.45.00.000000') FROM t")]
        [InlineData("SELECT * FROM {oj a LEFT OUTER JOIN b ON a.id = b.id} WHERE a.x = ?", "SELECT * FROM a LEFT OUTER JOIN b ON a.id = b.id WHERE a.x = ?")]
        [InlineData("SELECT * FROM t WHERE a LIKE 'x!_%' {escape '!'}", "SELECT * FROM t WHERE a LIKE 'x!_%' escape '!'")]
        [InlineData("{call s.p(?, ?)}", "CALL S.P(?, ?)")]
        [InlineData("{?=call f(?)}", "? = CALL F(?)")]
        public void EscapesComeOutAsTheTranslatorSets(string sql, string expected)
        {
            SqlStatement statement = Parse(sql, DatabaseVendor.Ansi);
            Assert.Equal(expected, Sent(statement));
            // The expected count is the number of '?' in the expected text. For "{?=call f(?)}"
            // that is 2, because the return-value marker counts as a parameter.
            Assert.Equal(Regex.Matches(expected, @"\?").Count, statement.GetParameterCount());
        }

        [Theory]
        [InlineData(false, "?", "SELECT a FROM t WHERE b = ? AND c = @c AND d = :d")]
        [InlineData(true, "@c", "SELECT a FROM t WHERE b = ? AND c = ? AND d = :d")]
        public void MarkersAreFoundPerParameterMode(bool nativeMode, string name, string sent)
        {
            // The same text is parsed in both modes. With Ansi only "?" is a marker; in the native
            // mode only "@c" is. Either way exactly one parameter is found, and ":d" is never
            // treated as one.
            SqlStatement statement = Parse("SELECT a FROM t WHERE b = ? AND c = @c AND d = :d", nativeMode ? DatabaseVendor.SuiteAnalyticsConnect : DatabaseVendor.Ansi);
            Assert.Equal(1, statement.GetParameterCount());
            Assert.Equal(name, statement.GetParameterName(0));
            // The literal value "?" replaces the marker's text. In native mode "@c" therefore
            // becomes "?", while in Ansi mode the sent text is unchanged.
            statement.SetParameterValue(0, "?");
            Assert.Equal(sent, Sent(statement));
        }

        [Fact]
        public void InWithASubqueryParsesAsAnInPredicate()
        {
            // Builds with full and predicate processing instead of Parse's flags, because this
            // test checks the parse tree rather than the sent text.
            SqlStatement statement = new SqlStatement("SELECT a FROM t WHERE b IN (SELECT c FROM u)", SqlStatement.PROCESS_FULL | SqlStatement.PROCESS_PREDICATES, '"', false, new SqlFunctionRewriter(), DatabaseVendor.Ansi);
            Assert.True(statement.HasNodeType(SqlNode.NODE_IN_PREDICATE_ROOT));
        }

        [Theory]
        [InlineData("SELECT a FROM t", SqlStatement.SQL_DML_SELECT)]
        [InlineData("insert into t values (?)", SqlStatement.SQL_DML_INSERT_TABLE)]
        [InlineData("UPDATE t SET a = ?", SqlStatement.SQL_DML_UPDATE_TABLE)]
        [InlineData("delete from t where a = ?", SqlStatement.SQL_DML_DELETE_TABLE)]
        [InlineData("{call p(?)}", SqlStatement.SQL_DML_CALL)]
        [InlineData("{? = call f}", SqlStatement.SQL_DML_CALL)]
        public void StatementTypesAreClassified(string sql, int type)
        {
            // The cases include lowercase keywords and both call-escape forms, one of them with no
            // argument list.
            Assert.Equal(type, Parse(sql, DatabaseVendor.Ansi).GetStatementType());
        }
    }
}
