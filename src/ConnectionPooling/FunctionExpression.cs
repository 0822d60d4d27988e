using Connections;

namespace ConnectionPooling
{
	/// <summary>
	/// A {call name(args)} or {? = call name(args)} escape.
	/// </summary>
	internal class FunctionExpression : FunctionNode
	{
		internal const string footprint = "$Revision$";

		internal FunctionExpression(SqlNode escapeRoot) : base(escapeRoot)
		{
		}

		/// <summary>
		/// The procedure name as written, for example "sch.proc": the node before the argument list.
		/// </summary>
		internal object GetProcedureName()
		{
			SqlNode list = GetArgumentList();
			return (list == null) ? null : GetText(list.PreviousSibling());
		}
	}
}
