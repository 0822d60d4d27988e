/*
 * Reads a string column value from the row stream as the row is read, limiting the text to
 * ColumnSize and decoding it with the server encoding.
 */
namespace ConnectionPooling
{
	using BriveNia.SuiteAnalyticsConnect;

	internal class BoundedStringColumn : global::App.Resources.Column
	{
		internal const string footprint = "$Revision$";
		
		private global::App.Core.ServerEncoding encoding_;
		
		internal BoundedStringColumn(global::App.Resources.ColumnCollection columns, int ordinal, global::App.Core.ICredential credential, int sqlType, int precision, int scale, global::App.Core.ServerEncoding encoding) : base(columns, ordinal, credential, sqlType, precision, scale)
		{
			encoding_ = encoding;
		}
		
		public override void readObjectAndIndicatorFrom(global::App.Core.WireReader reader)
		{
			global::App.Core.SspIndicator indicator = reader.ReadIndicator();
			// A non-negative or UNKNOWN indicator means text follows; NULL marks DBNull without
			// reading a body, and any other indicator clears the data.
			if (indicator.IndicatorValue() >= 0 || indicator == global::App.Core.SspIndicator.kSSP_INDICATOR_UNKNOWN)
			{
				dataValue.Initialize(reader.GetString(encoding_, ColumnSize));
				dataValue.ValueType = global::App.Resources.DataTypeCode.String;
			}
			else if (indicator == global::App.Core.SspIndicator.kSSP_INDICATOR_NULL)
			{
				dataValue.ValueType = global::App.Resources.DataTypeCode.DBNull;
			}
			else
			{
				this.SetData(null);
			}
		}
	}
}
