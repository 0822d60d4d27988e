/*
 * Base column for long values that are fetched lazily from the command instead of being read with
 * the row. ReadLength asks the command for the value's length once and caches it; GetValue then
 * calls ReadValue on first use, which pulls the bytes in chunks and stores the result in
 * dataValue. Subclasses override ReadValue and readLongData to produce other types, such as text.
 */
namespace App.Security
{
	using BriveNia.SuiteAnalyticsConnect;
	using BriveNia;
	using System;

	internal class LongDataColumn : global::App.Resources.Column, global::App.Resources.IStreamableValue
	{
		internal const string footprint = "$Revision$";
		
		/// <summary>
		/// Boxed length cache: null means not yet asked, -1 means SQL NULL, and any other value is
		/// the length taken from the indicator.
		/// </summary>
		private object length_;
		
		public virtual void writePartialObjectOn(global::App.Core.WireWriter sos)
		{
		}
		
		public virtual void writeLongData(global::App.Core.WireWriter sos)
		{
		}
		
		public virtual void writeObjectOn(global::App.Core.WireWriter writer, int length)
		{
			writer.WriteCompactInt(this.GetOrdinal());
			writer.WriteCompact((int) base.GetWireType());
			writer.WriteCompactInt(length);
			// Always ends with an empty string; the data itself is not written here.
			writer.WriteString("");
		}
		
		public virtual int readLongData(global::App.Core.WireReader sis, byte[] bytes, int offset, int length)
		{
			return sis.ReadChunk(bytes, offset, length);
		}
		
		public override bool isLong()
		{
			return true;
		}
		
		internal LongDataColumn(global::App.Resources.ColumnCollection columns, int ordinal, global::App.Core.ICredential credential, int sqlType, int precision, int scale) : base(columns, ordinal, credential, sqlType, precision, scale)
		{
			IsLong = global::ConnectionPooling.TriState.TRUE;
		}
		
		internal override global::App.Resources.DataValue GetValue()
		{
			if (!(dataValue.IsInitialized))
			{
				dataValue.Initialize(ReadValue());
			}
			return base.GetValue();
		}
		
		internal override bool IsNullValue()
		{
			if (!(dataValue.IsInitialized))
			{
				return ReadLength() < 0;
			}
			return base.IsNullValue();
		}
		
		bool global::App.Resources.IStreamableValue.isNull()
		{
			return IsNullValue();
		}
		
		internal override void ClearLength()
		{
			// Dropping the cache makes the next ReadLength ask the command again.
			length_ = null;
		}
		
		protected virtual object ReadValue()
		{
			OpenAccessCommand command = GetCollection().GetCommand();
			int offset = 0;
			int read;
			global::App.Core.SspIndicator indicator;
			int remaining = ReadLength();
			if (remaining > 0)
			{
				int position = 0;
				// The array is sized from the cached length, and each read fills it from position
				// onward; offset and position advance together.
				byte[] data = new byte[remaining];
				do
				{
					indicator = command.ReadLongData(this, offset, data, position, remaining, out read);
					if (read > 0)
					{
						offset += read;
						position += read;
						remaining -= read;
					}
				}
				while (read > 0 && indicator != global::App.Core.SspIndicator.kSSP_INDICATOR_OK);
				if (indicator == global::App.Core.SspIndicator.kSSP_INDICATOR_NULL)
				{
					return System.DBNull.Value;
				}
				else
				{
					return data;
				}
			}
			else if (remaining == 0)
			{
				// A zero length gives an empty array without calling the command; a negative one
				// means NULL.
				return new byte[0];
			}
			else
			{
				return System.DBNull.Value;
			}
		}
		
		protected bool HasLength()
		{
			return length_ != null;
		}
		
		protected virtual int ReadLength()
		{
			if (length_ == null)
			{
				int read;
				// A call with no buffer and zero length fetches only the indicator, whose value
				// carries the length.
				global::App.Core.SspIndicator indicator = GetCollection().GetCommand().ReadLongData(this, 0, null, 0, 0, out read);
				length_ = indicator == global::App.Core.SspIndicator.kSSP_INDICATOR_NULL ? - 1 : indicator.IndicatorValue();
			}
			return (int) length_;
		}
	}
}
