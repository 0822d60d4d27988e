namespace App.Security
{
	using System.Collections;
	using App.Core;
	using App.Resources;

	/// <summary>
	/// The descriptor attributes of one column (or the templates they are cloned from), in the
	/// order the server sends their values.
	/// </summary>
	internal class ColumnDescriptorCollection : ArrayList
	{
		/// <summary>The value read for the attribute id, or null when it was not described.</summary>
		internal object GetValue(ColumnDescriptorId id)
		{
			foreach (SspElement element in this)
			{
				if (element.GetElementId() == id)
				{
					return element.GetPayload();
				}
			}
			return null;
		}
	}
}
