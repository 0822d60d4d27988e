using System;
using System.Data.Common;

// Classes which support looking up columns in datasets by name.

namespace App.Resources
{
  /// <summary>
  /// A wrapper class for a private dictionary.  This allows
  /// the underlying data structure to be replaced in the future for
  /// efficiency improvements without modifying client code in
  /// other places.
  ///
  /// Mapping from names to specifications for columns uses keys
  /// generated using the BuildKey method.
  ///
  /// It delegates all behaviors to the wrapped class.
  /// </summary>
  class DottedKeyMap
  {
    private CaseInsensitiveDictionary hashMap_;

    // Constructor
    internal DottedKeyMap()
    {
      hashMap_ = new CaseInsensitiveDictionary();
    }

    // The number of elements in the map.
    internal int Count {
            get {
                return hashMap_.Count;
            }
        }

    // Add one element to the map.

    internal void Add(string catalog, string schema, string table, string column, bool value)
    {
      string key = BuildKey(catalog, schema, table, column);
      hashMap_.Add(key, value);
    }

    // Checks if an element with a specified key is in the map.

    internal bool ContainsKey(string catalog, string schema, string table, string column, bool caseSensitive)
    {
      string key = BuildKey(catalog, schema, table, column);
      return hashMap_.ContainsKey(key, caseSensitive);
    }

    // Attempts to get a value by key.

    internal object Get(string catalog, string schema, string table, string column, bool caseSensitive)
    {
      string key = BuildKey(catalog, schema, table, column);
      return hashMap_.Get(key, caseSensitive);
    }

    // Concatenate the catalog name, schema name, table name, and column name.

    private string BuildKey(string catalog, string schema, string table, string column)
    {
      System.Text.StringBuilder builder = new System.Text.StringBuilder();
      // Null parts are skipped entirely, so ("c", null, "t", "col") gives "c.t.col", the same key
      // as a schema of "t" with no table; callers must be consistent.
      foreach (string part in new String[] { catalog, schema, table })
      {
        if (part != null)
        {
          builder.Append(part);
          builder.Append('.');
        }
      }

      // The column is always appended, with no trailing dot.
      builder.Append(column);
      return builder.ToString();
    }
  }
}
