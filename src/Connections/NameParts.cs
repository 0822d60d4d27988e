/*
 * Collects the tokens of a dotted SQL name, with each dot stored as its own part, and derives the
 * catalog, schema and object name from the number of tokens. Example: cat.sch.tbl is stored as
 * five parts.
 */
using System.Collections;
using System.Text;

namespace Connections
{
	internal sealed class NameParts
	{
		internal const string footprint = "$Revision$";

		internal ArrayList parts = new ArrayList();

		internal string correlation = "";

		private int dots;

		internal void AddPart(string part)
		{
			if (string.Compare(part, ".", ignoreCase: true) == 0)
			{
				dots++;
			}
			parts.Add(part);
		}

		internal void SetCorrelation(string correlation)
		{
			this.correlation = correlation;
		}

		internal string GetCorrelation()
		{
			return correlation;
		}

		internal string GetCatalog()
		{
			if (parts.Count >= 4)
			{
				return (string)parts[0];
			}
			return "";
		}

		/// <summary>
		/// Example: with five parts the schema is the third token, so cat.sch.tbl gives "sch"; with
		/// three parts (sch.tbl) it is the first. Any other count gives an empty string.
		/// </summary>
		internal string GetSchemaName()
		{
			int count = parts.Count;
			if (count == 5)
			{
				return (string)parts[2];
			}
			if (count == 3)
			{
				return (string)parts[0];
			}
			return "";
		}

		/// <summary>
		/// Throws ArgumentOutOfRangeException when no part has been added.
		/// </summary>
		internal string GetName()
		{
			return (string)parts[parts.Count - 1];
		}

		/// <summary>
		/// The tokens are concatenated as stored, dots included, so the dotted text comes back.
		/// </summary>
		internal string ToFullName()
		{
			int count = parts.Count;
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < count; i++)
			{
				stringBuilder.Append((string)parts[i]);
			}
			return stringBuilder.ToString();
		}
	}
}
