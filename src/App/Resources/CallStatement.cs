/*
 * Parses a call text made of a possibly dotted name followed by comma-separated arguments, and
 * rebuilds a normalized CALL statement from the parts. The constructor runs Parse first, which
 * fills Identifiers and arguments. It can then pad the argument list with "?" placeholders up to
 * the caller's parameter count. QualifiedName and LastIdentifier normalize the stored raw
 * identifiers each time they are read, and CallText joins the qualified name with each argument's
 * Text. All state is built in the constructor, so the query methods only read it.
 */
using System;
using System.Collections.Specialized;

namespace App.Resources
{
    internal class CallStatement
    {
        internal const string footprint = "$Revision$";
        
        internal int RowSetSize = 0;
        /// <summary>
        /// Raw identifier texts in the order Parse met them, with quotes and case kept as written;
        /// normalization happens only when QualifiedName or LastIdentifier reads them.
        /// </summary>
        internal StringCollection Identifiers;
        /// <summary>
        /// States of the one-pass scanner in Parse: START skips leading spaces, IDEN collects a
        /// name part, IDEN_SEP follows a dot, IDEN_SPACE skips spaces between name and arguments,
        /// ARGUMENT collects an argument and COMMA follows a comma.
        /// </summary>
        private enum ParseState
        {
            START,
            END,
            IDEN_SEP,
            IDEN,
            IDEN_SPACE,
            ARGUMENT,
            COMMA
        }

        /// <summary>
        /// Parsed arguments in text order; CallArgument decides each one's Type, which
        /// UserParameterCount reads.
        /// </summary>
        private System.Collections.Generic.List<CallArgument> arguments;

