namespace App.Resources
{
	using System;
	using System.Collections;
	using App.Core;
	using ConnectionPooling;

	/// <summary>
	/// This class is used by the SuiteAnalytics Connect driver in its administration verb
	/// implementation.  Each administration verb contains an instance of this class.
	/// <para>
	/// The class contains a list of verb attribute data elements. For each data
	/// element the following keys are important:
	/// <ul>
	/// <li>Key - this is the SSP attribute id.
	/// <li>Type - the data element type.
	/// <li>Value - this is the actual administration verb attribute value.
	/// </ul>
	/// </para>
	/// </summary>
	internal class AttributeMap : System.Collections.IEnumerable
	{
		/// <summary>
		/// Adds an integer attribute. </summary>
		/// <param name="key"> the attribute id
		/// </param>
		/// <param name="val"> the integer value
		/// </param>
		internal void AddInteger(int key, int val)
		{
			// Entries are appended without a key check, so duplicate keys are kept. The
			// single-value getters return the first match.
			AttributeEntry attrib = new AttributeEntry(key, AttributeEntry.AttributeDataType.kSWAN_ATTRIB_INTEGER, val);
			attributes_.Add(attrib);
		}

		/// <summary>
		/// Adds a boolean attribute. </summary>
		/// <param name="key"> the attribute id
		/// </param>
		/// <param name="val"> the boolean value
		/// </param>
		internal void AddBoolean(int key, bool val)
		{
			AttributeEntry attrib = new AttributeEntry(key, AttributeEntry.AttributeDataType.kSWAN_ATTRIB_BOOLEAN, val);
			attributes_.Add(attrib);
		}

		/// <summary>
		/// Adds a string attribute. </summary>
		/// <param name="key"> the attribute id
		/// </param>
		/// <param name="val"> the string value
		/// </param>
		internal void AddString(int key, string val)
		{
			AttributeEntry attrib = new AttributeEntry(key, AttributeEntry.AttributeDataType.kSWAN_ATTRIB_STRING, val);
			attributes_.Add(attrib);
		}

		/// <summary>
		/// Adds a protected string attribute. </summary>
		/// <param name="key"> the attribute id
		/// </param>
		/// <param name="val"> the string value </param>
		internal void AddEncryptedString(int key, ProtectedString val)
		{
			AttributeEntry attrib = new AttributeEntry(key, AttributeEntry.AttributeDataType.kSWAN_ATTRIB_STRINGENCR, val);
			attributes_.Add(attrib);
		}

		/// <summary>
		/// This method streams the attributes.
		/// </summary>
		/// <param name="sos"> the stream to the server
		/// </param>
		internal void Serialize(WireWriter sos)
		{
			// Entries are written in insertion order, after their count.
			int numAttribs = attributes_.Count;
			sos.WriteInt(numAttribs);
			for (int i = 0; i < numAttribs; i++)
			{
				((AttributeEntry) attributes_[i]).Serialize(sos);
			}
		}

		/// <summary>
		/// This method reads the attributes.
		/// </summary>
		/// <param name="sis"> the input stream from the server
		/// </param>
		internal void Deserialize(WireReader sis)
		{
			int count = sis.ReadInt();

			// The entries are cleared only after the count is read. A failure inside the loop
			// leaves a partly filled map.
			attributes_.Clear();

			for (int i = 0; i < count; i++)
			{
				AttributeEntry attrib = new AttributeEntry();
				attrib.Deserialize(sis);
				attributes_.Add(attrib);
			}
		}

