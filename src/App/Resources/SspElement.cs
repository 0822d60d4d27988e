namespace App.Resources
{
	using System;
	using App.Core;

	/// <summary>
	/// This class defines the descriptor interface.
	/// </summary>
	internal abstract class SspElement : System.ICloneable
	{
		private ColumnDescriptorId id_;
		private SspDataType type_;
		private int length_;
		private object object_;
		public abstract object Clone();
		internal SspElement(SspDataType type, ColumnDescriptorId id, int length)
		{
			type_ = type;
			id_ = id;
			length_ = length;
		}

		/// <summary>
		/// This method streams the descriptor. </summary>
		/// <param name="sos"> output stream over which the descriptor will be streamed. </param>
		internal virtual void Serialize(WireWriter sos)
		{
			// The wire order is id, type, then length. The payload object is not written by this
			// method.
			sos.WriteCompactInt((int) id_);
			sos.WriteCompact((int) type_);
			sos.WriteCompactInt(length_);
		}
		/// <summary>
		/// Reading a descriptor is not supported.
		/// </summary>
		internal virtual void Deserialize(WireReader sis)
		{
			// Descriptors are only ever sent, never read.
			throw  BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromCode(ErrorCode.INTERNALERR_4);
		}
		/// <summary>
		/// This constructor leaves the id at its default value and the length at 0.
		/// </summary>
		protected SspElement(SspDataType type)
		{
			this.type_ = type;
		}
		internal ColumnDescriptorId GetElementId()
		{
			return id_;
		}
		internal int GetLength()
		{
			return length_;
		}
		internal object GetPayload()
		{
			return object_;
		}
		internal void SetPayload(object value)
		{
			object_ = value;
		}
	}

}
