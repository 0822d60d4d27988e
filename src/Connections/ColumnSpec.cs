using System.Collections;
using System.Text;
using Connections;

namespace Connections
{
    /// <summary>A collection of Elements that represents the grouped table specification in the specified SQL query.</summary>
    internal sealed class ColumnSpec
    {
        /// <summary>
        /// Placeholder expanded by version control on checkout; nothing in these files reads it.
        /// </summary>
        internal const string footprint = "$Revision$";

        /// <summary>The sequentially ordered collection of elements that constitute the group by specification.</summary>
        private ArrayList columnSpec;

        private DatabaseVendor m_dialect;

        /// <summary>
        /// The list is kept by reference, so later changes by the caller show in Text and the
        /// classifiers.
        /// </summary>
        internal ColumnSpec(ArrayList columnSpec, DatabaseVendor dialect)
        {
            this.columnSpec = columnSpec;
            this.m_dialect = dialect;
        }

        /// <summary>
        /// Concatenates the elements with no separator, so any spacing must already be inside the
        /// elements.
        /// </summary>
        internal string Text()
        {
            int num = this.columnSpec.Count;
            // The capacity is the element count, not a character count, so the builder may grow
            // while appending.
            StringBuilder stringBuilder = new StringBuilder(num);
            for (int i = 0; i < num; i++)
            {
                stringBuilder.Append((string) this.columnSpec[i]);
            }
            return stringBuilder.ToString();
        }

        /// <summary>Returns true if the specified group by specification is a simple list of columns, without an asterisk or a parenthesised expression.</summary>
        internal bool IsPlainIdentifier()
        {
            for (int i = 0; i < this.columnSpec.Count; i++)
            {
                string text = (string) this.columnSpec[i];
                // Elements that CharHelper.IsWhitespace accepts are skipped; an empty element would throw
                // here, so every element must be non-empty.
                if (!CharHelper.IsWhitespace(text[0]))
                {
                    // Only the first element must pass the dialect-specific check; later elements
                    // are judged only by their leading '(' or '*'.
                    if (i == 0 && !CharHelper.IsIdentifierStart(this.m_dialect, text[0]))
                    {
                        return false;
                    }
                    if (text[0] == '(')
                    {
                        return false;
                    }
                    if (text[0] == '*')
                    {
                        return false;
                    }
                }
            }
            // An empty list counts as plain.
            return true;
        }

        /// <summary>Returns true if the specified group by specification is only an asterix.</summary>
        internal bool IsStarOnly()
        {
            bool result = false;
            for (int i = 0; i < this.columnSpec.Count; i++)
            {
                string text = (string) this.columnSpec[i];
                // A star anywhere sets the result, but any later '(' or element that CharHelper.IsWhitespace
                // rejects still turns it false.
                if (text[0] == '*')
                {
                    result = true;
                }
                else
                {
                    if (text[0] == '(')
                    {
                        return false;
                    }
                    if (!CharHelper.IsWhitespace(text[0]))
                    {
                        return false;
                    }
                }
            }
            // An empty list, or one holding only elements that CharHelper.IsWhitespace accepts, gives false
            // because no star was seen.
            return result;
        }

        /// <summary>Returns true if the specified group by specification has both a comma separated list of columns and an asterix.</summary>
        internal bool MixesStarAndExpression()
        {
            bool hasStar = false;
            bool hasColumn = false;
            for (int i = 0; i < this.columnSpec.Count; i++)
            {
                string text = (string) this.columnSpec[i];
                if (text[0] == '*')
                {
                    hasStar = true;
                }
                else
                {
                    if (text[0] == '(')
                    {
                        // A parenthesised expression decides the answer at once, even if a star
                        // and a column were already seen.
                        return false;
                    }
                    if (!CharHelper.IsWhitespace(text[0]))
                    {
                        // Only elements that CharHelper.IsWhitespace rejects count as columns; those it
                        // accepts are ignored.
                        hasColumn = true;
                    }
                }
            }
            return hasStar && hasColumn;
        }
    }
}
