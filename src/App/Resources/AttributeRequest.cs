namespace App.Resources
{
	using App.Core;

	/// <summary>
	/// <para>This class encapsulates the SuiteAnalytics Connect driver's administration
	/// verbs.
	/// </para>
	/// </summary>
	internal class AttributeRequest
	{
		/// <summary>
		/// This constructor creates an instance of Administration Verb object.  Each Administration
		/// Verb object can be sent to the server to provide required information.
		/// </summary>
		/// <param name="verbId"> an unique Administration Verb ID which indicates which of the
		///     correct verb is being used. </param>
		/// <param name="entityType"> a type of the administration verb. </param>
		/// <param name="pkAttributes"> the attributes that define the entity. </param>
		/// <param name="attributes"> the attributes that need to be passed to the Server. </param>
		internal AttributeRequest(ServiceOperation verbId, int entityType, AttributeMap pkAttributes, AttributeMap attributes)
		{
			this.EntityId = verbId;
			this.entityType = entityType;
			this.pkAttributes = pkAttributes;
			this.attributes = attributes;
		}

		/// <summary>
		/// This method streams itself over to the connection to the server.
		/// </summary>
		/// <param name="sos"> the output stream to the server </param>
		internal virtual void Serialize(WireWriter sos)
		{
			// Stream 'this' verb structure
			//
			sos.WriteCompactInt((int) EntityId);
			// The field order here is what the server reads, so it must not change.
			sos.WritePackedInt(entityType);
			if (this.pkAttributes != null)
			{
				pkAttributes.Serialize(sos);
			}
			else
			{
				// A null map writes the same zero count as an empty AttributeMap, so the server
				// cannot tell the two apart.
				sos.WriteInt(0);
			}
			if (attributes != null)
			{
				attributes.Serialize(sos);
			}
			else
			{
				sos.WriteInt(0);
			}
		}

		/// <summary>
		/// This method streams itself from the connection to the server. </summary>
		/// <param name="sis"> the input stream from the server
		/// </param>
		internal virtual void Deserialize(WireReader sis)
		{
			// The reply order is return code, entity instances, then attributes. The attributes
			// are read last and replace whatever was sent.
			returnCode = sis.ReadUInt32();
			ReadEntityInstances(sis);
			attributes = new AttributeMap();
			attributes.Deserialize(sis);
		}

		/// <summary>
		/// Return the attributes of the Administration Verb.
		/// </summary>
		/// <returns> an instance of <code>AttributeMap</code> which contains the
		///     attributes information of the current verb.
		/// </returns>
		internal virtual AttributeMap GetAttributes()
		{
			return attributes;
		}

		internal ServiceOperation EntityId;
		internal int entityType;

		/// <summary>
		/// The attributes that define the entity.
		/// </summary>
		internal AttributeMap pkAttributes;

		/// <summary>
		/// Administration verbs are sent to the server as collections of attributes.
		/// </summary>
		internal AttributeMap attributes;

		internal uint returnCode;
		internal int nrEntityInstances;

		/// <summary>
		/// Each instance's id and attributes are read only to keep the stream aligned and are then
		/// dropped. Only the count is kept.
		/// </summary>
		private void ReadEntityInstances(WireReader sis)
		{
			nrEntityInstances = sis.ReadInt();
			for (int i = 0;i < nrEntityInstances;i++)
			{
				// EntityInstanceId
				sis.ReadCompactInt();

				// Attributes
				AttributeMap attributes = new AttributeMap();
				// This local map is not the field. The field is assigned later in Deserialize.
				attributes.Deserialize(sis);
			}
		}
	}

}
