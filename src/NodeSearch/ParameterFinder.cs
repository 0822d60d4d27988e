/*
 * Finds the parameter markers of a SQL tree and, for each, builds SQL texts from which a caller
 * can learn the parameter's type. The constructor picks by vendor which marker node type Visit
 * keeps. CollectParameterSets walks the tree to gather those nodes, then for each one climbs to an
 * enclosing 1042 node and, by the type of that node's first child, locates the operands or bounds
 * related to the parameter. BuildTypeQuery turns each such node into a select text or a subquery's
 * own SQL. The result is one list of strings per parameter, or null on failure.
 */
using System;
using System.Collections;
using System.Text;
using Connections;

namespace NodeSearch
{
    internal class ParameterFinder : NodeVisitor
    {
        internal const string footprint = "$Revision$";

        /// <summary>
        /// Holds 1049, 1050 or 1018; Visit compares it with the marker node type of each node.
        /// </summary>
        private int m_paramNodeToSearch;
        /// <summary>
        /// Created once per instance and only ever added to, so nodes found by earlier calls stay
        /// in it.
        /// </summary>
        private ArrayList m_paramNodes = new ArrayList();

        internal ParameterFinder(DatabaseVendor vendor)
        {
            // At-sign markers are checked before colon markers, so a vendor reported by both
            // helpers gets 1049.
            if (SqlStatement.UsesAtMarkers(vendor))
            {
                m_paramNodeToSearch = 1049;
                return;
            }
            if (SqlStatement.UsesColonMarkers(vendor))
            {
                m_paramNodeToSearch = 1050;
                return;
            }
            m_paramNodeToSearch = 1018;
        }

