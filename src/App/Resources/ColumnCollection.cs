/*
 * Turns the server's column descriptors into typed Column objects and keeps the rows of one fetch
 * for them. The constructor picks a column class per server type and fills its schema fields from
 * the descriptor values. defineNormalVariables writes the non-long column layout and
 * readNormalVariables reads each row in that same order. Columns store values by the shared
 * current row, so every Column read or write lands in the row that currentRow_ names.
 */
namespace App.Resources
{
	using System;
	using System.Collections;
	using App.Core;
	using App.Encryption;
	using App.Security;
	using BriveNia.SuiteAnalyticsConnect;
	using ConnectionPooling;

	/// <summary>
	/// The columns of one result set and the rows of the last fetch. Rows are read row-major, every
	/// non-long column in column order; long columns are fetched later, one row at a time.
	/// </summary>
	internal class ColumnCollection : ArrayList, IVariableCollection
	{
		private OpenAccessCommand command_;

		/// <summary>
		/// Zero-based row that every Column's dataValue and SetData index into; the reader moves it
		/// with SetCurrentRow.
		/// </summary>
		private int currentRow_;

		/// <summary>
		/// Set only by readNormalVariables; stays 0 until the first fetch.
		/// </summary>
		private int rowCount_;

		/// <summary>Builds one column per describe set; ENCODING names resolve through the session.</summary>
		internal ColumnCollection(OpenAccessCommand command, ColumnDescriptorCollection[] describe)
		{
			command_ = command;
			for (int i = 0; i < describe.Length; i++)
			{
				ColumnDescriptorCollection d = describe[i];
				// A missing descriptor value reads as 0 through IntOf.
				ICredential type = (ICredential) IntOf(d.GetValue(ColumnDescriptorId.kRSRVC_DID_TYPE));
				int length = IntOf(d.GetValue(ColumnDescriptorId.kRSRVC_DID_LENGTH));
				ServerEncoding encoding = command.Connection.session_.ConnectionContext.GetServerEncoding(TextOf(d.GetValue(ColumnDescriptorId.kRSRVC_DID_ENCODING)));
				// The ordinal is 1-based, so the first descriptor set becomes column 1.
				Column column = CreateColumn(i + 1, type, length, IntOf(d.GetValue(ColumnDescriptorId.kRSRVC_DID_SCALE)), encoding);
				// The schema table holds the precision as Int16; long columns report an int32 length.
				column.Precision = Math.Min(length, short.MaxValue);
				column.BaseColumnName = TextOf(d.GetValue(ColumnDescriptorId.kRSRVC_DID_NAME));
				column.ColumnName = TextOf(d.GetValue(ColumnDescriptorId.kRSRVC_DID_LABEL));
				// A null or empty label falls back to the base name, e.g. an unlabelled column
				// NAME is exposed as NAME.
				if (string.IsNullOrEmpty(column.ColumnName))
				{
					column.ColumnName = column.BaseColumnName;
				}
				column.BaseCatalogName = TextOf(d.GetValue(ColumnDescriptorId.kRSRVC_DID_CATALOG_NAME));
				column.BaseSchemaName = TextOf(d.GetValue(ColumnDescriptorId.kRSRVC_DID_SCHEMA_NAME));
				column.BaseTableName = TextOf(d.GetValue(ColumnDescriptorId.kRSRVC_DID_TABLE_NAME));
				column.TypeName = TextOf(d.GetValue(ColumnDescriptorId.kRSRVC_DID_TYPE_NAME));
				// NULLABLE: 0 no, 1 yes, 2 unknown; UPDATABLE: 0 read-only, 1 writable, 2 unknown.
				column.AllowDBNull = Flag(d.GetValue(ColumnDescriptorId.kRSRVC_DID_NULLABLE), false);
				// Flag maps null or 2 to NULL; otherwise UPDATABLE 0 gives IsReadOnly TRUE and 1
				// gives FALSE, while NULLABLE 0 gives AllowDBNull FALSE and 1 gives TRUE.
				column.IsReadOnly = Flag(d.GetValue(ColumnDescriptorId.kRSRVC_DID_UPDATABLE), true);
				column.IsAutoIncrement = Flag(d.GetValue(ColumnDescriptorId.kRSRVC_DID_AUTO_UNIQUE_VALUE), false);
				// COLUMNFLAGS: the server's row id (key) and row version columns.
				object flags = d.GetValue(ColumnDescriptorId.kRSRVC_DID_COLUMNFLAGS);
				// Without COLUMNFLAGS, IsKeyColumn and IsRowVersion keep whatever value they
				// already hold.
				if (flags != null)
				{
					column.IsKeyColumn = (IntOf(flags) & DriverFlags.kRSRVC_DID_COLUMNFLAGS_ISROWID) != 0 ? TriState.TRUE : TriState.FALSE;
					column.IsRowVersion = (IntOf(flags) & DriverFlags.kRSRVC_DID_COLUMNFLAGS_ISROWVER) != 0 ? TriState.TRUE : TriState.FALSE;
				}
				// IsLong is filled from isLong() only while it still holds NULL, so a value the
				// column class set stays.
				if (column.IsLong == TriState.NULL)
				{
					column.IsLong = column.isLong() ? TriState.TRUE : TriState.FALSE;
				}
				Add(column);
			}
		}