		/// <summary>
		/// This method checks to see if an attribute with the given value exists.
		/// </summary>
		/// <returns> true if exists </returns>
		internal bool ContainsValue(int key, object val)
		{
			for (int i = 0; i < attributes_.Count; i++)
			{
				AttributeEntry attrib = (AttributeEntry) attributes_[i];
				// Values are compared with Equals on the boxed value, so a stored int 5 does not
				// match a long 5.
				if (attrib.key_ == key && attrib.value_.Equals(val))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// This method returns the attribute value. </summary>
		/// <param name="key"> The attribute id of the Administration Verb. </param>
		/// <returns> the string value of the attribute if exists, otherwise an empty
		/// 	   string. </returns>
		internal string GetString(int key)
		{
			for (int i = 0; i < attributes_.Count; i++)
			{
				AttributeEntry attrib = (AttributeEntry) attributes_[i];
				if (attrib.key_ == key)
				{
					// This throws InvalidCastException when the first entry with this key holds an
					// int or a bool.
					return (string) attrib.value_;
				}
			}
			// A missing key yields an empty string, never null.
			return string.Empty;
		}

		/// <summary>
		/// This method returns the attribute value. </summary>
		/// <param name="key"> The attribute id of the Administration Verb. </param>
		/// <returns> A protected string of the value of the attribute if exists, otherwise an empty
		/// 	   string. </returns>
		internal ProtectedString GetEncryptedString(int key)
		{
			for (int i = 0; i < attributes_.Count; i++)
			{
				AttributeEntry attrib = (AttributeEntry) attributes_[i];
				if (attrib.key_ == key)
				{
					// Values read from the server are always plain strings, because Deserialize
					// has no encrypted type. They are wrapped here.
					if (attrib.value_ is ProtectedString)
					{
						return (ProtectedString) attrib.value_;
					}
					else
					{
						return new ProtectedString((string) attrib.value_);
					}
				}
			}
			return new ProtectedString(string.Empty);
		}

		/// <summary>
		/// This method returns the first attribute value.
		/// </summary>
		/// <param name="key"> the attribute id
		/// </param>
		/// <returns> the first value </returns>
		internal object GetObject(int key)
		{
			// This behaves the same as FindObject. Both return null for a missing key.
			for (int i = 0; i < attributes_.Count; i++)
			{
				AttributeEntry attrib = (AttributeEntry) attributes_[i];
				if (attrib.key_ == key)
				{
					return attrib.value_;
				}
			}
			return null;
		}

		/// <summary>
		/// This method returns the first attribute value.
		/// </summary>
		/// <param name="key"> the attribute id
		/// </param>
		/// <returns> the first value </returns>
		internal object FindObject(int key)
		{
			for (int i = 0; i < attributes_.Count; i++)
			{
				AttributeEntry attrib = (AttributeEntry) attributes_[i];
				if (attrib.key_ == key)
				{
					return attrib.value_;
				}
			}
			return null;
		}

		/// <summary>
		/// This method returns all attribute values from leftmost to right for
		/// the attribute id.
		/// </summary>
		/// <param name="key"> the attribute id
		/// </param>
		/// <returns> the attribute values in an object array </returns>
		internal object[] GetAllObjects(int key)
		{
			ArrayList attributes = new ArrayList();
			for (int i = 0; i < attributes_.Count; i++)
			{
				AttributeEntry attrib = (AttributeEntry) attributes_[i];
				if (attrib.key_ == key)
				{
					attributes.Add(attrib.value_);
				}
			}
			// With no match the result is null, not an empty array.
			int size = attributes.Count;
			if (size > 0)
			{
				object[] values = new object[size];
				attributes.CopyTo(0,values,0,attributes.Count);
				return values;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// This method returns all String attribute values from leftmost to right for
		/// the attribute id.
		/// </summary>
		/// <param name="key"> the attribute id
		/// </param>
		/// <returns> the attribute values in a String collection </returns>
		internal string[] GetAllStrings(int key)
		{
			ArrayList attributes = new ArrayList();
			for (int i = 0; i < attributes_.Count; i++)
			{
				AttributeEntry attrib = (AttributeEntry) attributes_[i];
				if (attrib.key_ == key)
				{
					attributes.Add(attrib.value_);
				}
			}
			int size = attributes.Count;
			if (size > 0)
			{
				string[] values = new string[size];
				// This throws if any matched value is not a string, e.g. an integer stored under
				// the same key.
				attributes.CopyTo(0,values,0,attributes.Count);
				return values;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// This method returns the number of attributes. </summary>
		/// <returns> the number of attributes </returns>
		internal int GetCount()
		{
			return attributes_.Count;
		}

		/// <summary>
		/// The enumerator yields AttributeEntry objects in insertion order.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator()
		{
			return attributes_.GetEnumerator();
		}

		private System.Collections.ArrayList attributes_ = new System.Collections.ArrayList();
	}

}
