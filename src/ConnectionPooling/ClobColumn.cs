/*
 * Treats the bytes stored for the column as a CLOB locator and, on the first GetValue, reads the
 * whole text from the session in pooled-buffer chunks, decoding them through a ChunkedDecoder and
 * caching the string in dataValue.
 */
namespace ConnectionPooling
{
	using BriveNia.SuiteAnalyticsConnect;

	internal class ClobColumn : global::App.Resources.Column
	{
		internal const string footprint = "$Revision$";
		
		private global::App.Core.ServerEncoding encoding_;
		
		internal ClobColumn(global::App.Resources.ColumnCollection columns, int ordinal, global::App.Core.ICredential credential, int sqlType, int precision, int scale, global::App.Core.ServerEncoding encoding) : base(columns, ordinal, credential, sqlType, precision, scale)
		{
			// The text has no fixed bound, so the size is reported as int.MaxValue.
			ColumnSize = int.MaxValue;
			encoding_ = encoding;
		}
		
		internal override global::App.Resources.DataValue GetValue()
		{
			if (!(dataValue.IsInitialized))
			{
				dataValue.Initialize(ReadClob());
				dataValue.ValueType = global::App.Resources.DataTypeCode.String;
			}
			return dataValue;
		}
		
		private string ReadClob()
		{
			global::App.Core.LobLocator lob = new global::App.Core.LobLocator(global::App.Core.LobType.kSSP_LOBTYPE_CLOB, dataValue.GetBytes(), encoding_);
			OpenAccessConnection connection = GetCollection().GetCommand().Connection;
			byte[] buffer = global::App.Core.BufferPool.GetBuffer();
			try
			{
				System.Text.StringBuilder builder = new System.Text.StringBuilder();
				global::App.Resources.ChunkedDecoder decoder = new global::App.Resources.ChunkedDecoder(encoding_.realEncoding.GetDecoder(), builder);
				int offset = 0;
				int read;
				do
				{
					// offset counts the bytes already read and tells the session where to continue
					// in the LOB.
					read = connection.session_.ReadLobChunk(lob, offset, buffer, 0, buffer.Length);
					if (read > 0)
					{
						decoder.AppendBytes(buffer, 0, read);
						offset += read;
					}
				}
				while (read > 0 && lob.moreToCome == global::App.Core.FetchStatus.kSSPP_FETCH_MORETOCOME);
				return builder.ToString();
			}
			finally
			{
				global::App.Core.BufferPool.ReturnBuffer(buffer);
			}
		}
	}
}