		/// <summary>Picks the column class for a server type.</summary>
		private Column CreateColumn(int ordinal, ICredential type, int length, int scale, ServerEncoding encoding)
		{
			switch (type)
			{
				case ICredential.kRSRVC_TYPE_CHAR:
				case ICredential.kRSRVC_TYPE_WCHAR:
				case ICredential.kRSRVC_TYPE_GRAPHIC:
					// Length is passed for both size and precision; the constructor then caps the
					// precision.
					return new BoundedStringColumn(this, ordinal, type, length, length, scale, encoding);
				case ICredential.kRSRVC_TYPE_VARCHAR:
				case ICredential.kRSRVC_TYPE_WVARCHAR:
				case ICredential.kRSRVC_TYPE_VARGRAPHIC:
					return new UnboundedStringColumn(this, ordinal, type, length, length, scale, encoding);
				case ICredential.kRSRVC_TYPE_LONGVARCHAR:
				case ICredential.kRSRVC_TYPE_WLONGVARCHAR:
				case ICredential.kRSRVC_TYPE_LONGVARGRAPHIC:
					return new LongStringColumn(this, ordinal, type, length, length, scale, encoding);
				case ICredential.kRSRVC_TYPE_LONGVARBINARY:
					// Long binary is the only long type built without a server encoding.
					return new LongDataColumn(this, ordinal, type, length, length, scale);
				case ICredential.kRSRVC_TYPE_CLOB:
					return new ClobColumn(this, ordinal, type, length, length, scale, encoding);
				case ICredential.kRSRVC_TYPE_NUMERIC:
				case ICredential.kRSRVC_TYPE_DECIMAL:
					return new DecimalAccessor(this, ordinal, type, length, length, scale);
				case ICredential.kRSRVC_TYPE_BIGINT:
					return new Int64Accessor(this, ordinal, type, length, length, scale);
				default:
					// Every other type, including unlisted ones, uses the generic decoder.
					return new ValueColumn(this, ordinal, type, length, length, scale);
			}
		}

		private static int IntOf(object value)
		{
			return value == null ? 0 : Convert.ToInt32(value);
		}

		private static string TextOf(object value)
		{
			// Values that are neither char[] nor string fail the cast; null stays null.
			return value is char[] ? new string((char[]) value) : (string) value;
		}

		private static TriState Flag(object value, bool zeroMeansTrue)
		{
			int flag = value == null ? 2 : Convert.ToInt32(value);
			// Any other non-zero value counts like 1, e.g. NULLABLE 3 gives TRUE.
			return flag == 2 ? TriState.NULL : ((flag == 0) == zeroMeansTrue) ? TriState.TRUE : TriState.FALSE;
		}

		internal OpenAccessCommand GetCommand()
		{
			return command_;
		}

		internal Column GetColumn(int index)
		{
			return (Column) this[index];
		}

		internal int GetCount()
		{
			return Count;
		}

		internal int GetCurrentRow()
		{
			return currentRow_;
		}

		internal void SetCurrentRow(int row)
		{
			currentRow_ = row;
		}

		internal long GetRowCount()
		{
			return rowCount_;
		}

		/// <summary>Exact name first, then ignoring case; -1 when absent.</summary>
		internal int IndexOf(string name)
		{
			// For columns "id" and "ID", "ID" finds index 1 on the exact pass, while "Id" finds
			// index 0 on the case-insensitive pass.
			for (int pass = 0; pass < 2; pass++)
			{
				for (int i = 0; i < Count; i++)
				{
					if (string.Equals(GetColumn(i).ColumnName, name, pass == 0 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
					{
						return i;
					}
				}
			}
			return -1;
		}

		internal bool hasLongVariables()
		{
			// True when at least one column reports isLong().
			return countNormalVariables() < Count;
		}

		public bool hasNormalVariables()
		{
			return countNormalVariables() > 0;
		}

		public int countNormalVariables()
		{
			int count = 0;
			foreach (Column column in this)
			{
				if (!column.isLong())
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>Per normal column, the parameter descriptor layout with kind CURSOR.</summary>
		public void defineNormalVariables(WireWriter writer)
		{
			foreach (Column column in this)
			{
				if (!column.isLong())
				{
					// Written in column order with long columns skipped; readNormalVariables must
					// read values in this same order.
					writer.WriteCompactInt(column.GetOrdinal());
					writer.WriteCompact((int) column.GetWireType());
					writer.WriteCompact((int) column.GetServiceType());
					writer.WriteCompact((int) SspBindKind.kSSP_KIND_CURSOR);
					writer.WriteCompactInt(column.ColumnSize);
					// Each entry carries an empty name.
					writer.WriteString("");
					writer.WriteCompactInt(column.Precision);
					writer.WriteCompactInt(column.Scale);
				}
			}
		}

		/// <summary>Reads rowCount rows into fresh holders; long columns are reset for lazy reads.</summary>
		public void readNormalVariables(WireReader reader, int rowCount)
		{
			foreach (Column column in this)
			{
				// Long columns are cleared too, so values from the previous fetch do not remain
				// for any row.
				column.ClearRows();
				column.ClearLength();
			}
			for (int row = 0; row < rowCount; row++)
			{
				// Columns read into the row named by currentRow_, so it must move before each row.
				// With columns A, long B and C and two rows, the order read is A0, C0, A1, C1.
				currentRow_ = row;
				foreach (Column column in this)
				{
					if (!column.isLong())
					{
						column.readObjectAndIndicatorFrom(reader);
					}
				}
			}
			rowCount_ = rowCount;
			// Leaves the first fetched row current for the reader.
			currentRow_ = 0;
		}

		/// <summary>Result columns have no input values.</summary>
		public void writeInputVariables(WireWriter writer, int paramSet)
		{
		}

		/// <summary>Result columns have no output values.</summary>
		public void readOutputVariables(WireReader reader)
		{
		}
	}
}
