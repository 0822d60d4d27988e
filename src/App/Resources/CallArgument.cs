namespace App.Resources
{
	/// <summary>
	/// One argument of a CallStatement, kept as written. A parameter marker ("?", "@name" or
	/// ":name") is a user parameter; anything else is an expression.
	/// </summary>
	internal class CallArgument
	{
		internal const string footprint = "$Revision$";

		internal readonly string Text;

		internal readonly ParameterKind Type;

		internal CallArgument(string text)
		{
			Text = text;
			string marker = text.Trim();
			bool named = marker.Length > 1 && (marker[0] == '@' || marker[0] == ':');
			Type = (marker == "?" || named) ? ParameterKind.USER_PARAMETER : ParameterKind.EXPRESSION;
		}
	}
}
