/*
 * Splits a string on the given separator characters once, at construction, and enumerates the
 * resulting pieces while skipping the empty ones that adjacent, leading or trailing separators
 * produce.
 */
using System;
using System.Collections;

namespace Connections
{
	internal class TokenList : IEnumerable
	{
		internal const string footprint = "$Revision$";

		private string[] elements;

		internal TokenList(string text, char[] separators)
		{
			this.elements = text.Split(separators);
		}

		public IEnumerator GetEnumerator()
		{
			return new TokenList.TokenEnumerator(this);
		}

		private class TokenEnumerator : IEnumerator
		{
			internal TokenEnumerator(TokenList list)
			{
				this.t = list;
			}

			public bool MoveNext()
			{
				// Advances until a non-empty element is found; for example, "a,,b" split on ','
				// gives "a", "" and "b", and only "a" and "b" are yielded.
				while (this.position < this.t.elements.Length - 1)
				{
					this.position++;
					if (this.t.elements[this.position] != "")
					{
						return true;
					}
				}
				return false;
			}

			public void Reset()
			{
				this.position = -1;
			}

			public object Current
			{
				get
				{
					return this.t.elements[this.position];
				}
			}

			private TokenList t;

			private int position = -1;
		}
	}
}
