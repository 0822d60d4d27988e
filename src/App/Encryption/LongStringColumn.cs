/*
 * Reads a long character column as a string by pulling its data from the command in pooled-buffer
 * chunks and decoding them with the column's server encoding.
 */
namespace App.Encryption
{
	using BriveNia.SuiteAnalyticsConnect;
	using BriveNia;
	using System.Text;
	using System;

	internal class LongStringColumn : global::App.Security.LongDataColumn
	{
		internal const string footprint = "$Revision$";
		
		private global::App.Core.ServerEncoding encoding_;
		
		public override int readLongData(global::App.Core.WireReader sis, byte[] bytes, int offset, int length)
		{
			return sis.ReadCharChunk(bytes, offset, length);
		}
		
		internal LongStringColumn(global::App.Resources.ColumnCollection columns, int ordinal, global::App.Core.ICredential credential, int sqlType, int precision, int scale, global::App.Core.ServerEncoding encoding) : base(columns, ordinal, credential, sqlType, precision, scale)
		{
			encoding_ = encoding;
		}
		
		internal override bool IsNullValue()
		{
			if (!(dataValue.IsInitialized))
			{
				return ReadLength() < 0;
			}
			return base.IsNullValue();
		}
		
		protected override object ReadValue()
		{
			OpenAccessCommand command = GetCollection().GetCommand();
			// Nullness is checked only when the length is already cached, so no separate length
			// request is sent just for this test.
			if (HasLength() && IsNullValue())
			{
				return System.DBNull.Value;
			}
			byte[] buffer = global::App.Core.BufferPool.GetBuffer();
			try
			{
				StringBuilder builder = new StringBuilder();
				int offset = 0;
				int read;
				global::App.Core.SspIndicator indicator;
				// One Decoder serves every chunk, so a multi-byte character split across two
				// chunks is still decoded correctly.
				Decoder decoder = encoding_.realEncoding.GetDecoder();
				do
				{
					// offset is the count of bytes already read and tells the command where in the
					// value to continue.
					indicator = command.ReadLongData(this, offset, buffer, 0, buffer.Length, out read);
					if (read > 0)
					{
						offset += read;
						char[] chars = new char[decoder.GetCharCount(buffer, 0, read)];
						decoder.GetChars(buffer, 0, read, chars, 0);
						builder.Append(chars);
					}
				}
				while (read > 0 && indicator != global::App.Core.SspIndicator.kSSP_INDICATOR_OK);
				object result;
				if (indicator == global::App.Core.SspIndicator.kSSP_INDICATOR_NULL)
				{
					result = System.DBNull.Value;
				}
				else
				{
					result = builder.ToString();
				}
				return result;
			}
			finally
			{
				global::App.Core.BufferPool.ReturnBuffer(buffer);
			}
		}
	}
}