        internal ArrayList CollectParameterSets(SqlNode root)
        {
            try
            {
                TreeWalker walker = new TreeWalker();
                walker.SetVisitor(this);
                walker.Traverse(root);
                // One entry per collected parameter, in the order Visit found them; each entry is
                // an ArrayList of query strings.
                ArrayList arrayList = new ArrayList();
                int count = m_paramNodes.Count;
                bool success = true;
                // The loop ends after the first parameter that sets success to false; that
                // parameter's entry stays in the list, but the method then returns null.
                for (int i = 0; i < count & success; i++)
                {
                    ArrayList types = new ArrayList();
                    arrayList.Add(types);
                    SqlNode paramNode = (SqlNode) m_paramNodes[i];
                    SqlNode node = paramNode;
                    // Climbs the ancestors to the nearest 1042 node, whose first child's type picks the
                    // predicate kind handled below.
                    int nodeType = 1016;
                    do
                    {
                        node = node.GetParent();
                        if (node != null)
                        {
                            nodeType = node.NodeType;
                        }
                    }
                    while (node != null && nodeType != 1042);
                    // A parameter with no 1042 ancestor makes the whole call fail.
                    if (node == null)
                    {
                        success = false;
                        continue;
                    }
                    node = node.FirstChild();
                    int predicateType = node.NodeType;
                    // The type of the 1042 node's first child decides the branch; a type not
                    // listed adds nothing for this parameter but does not fail the call.
                    switch (predicateType)
                    {
                        case 1043:
                        {
                            // The nearest NODE_VALUE_EXPRESSION_ROOT above the parameter is its
                            // side of the predicate; the other side is taken from the opposite
                            // position.
                            node = paramNode;
                            do
                            {
                                node = node.GetParent();
                            }
                            while (node.NodeType != SqlNode.NODE_VALUE_EXPRESSION_ROOT);
                            // When that expression is the last child, the other operand is the
                            // parent's first child; otherwise it is two siblings further on, past
                            // the node between them.
                            if (node.NextSibling() == null)
                            {
                                node = node.GetParent().FirstChild();
                            }
                            else
                            {
                                node = node.NextSibling().NextSibling();
                            }
                            string text = this.BuildTypeQuery(node);
                            if (text == null)
                            {
                                // Only in this branch does a failed type query fail the whole
                                // call.
                                success = false;
                                continue;
                            }
                            types.Add(text);
                            continue;
                        }
                        case 1044:
                        {
                            node = paramNode;
                            do
                            {
                                node = node.GetParent();
                            }
                            while (node.NodeType != SqlNode.NODE_VALUE_EXPRESSION_ROOT);
                            bool checkOperand = false;
                            bool checkLowerBound = false;
                            bool checkUpperBound = false;
                            // The expression's position picks two of three targets: last child
                            // gives operand and lower bound, leftmost gives both bounds, and any
                            // middle position gives operand and upper bound.
                            if (node.NextSibling() == null)
                            {
                                checkOperand = true;
                                checkLowerBound = true;
                            }
                            else if (node == node.Parent.LeftMostChild)
                            {
                                checkLowerBound = true;
                                checkUpperBound = true;
                            }
                            else
                            {
                                checkOperand = true;
                                checkUpperBound = true;
                            }
                            node = node.Parent;
                            // Unlike the 1043 branch, a null type query here is simply skipped.
                            string text;
                            if (checkOperand)
                            {
                                text = this.BuildTypeQuery(node.LeftMostChild);
                                if (text != null)
                                {
                                    types.Add(text);
                                }
                            }
                            if (checkLowerBound)
                            {
                                SqlNode predicate = node;
                                text = null;
                                // The lower bound is the third child, or the fourth if the third
                                // is not a value expression.
                                node = node.LeftMostChild.RightSibling.RightSibling;
                                if (node.NodeType != SqlNode.NODE_VALUE_EXPRESSION_ROOT)
                                {
                                    node = node.RightSibling;
                                }
                                if (node.NodeType == SqlNode.NODE_VALUE_EXPRESSION_ROOT)
                                {
                                    text = this.BuildTypeQuery(node);
                                }
                                if (text != null)
                                {
                                    types.Add(text);
                                }
                                node = predicate;
                            }
                            if (!checkUpperBound)
                            {
                                continue;
                            }
                            text = null;
                            // Starts at the fourth child; if that does not match "and" it moves
                            // one further, then one more to step past the "and" node to the
                            // expression after it.
                            node = node.LeftMostChild.RightSibling.RightSibling.RightSibling;
                            if (node.NodeValue == null || !node.MatchesValue("and"))
                            {
                                node = node.RightSibling;
                            }
                            node = node.RightSibling;
                            if (node.NodeType == SqlNode.NODE_VALUE_EXPRESSION_ROOT)
                            {
                                text = this.BuildTypeQuery(node);
                            }
                            if (text == null)
                            {
                                continue;
                            }
                            types.Add(text);
                            continue;
                        }
                        case 1045:
                        {
                            SqlNode predicate = node;
                            bool checkOperand = false;
                            bool checkList = false;
                            node = paramNode;
                            do
                            {
                                node = node.GetParent();
                            }
                            while (node.NodeType != SqlNode.NODE_VALUE_EXPRESSION_ROOT);
                            // The left-hand operand is queried only when the parameter's
                            // expression is not directly followed by "in" or "not".
                            if (node.RightSibling == null || (!node.RightSibling.MatchesValue("in") && !node.RightSibling.MatchesValue("not")))
                            {
                                checkOperand = true;
                            }
                            checkList = true;
                            string text = "";
                            if (checkOperand)
                            {
                                text = this.BuildTypeQuery(predicate.LeftMostChild);
                                // A query text containing '?' is not added.
                                if (text != null && text.IndexOf('?') == -1)
                                {
                                    types.Add(text);
                                }
                                else
                                {
                                    checkList = true;
                                }
                            }
                            if (!checkList)
                            {
                                continue;
                            }
                            node = predicate.LeftMostChild;
                            // Skips the left operand, an optional "not" and the keyword after it
                            // to reach the list node.
                            if (node.RightSibling.MatchesValue("not"))
                            {
                                node = node.RightSibling.RightSibling.RightSibling;
                            }
                            else
                            {
                                node = node.RightSibling.RightSibling;
                            }
                            // Scanning starts at the list node's second child and never examines
                            // its last child; it stops at the first element whose query is
                            // non-null and free of '?', adding only that one.
                            node = node.LeftMostChild.RightSibling;
                            while (checkList && node.RightSibling != null)
                            {
                                if (node.NodeType != SqlNode.NODE_COMMA)
                                {
                                    text = this.BuildTypeQuery(node);
                                    if (text != null && text.IndexOf('?') == -1)
                                    {
                                        checkList = false;
                                        types.Add(text);
                                    }
                                }
                                node = node.RightSibling;
                            }
                            continue;
                        }
                        case 1046:
                        {
                            break;
                        }
                        default:
                        {
                            continue;
                        }
                    }
                    // Only the 1046 branch reaches here; it adds the fixed type "charish" first,
                    // then a query built from the other operand.
                    types.Add("charish");
                    node = paramNode;
                    do
                    {
                        node = node.GetParent();
                    }
                    while (node.NodeType != SqlNode.NODE_VALUE_EXPRESSION_ROOT);
                    string patternText = null;
                    // If the parameter's expression is followed by "like" or "not", the other
                    // operand lies two or three siblings on; otherwise the predicate's leftmost
                    // child is used.
                    if (node.RightSibling != null && (node.RightSibling.MatchesValue("like") || node.RightSibling.MatchesValue("not")))
                    {
                        if (node.RightSibling.MatchesValue("not"))
                        {
                            node = node.RightSibling.RightSibling.RightSibling;
                        }
                        else
                        {
                            node = node.RightSibling.RightSibling;
                        }
                    }
                    else
                    {
                        node = node.Parent.LeftMostChild;
                    }
                    patternText = this.BuildTypeQuery(node);
                    if (patternText != null)
                    {
                        types.Add(patternText);
                    }
                }
                // Returns null when a parameter lacked a 1042 ancestor, a 1043 query failed, or
                // any exception was thrown during the walk or the navigation.
                if (success)
                {
                    return arrayList;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns SQL text for node: when node wraps a parenthesised query, that query's own SQL;
        /// otherwise "select " plus node's SQL, a space, and the SQL of a node found from the
        /// enclosing NODE_SELECT_STATEMENT. Any exception yields null.
        /// </summary>
        private string BuildTypeQuery(SqlNode node)
        {
            try
            {
                // A first child 1007 whose first grandchild is 1022 (a subquery) is emitted whole, in place of
                // building a select.
                SqlNode parent = node.FirstChild();
                if (parent.NodeType == SqlNode.NODE_PAREN_ROOT)
                {
                    parent = parent.FirstChild().FirstChild();
                    if (parent != null && parent.NodeType == SqlNode.NODE_QUERY_EXP)
                    {
                        SqlGenerator generator = new SqlGenerator();
                        return generator.GenerateSql(parent);
                    }
                }
                // Example: a node that generates t.price becomes "select t.price " followed by the
                // text of the node found below.
                StringBuilder stringBuilder = new StringBuilder("select ");
                SqlGenerator queryGenerator = new SqlGenerator();
                stringBuilder.Append(queryGenerator.GenerateSql(node, false));
                stringBuilder.Append(' ');
                do
                {
                    node = node.GetParent();
                }
                while (node.NodeType != SqlNode.NODE_SELECT_STATEMENT);
                // Takes the third node in the sibling run that starts at the statement's first
                // grandchild.
                node = node.FirstChild().FirstChild().NextSibling().NextSibling();
                stringBuilder.Append(queryGenerator.GenerateSql(node, false));
                return stringBuilder.ToString();
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Always returns true, so the walk goes on through the whole tree; only nodes of the
        /// marker type chosen in the constructor are kept.
        /// </summary>
        internal override bool Visit(SqlNode node, int level)
        {
            if (node != null)
            {
                if (node.NodeType == SqlNode.NODE_ANSI_PARAM && m_paramNodeToSearch == 1018)
                {
                    m_paramNodes.Add(node);
                }
                else if (node.NodeType == SqlNode.NODE_AT_PARAM && m_paramNodeToSearch == 1049)
                {
                    m_paramNodes.Add(node);
                }
                else if (node.NodeType == SqlNode.NODE_COLON_PARAM && m_paramNodeToSearch == 1050)
                {
                    m_paramNodes.Add(node);
                }
            }
            return true;
        }
    }
}
