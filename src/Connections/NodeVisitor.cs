/*
 * Abstract base for visitors whose Visit receives a SQL node and an integer level.
 */
namespace Connections
{
	internal abstract class NodeVisitor
	{
		internal const string footprint = "$Revision$";

		internal abstract bool Visit(SqlNode node, int level);

		protected NodeVisitor()
		{
		}
	}
}
