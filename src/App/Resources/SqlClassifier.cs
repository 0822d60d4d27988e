using System;
using System.Data;

namespace App.Resources
{

  /// <summary>
  /// Classify SQL statements.
  /// </summary>
  internal class SqlClassifier
  {
    public static bool isBatch(CommandType commandType, string sql)
    {
      // Any ';', even inside a string literal or comment, makes text a batch; stored procedure
      // calls never are.
      return (commandType != CommandType.StoredProcedure) && (sql.IndexOf(';') != -1);
    }

    // Is this query a SELECT?  For text and table direct, check if
    // the first keyword is SELECT.  For stored procedures
    // return false.

    public static bool isSelect(CommandType commandType, string sql)
    {
      // TableDirect reads a whole table, so it counts as a select without looking at the text.
      if (commandType == CommandType.TableDirect)
      {
        return true;
      }
      if (commandType == CommandType.StoredProcedure)
      {
        return false;
      }
      char[] chars = sql.ToCharArray();
      // Start out at beginning.
      bool atWordStart = true;
      // Index into select.
      int matched = 0;
      for (int i = 0; i < chars.Length; i++)
      {
        // After the six letters, "select" must be followed by whitespace or '*'; "selected" resets
        // and scanning continues.
        if (matched == select.Length)
        {
          // Found SELECT
          if (Char.IsWhiteSpace(chars[i]) || chars[i] == '*')
          {
            // Followed by whitespace.
            return true;
          }
          else
          {
            matched = 0;
          }
        }
        else if ((Char.ToLower(chars[i]) == select[matched]) || (chars[i] == ';'))
        {
          if (atWordStart || (matched > 0))
          {
            matched++;
          }
          else
          {
            matched = 0;
          }
        }
        else
        {
          matched = 0;
        }
        atWordStart = Char.IsWhiteSpace(chars[i]) || (chars[i] == ';');
      }
      // Text that ends exactly with "select" counts as a select.
      return (matched == select.Length);
    }

    private static readonly char[] select = "select".ToCharArray();
  }
}
