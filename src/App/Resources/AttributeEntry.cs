namespace App.Resources
{
	using System;
	using App.Core;
	using ConnectionPooling;

	/// <summary>
	/// SuiteAnalytics Connect driver's administration verb attribute.  The class
	/// contains information on the key (the SSP attribute id), its type
	/// and value.
	/// </summary>
	internal class AttributeEntry
	{
		/// <summary>
		/// Used before Deserialize. Until then type_ is 0, which is kSWAN_ATTRIB_STRINGENCR.
		/// </summary>
		internal AttributeEntry()
		{
		}

		/// <summary>
		/// Initialize this instance with delegate parameters. </summary>
		/// <param name="key"> the attribute id
		/// </param>
		/// <param name="type"> the attribute value type
		/// </param>
		/// <param name="value"> the attribute value
		/// </param>
		internal AttributeEntry(int key, AttributeDataType type, object value)
		{
			key_ = key;
			type_ = type;
			value_ = value;
		}

		/// <summary>
		/// This method streams itself from the object's client to the server. </summary>
		/// <param name="sos"> the output stream to the server
		/// </param>
		internal void Serialize(WireWriter sos)
		{
			// The wire order is key, type tag, then value. The tag values 3, 4 and 12 are what the
			// server reads.
			sos.WriteCompactInt(key_);
			switch (type_)
			{
				case AttributeDataType.kSWAN_ATTRIB_INTEGER:
				{
					sos.WriteCompactInt((int) type_);
					sos.WriteInt((int) value_);
				}
				break;
				case AttributeDataType.kSWAN_ATTRIB_STRING:
				{
					sos.WriteCompactInt((int) type_);
					sos.WriteString((string) value_);
				}
				break;
				// The value is a ProtectedString written with WriteLob, under the plain string
				// tag.
				case AttributeDataType.kSWAN_ATTRIB_STRINGENCR:
				{
					sos.WriteCompactInt((int) AttributeDataType.kSWAN_ATTRIB_STRING); // protocol issue, so send out as a string
					sos.WriteProtectedString((ProtectedString) value_);
				}
				break;
				case AttributeDataType.kSWAN_ATTRIB_BOOLEAN:
				{
					sos.WriteCompactInt((int) type_);
					// A boolean is sent as one byte, 1 or 0.
					if ((bool) value_)
					{
						sos.WriteByte(1);
					}
					else
					{
						sos.WriteByte(0);
					}
				}
				break;
				default:
					throw BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromCode(ErrorCode.INTERNALERR_1);
			}
		}

		/// <summary>
		/// This method streams itself from the server over to the object's client. </summary>
		/// <param name="sis"> the input stream from the server
		/// </param>
		internal void Deserialize(WireReader sis)
		{
			key_ = sis.ReadCompactInt();
			type_ = (AttributeDataType) sis.ReadCompactInt();
			// There is no case for the encrypted type, so an encrypted entry comes back from the
			// server as a plain string.
			switch (type_)
			{
				case AttributeDataType.kSWAN_ATTRIB_INTEGER:
				{
					value_ = sis.ReadInt();
					break;
				}
				case AttributeDataType.kSWAN_ATTRIB_STRING:
				{
					value_ = sis.ReadString();
					break;
				}
				case AttributeDataType.kSWAN_ATTRIB_BOOLEAN:
				{
					// Any nonzero byte is read as true.
					if (sis.ReadByte() != 0)
					{
						value_ = true;
					}
					else
					{
						value_ = false;
					}
					break;
				}
				default:
					throw BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromCode(ErrorCode.INTERNALERR_2);
			}
		}

		/// <summary>
		/// AttributeDataType indicates the attribute value type, which can be
		/// one of the following:
		/// <ul>
		/// <li>kSWAN_ATTRIB_INTEGER
		/// <li>kSWAN_ATTRIB_STRING
		/// <li>kSWAN_ATTRIB_BOOLEAN
		/// <li>kSWAN_ATTRIB_STRINGENCR
		/// </ul>
		/// </summary>
		internal enum AttributeDataType : int
		{
			/// <summary>
			/// An attribute value can be a String, an Integer or a Boolean.
			/// </summary>
			kSWAN_ATTRIB_INTEGER = 3,
			/// <summary>
			/// An attribute value can be a String, an Integer or a Boolean.
			/// </summary>
			kSWAN_ATTRIB_STRING = 4,
			/// <summary>
			/// An attribute value can be a String, an Integer or a Boolean.
			/// </summary>
			kSWAN_ATTRIB_BOOLEAN = 12,
			/// <summary>
			/// A value to indicate that the Attribute contains an encrypted string.
			/// </summary>
			kSWAN_ATTRIB_STRINGENCR = 0
		}

		/// <summary>
		/// This variable indicates the ID of the attribute.
		/// </summary>
		internal int key_;

		/// <summary>
		/// The value type of the attribute.
		/// </summary>
		internal AttributeDataType type_;

		/// <summary>
		/// The actual attribute's value.
		/// </summary>
		internal object value_;
	}

}
