/*
 * Enumerates an IList while skipping null entries; Reset puts the index at -1 so that the first
 * MoveNext examines element 0.
 */
using System;
using System.Collections;

namespace App.Resources
{
	internal class ListEnumerator : IEnumerator
	{
		private int index_;

		private IList outer_;

		public ListEnumerator(IList outer)
		{
			outer_ = outer;
			Reset();
		}

		public object Current
		{
			get
			{
				// Past the end, Current returns null instead of throwing.
				if (index_ >= outer_.Count)
				{
					return null;
				}
				return outer_[index_];
			}
		}

		public bool MoveNext()
		{
			index_++;
			while (index_ < outer_.Count)
			{
				if (outer_[index_] != null)
				{
					return true;
				}
				index_++;
			}
			return false;
		}

		public void Reset()
		{
			index_ = -1;
		}
	}
}
