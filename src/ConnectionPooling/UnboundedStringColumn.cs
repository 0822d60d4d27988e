/*
 * Reads a string column value from the row stream with no length cap, decoding it with the server
 * encoding; it differs from BoundedStringColumn only in using GetVarString instead of a read
 * limited to ColumnSize.
 */
namespace ConnectionPooling
{
	using BriveNia.SuiteAnalyticsConnect;

	internal class UnboundedStringColumn : global::App.Resources.Column
	{
		private global::App.Core.ServerEncoding encoding_;
		
		internal UnboundedStringColumn(global::App.Resources.ColumnCollection columns, int ordinal, global::App.Core.ICredential credential, int sqlType, int precision, int scale, global::App.Core.ServerEncoding encoding) : base(columns, ordinal, credential, sqlType, precision, scale)
		{
			encoding_ = encoding;
		}
		
		public override void readObjectAndIndicatorFrom(global::App.Core.WireReader reader)
		{
			global::App.Core.SspIndicator indicator = reader.ReadIndicator();
			// Text follows only for a non-negative or UNKNOWN indicator; NULL sets DBNull and any
			// other value clears the data.
			if (indicator.IndicatorValue() >= 0 || indicator == global::App.Core.SspIndicator.kSSP_INDICATOR_UNKNOWN)
			{
				dataValue.Initialize(reader.GetVarString(encoding_));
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
