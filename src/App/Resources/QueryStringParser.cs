/*
 * Splits "key=value;key=value" text into the result dictionary, dropping pairs with an empty key
 * and adding the last pair even without a trailing ';'. Parser state and builders are fields and
 * are not reset at the start of a call.
 */
using System.Collections.Generic;
using System.Text;

namespace App.Resources
{
	internal class QueryStringParser
	{
		private enum ParseState
		{
			AtKey,
			AtValue,
			AtSeperator
		}

		private ParseState state;

		private char startChar;

		private bool ignore;

		private StringBuilder key = new StringBuilder();

		private StringBuilder value = new StringBuilder();

		internal QueryStringParser()
		{
		}

		internal void ParseKeyValues(ref Dictionary<string, string> result, string input)
		{
			if (input.Length != 0)
			{
				string text = input;
				for (int i = 0; i < text.Length; i++)
				{
					char c = text[i];
					switch (state)
					{
					case ParseState.AtKey:
						if (c == '=')
						{
							state = ParseState.AtValue;
							if (key.Length == 0)
							{
								ignore = true;
							}
						}
						else
						{
							// A ';' that comes before any '=' becomes part of the key, so "a;b=1"
							// yields key "a;b" with value "1".
							key.Append(c);
						}
						break;
					case ParseState.AtValue:
						if (c == ';')
						{
							state = ParseState.AtKey;
							if (!ignore)
							{
								// Dictionary.Add throws if the key is already present.
								result.Add(key.ToString(), value.ToString());
							}
							ignore = false;
							key.Length = 0;
							value.Length = 0;
						}
						else
						{
							value.Append(c);
						}
						break;
					}
				}
				if (state == ParseState.AtValue && !ignore)
				{
					result.Add(key.ToString(), value.ToString());
				}
			}
		}
	}
}
