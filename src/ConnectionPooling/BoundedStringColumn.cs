namespace ConnectionPooling
{
	using BriveNia.SuiteAnalyticsConnect;

	/// <summary>
	/// A string column whose decoded value is limited to ColumnSize.
	/// </summary>
	internal class BoundedStringColumn : global::App.Resources.Column
	{
		internal const string footprint = "$Revision$";
		
		private global::App.Core.ServerEncoding encoding_;
		
		internal BoundedStringColumn(global::App.Resources.ColumnCollection columns, int ordinal, global::App.Core.ICredential credential, int sqlType, int precision, int scale, global::App.Core.ServerEncoding encoding) : base(columns, ordinal, credential, sqlType, precision, scale)
		{
			encoding_ = encoding;
		}
		
		public override void readObjectAndIndicatorFrom(global::App.Core.q reader)
		{
			global::App.Core.h indicator = reader.d();
			// A non-negative indicator, or an unknown one, means a value follows on the wire and
			// must be read to stay in step with the stream.
			if (indicator.A() >= 0 || indicator == global::App.Core.h.kSSP_INDICATOR_UNKNOWN)
			{
				E().A(reader.A(encoding_, ColumnSize));
				E().ValueType = global::App.Resources.DataTypeCode.String;
			}
			else if (indicator == global::App.Core.h.kSSP_INDICATOR_NULL)
			{
				E().ValueType = global::App.Resources.DataTypeCode.DBNull;
			}
			else
			{
				// Any other negative indicator leaves no value to read and clears the stored
				// value.
				this.A((global::App.Resources.p) null);
			}
		}
	}
}