        internal CallStatement(string text, int parameterCount, bool padParameters)
        {
            Identifiers = new StringCollection();
            arguments = new System.Collections.Generic.List<CallArgument>();

            this.Parse(text);
            // Example: text "P ?" with one user parameter and parameterCount 3 appends two "?"
            // arguments, while parameterCount 0 with that text throws. The local count is advanced
            // instead of recounted, so the loop appends exactly parameterCount minus count
            // placeholders.
            if (padParameters)
            {
                int count = this.UserParameterCount();
                if (count <= parameterCount)
                {
                    while (count < parameterCount)
                    {
                        this.AddArgument("?");
                        count++;
                    }
                }
                else
                {
                    throw BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromCode(ErrorCode.INTERNALERR_1);
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal string LastIdentifier()
        {
            // Needs at least one identifier: with an empty collection the index is -1 and the
            // StringCollection indexer throws.
            string identifier = Identifiers[Identifiers.Count - 1];
            identifier = identifier.Trim();
            // A quoted name keeps its case, and Trim removes every leading and trailing quote
            // character of that kind. An unquoted name is upper-cased with the invariant culture,
            // so proc and PROC normalize to the same text, but a double-quoted proc stays lower
            // case.
            if (identifier.StartsWith("\""))
            {
                identifier = identifier.Trim('"');
            }
            else if (identifier.StartsWith("\'"))
            {
                identifier = identifier.Trim('\'');
            }
            else
            {
                identifier = identifier.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
            }
            return identifier;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal int IdentifierCount()
        {
            return Identifiers.Count;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal int UserParameterCount()
        {
            int count = 0;
            for (int index = 0; index < arguments.Count; index++)
            {
                // Only arguments whose CallArgument Type is USER_PARAMETER are counted; arguments
                // of any other kind in the text are skipped.
                if (arguments[index].Type == ParameterKind.USER_PARAMETER)
                {
                    count++;
                }
            }
            return count;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal string CallText()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            // Example: Identifiers sch and a double-quoted Proc, with arguments whose texts are a
            // and b, produce CALL SCH.Proc(a, b); with no arguments the result is CALL SCH.Proc().
            builder.Append("CALL ");
            builder.Append(this.QualifiedName());
            builder.Append("(");
            bool first = true;
            for (int index = 0; index < arguments.Count; index++)
            {
                if (!first)
                {
                    builder.Append(", ");
                }
                builder.Append(arguments[index].Text);
                first = false;
            }
            builder.Append(")");
            return builder.ToString();
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal string QualifiedName()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            bool first = true;
            foreach (string identifier in Identifiers)
            {
                string part = identifier;
                // Same quote and case rules as LastIdentifier, but the part is not
                // whitespace-trimmed first, so a part with a leading space goes down the unquoted
                // branch.
                if (part.StartsWith("\""))
                {
                    part = part.Trim('"');
                }
                else if (part.StartsWith("\'"))
                {
                    part = part.Trim('\'');
                }
                else
                {
                    part = part.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
                }
                if (!first)
                {
                    builder.Append(".");
                }
                builder.Append(part);
                first = false;
            }
            return builder.ToString();
        }

        private void AddIdentifier(string identifier)
        {
            Identifiers.Add(identifier);
        }

        private void AddArgument(string argument)
        {
            arguments.Add(new CallArgument(argument));
        }

        private void Parse(string text)
        {
            int index, length;
            ParseState state = ParseState.START;
            int start = 0;
            int tokenLength = 0;
            // Clearing both lists first makes the result depend only on this text.
            Identifiers.Clear();
            arguments.Clear();
            for (length = text.Length, index = 0; index < length; index++)
            {
                char ch = text[index];
                switch (state)
                {
                    case ParseState.START:
                        // Leading spaces are skipped, and the first other character, whatever it
                        // is, starts the first identifier.
                        if (ch == ' ')
                        {
                            continue;
                        }
                        start = index;
                        tokenLength = 1;
                        state = ParseState.IDEN;
                        continue;
                    // After a dot, the very next character starts the next part, even if it is a
                    // space or another dot.
                    case ParseState.IDEN_SEP:
                        start = index;
                        tokenLength = 1;
                        state = ParseState.IDEN;
                        continue;
                    case ParseState.IDEN:
                        // A dot or a space ends the current part; any other character, including
                        // parentheses or quotes, becomes part of it.
                        if (ch == '.')
                        {
                            AddIdentifier(text.Substring(start, tokenLength));
                            state = ParseState.IDEN_SEP;
                            continue;
                        }
                        if (ch == ' ')
                        {
                            AddIdentifier(text.Substring(start, tokenLength));
                            state = ParseState.IDEN_SPACE;
                            continue;
                        }
                        tokenLength++;
                        continue;
                    case ParseState.IDEN_SPACE:
                        if (ch == ' ')
                        {
                            continue;
                        }
                        // The first non-space after the name starts the argument text; spaces
                        // inside an argument are kept.
                        state = ParseState.ARGUMENT;
                        start = index;
                        tokenLength = 1;
                        continue;
                    case ParseState.ARGUMENT:
                        if (ch == ',')
                        {
                            // Example: "P a, b" yields arguments "a" and " b". The comma itself is
                            // not added, and the COMMA state starts the next argument at the
                            // character after it, so a space there is kept.
                            AddArgument(text.Substring(start, tokenLength));
                            state = ParseState.COMMA;
                            start = index;
                            tokenLength = 1;
                            continue;
                        }
                        tokenLength++;
                        continue;
                    case ParseState.COMMA:
                        state = ParseState.ARGUMENT;
                        start = index;
                        tokenLength = 1;
                        continue;
                    case ParseState.END:
                        continue;
                    default:
                        continue;
                }
            }
            // At the end of the text a pending name part or argument is added here. A text ending
            // in a dot or a comma leaves state IDEN_SEP or COMMA, so no empty identifier or
            // argument is added.
            if (state == ParseState.IDEN)
            {
                AddIdentifier(text.Substring(start, tokenLength));
                return;
            }
            if (state == ParseState.ARGUMENT)
            {
                AddArgument(text.Substring(start, tokenLength));
            }
        }
    }
}
