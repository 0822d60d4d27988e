namespace App.Resources
{
	using System;
	using System.Collections.Generic;
	using App.Core;
	using BriveNia.SuiteAnalyticsConnect;
	using ConnectionPooling;

	/// <summary>
	/// One result-set column: its description and one value holder per fetched row. The base class
	/// reads a value with the generic decoder for its wire type; subclasses handle strings, decimals
	/// and long data.
	/// </summary>
	internal abstract class Column
	{
		private ColumnCollection columns_;

		private int ordinal_;

		private ICredential serviceType_;

		private List<DataValue> rows_ = new List<DataValue>();

		internal int ColumnSize;

		internal int Precision;

		internal int Scale;

		internal string ColumnName;

		internal string BaseCatalogName;

		internal string BaseSchemaName;

		internal string BaseTableName;

		internal string BaseColumnName;

		internal string TypeName;

		internal TriState IsUnique;

		internal TriState IsKeyColumn;

		internal TriState AllowDBNull;

		internal TriState IsAliased;

		internal TriState IsExpression;

		internal TriState IsIdentity;

		internal TriState IsAutoIncrement;

		internal TriState IsRowVersion;

		internal TriState IsHidden;

		internal TriState IsLong;

		internal TriState IsReadOnly;

		/// <summary>ordinal is the 1-based position in the result set.</summary>
		internal Column(ColumnCollection columns, int ordinal, ICredential serviceType, int length, int precision, int scale)
		{
			columns_ = columns;
			ordinal_ = ordinal;
			serviceType_ = serviceType;
			ColumnSize = length;
			Precision = precision;
			Scale = scale;
		}

		internal ColumnCollection GetCollection()
		{
			return columns_;
		}

		internal int GetOrdinal()
		{
			return ordinal_;
		}

		internal ICredential GetServiceType()
		{
			return serviceType_;
		}

		internal SspDataType GetWireType()
		{
			return ProviderBase.MapRsrvcToSspType(serviceType_);
		}

		/// <summary>The value holder of the current row.</summary>
		internal DataValue dataValue
		{
			get
			{
				int row = CurrentRow();
				if (rows_[row] == null)
				{
					rows_[row] = new DataValue();
				}
				return rows_[row];
			}
		}

		/// <summary>Replaces the current row's holder; null clears the value.</summary>
		internal void SetData(DataValue value)
		{
			rows_[CurrentRow()] = value;
		}

		private int CurrentRow()
		{
			int row = columns_.GetCurrentRow();
			while (rows_.Count <= row)
			{
				rows_.Add(null);
			}
			return row;
		}

		internal void ClearRows()
		{
			rows_.Clear();
		}

		public virtual void readObjectAndIndicatorFrom(WireReader reader)
		{
			SspIndicator indicator = reader.ReadIndicator();
			if (indicator.isData() || indicator == SspIndicator.kSSP_INDICATOR_UNKNOWN)
			{
				SetData(ProviderBase.ReadValue(reader, GetWireType(), serviceType_));
			}
			else if (indicator == SspIndicator.kSSP_INDICATOR_NULL)
			{
				dataValue.ValueType = DataTypeCode.DBNull;
			}
			else
			{
				serviceError(indicator);
			}
		}

		/// <summary>An indicator the protocol does not define.</summary>
		internal void serviceError(object indicator)
		{
			throw OpenAccessException.FromCode(ErrorCode.SSP_UNEXPECTED_VALUE);
		}

		public virtual bool isLong()
		{
			return false;
		}

		internal virtual DataValue GetValue()
		{
			return dataValue;
		}

		internal virtual bool IsNullValue()
		{
			return dataValue.ValueType == DataTypeCode.DBNull;
		}

		internal virtual void ClearLength()
		{
		}

		/// <summary>The current row's value, fetching lazy data unless the column is null.</summary>
		internal DataValue GetData()
		{
			return IsNullValue() ? dataValue : GetValue();
		}

		internal Type ExposedType
		{
			get { return TypeConversion.ToClrType(TypeConversion.FromServiceType(serviceType_)); }
		}

		internal string GetDataTypeName()
		{
			return TypeName != null ? TypeName : TypeConversion.FromServiceType(serviceType_).ToString();
		}

		internal int GetProviderType()
		{
			return (int) TypeConversion.FromServiceType(serviceType_);
		}

		/// <summary>GetBytes: copies from fieldOffset; a null buffer asks for the total length.</summary>
		internal long ReadData(long fieldOffset, byte[] buffer, int bufferOffset, int length)
		{
			byte[] data = GetData().GetBytes();
			if (buffer == null)
			{
				return data.Length;
			}
			int count = (int) Math.Max(0, Math.Min(length, data.Length - fieldOffset));
			if (count > 0)
			{
				Array.Copy(data, fieldOffset, buffer, bufferOffset, count);
			}
			return count;
		}

		/// <summary>GetChars: as ReadData for bytes, over the value's text.</summary>
		internal long ReadData(long fieldOffset, char[] buffer, int bufferOffset, int length)
		{
			string data = GetData().GetString();
			if (buffer == null)
			{
				return data.Length;
			}
			int count = (int) Math.Max(0, Math.Min(length, data.Length - fieldOffset));
			if (count > 0)
			{
				data.CopyTo((int) fieldOffset, buffer, bufferOffset, count);
			}
			return count;
		}
	}

	/// <summary>A column of a scalar type (numbers, dates, binary), decoded by ProviderBase.ReadValue.</summary>
	internal sealed class ValueColumn : Column
	{
		internal ValueColumn(ColumnCollection columns, int ordinal, ICredential serviceType, int length, int precision, int scale) : base(columns, ordinal, serviceType, length, precision, scale)
		{
		}
	}
}
