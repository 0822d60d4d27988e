using Connections;

namespace ConnectionPooling
{
	/// <summary>
	/// A {escape 'c'} escape of a LIKE predicate.
	/// </summary>
	internal class EscapeClause : LiteralKind
	{
		internal const string footprint = "$Revision$";

		internal EscapeClause(SqlNode escapeRoot) : base(escapeRoot)
		{
		}
	}
}
