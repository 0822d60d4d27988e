/*
 * Wraps an escape subtree and reads its third and fourth children as an option name and value;
 * IsRowsetSize tests a name against ROWSETSIZE ignoring case.
 */
namespace NodeSearch
{
	internal class RowsetNode : global::ConnectionPooling.LiteralKind
	{
		internal const string footprint = "$Revision$";

		internal RowsetNode(global::Connections.SqlNode escapeRoot) : base(escapeRoot)
		{
		}

		internal static bool IsRowsetSize(string name)
		{
			if (string.Compare(name, "ROWSETSIZE", true) == 0)
			{
				return true;
			}
			return false;
		}

		internal string OptionName
		{
			get
			{
				return this.escapeRoot.FirstChild().NextSibling().NextSibling().NodeValue;
			}
		}

		internal string OptionValue
		{
			get
			{
				// The value sits one sibling after the name.
				return this.escapeRoot.FirstChild().NextSibling().NextSibling().NextSibling().NodeValue;
			}
		}
	}
}
