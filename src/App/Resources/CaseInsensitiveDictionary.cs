/*
 * Extends a string-keyed object dictionary with lookups that can ignore case. Each lookup scans
 * every entry in turn with invariant-culture comparison instead of hashing, and the first key in
 * enumeration order that matches wins.
 */
using System;
using System.Collections.Generic;

namespace App.Resources
{
	internal class CaseInsensitiveDictionary : Dictionary<string, object>
	{
		public bool ContainsKey(string key, bool caseSensitive)
		{
			StringComparison comparisonType = ((!caseSensitive) ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture);
			foreach (KeyValuePair<string, object> item in this)
			{
				if (string.Equals(item.Key, key, comparisonType))
				{
					return true;
				}
			}
			return false;
		}

		public object Get(string key, bool caseSensitive)
		{
			StringComparison comparisonType = ((!caseSensitive) ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture);
			foreach (KeyValuePair<string, object> item in this)
			{
				if (string.Equals(item.Key, key, comparisonType))
				{
					return item.Value;
				}
			}
			// Null comes back both when no key matches and when the matching entry stores null.
			return null;
		}
	}
}
