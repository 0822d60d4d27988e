using System;
using System.Data;
using System.Data.Common;
using System.ComponentModel;
using System.Data.SqlTypes;
using App.Core;
using App.Resources;
using App.Security;
using ConnectionPooling;
using ExceptionFactory = ConnectionPooling.ExceptionFactory;

namespace BriveNia.SuiteAnalyticsConnect
{
	/// <summary>
	/// Represents a parameter in a OpenAccessCommand.
	/// </summary>
	/// <remarks>
	/// <para>This class cannot be inherited.
	/// </para>
	/// <para>Due to Microsoft DataRow behaviour and implementation, it is advised to use SqlDbType enumeration 
	/// as parameter type instead of OpenAccessDbType. OpenAccessDbType to SqlDbType type mapping is strict, when using
	/// DataRow.Update() parameter type can change due to some column type mapping rules and can lead to possible data loss.
	/// Use SqlDbType type as a type for parameter, if you understand the data-loss risk caused by OpenAccessDbType conversions and
	/// wish to go further -  use OpenAccessDbType as a parameter type.
	/// </para>
	/// </remarks>
	/// <example>
	/// The following example uses explicit OpenAccessParameter objects, suppose pic is an array of Byte objects.
	/// <code>
	/// public void CreateMyProc(OpenAccessConnection connection) 
	///	{
	///		OpenAccessCommand myCommand = new OpenAccessCommand("AddPat",connection);
	///		myCommand.CommandType = CommandType.StoredProcedure;
	///
	///		OpenAccessParameter myParm = myCommand.Parameters.Add("@Prmry_Key_val1",OpenAccessDbType.Int);
	///		myParm.Direction = ParameterDirection.Input;
	///		myParm.Value = 1;
	///		
	///		int imgSize = (int)(pic.Length - 1);
	///		myParm = myCommand.Parameters.Add("@pic", OpenAccessDbType.Blob, imgSize);
	///		myParm.Value = pic;
	///		
	///		connection.Open();
	///		myCommand.ExecuteNonQuery();
	///		connection.Close();
	///	}
	/// </code>
	/// </example>
	public sealed class OpenAccessParameter: DbParameter, IDbDataParameter, IDataParameter, ICloneable
	{
		/// <summary>
		/// Not intended for public use.
		/// </summary>
		internal const string footprint = "$Revision$"; 

		private object value_;

        private DataRowVersion sourceVersion_ = DataRowVersion.Current;
		private DbType dbType_;
		private bool dbTypeAssigned_;
		private OpenAccessTypeMap metaType;
		private ParameterDirection direction_ = ParameterDirection.Input;
		private bool nullable_;
		private byte precision_;
		private byte scale_;
		private int Size_;
		private string paramName_ = string.Empty;
		private object m_parent;
		private string sourceColumn_ = string.Empty;
		private bool sourceColumnNullMapping_;

		private OpenAccessDbType sqlnkType_;

		private ServerEncoding encoding_;

		private OpenAccessParameterStatus[] bindStatus_;

		private bool useSpecifiedPrecision = false;

		private bool useSpecifiedScale = false;

		internal int position;
        /// <summary> Constructs a OpenAccessParameter with default values. </summary>/// <returns/>
        public OpenAccessParameter() 
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="OpenAccessParameter"/> class.
		/// </summary>
		/// <param name="parameterName">The value to use for 
		/// <see cref="ParameterName"/>.</param>
		/// <param name="type">One of the <see cref="OpenAccessDbType"/> values. </param>
		/// <param name="size">The length of the parameter.</param>
		/// <param name="sourceColumn">The value to use for <see cref="SourceColumn"/></param>
		public OpenAccessParameter(string parameterName, OpenAccessDbType type, int size, string sourceColumn):this() 
		{
			ParameterName = parameterName;
			this.OpenAccessDbType = type;
			Size = size;
			SourceColumn = sourceColumn;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="OpenAccessParameter"/> class.
		/// </summary>
		/// <param name="parameterName">The value to use for 
		/// <see cref="ParameterName"/>.</param>
		/// <param name="type">One of the <see cref="OpenAccessDbType"/> values. </param>
		/// <param name="size">The length of the parameter.</param>
		public OpenAccessParameter(string parameterName, OpenAccessDbType type, int size):this() 
		{
			ParameterName = parameterName;
			this.OpenAccessDbType = type;
			Size = size;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="OpenAccessParameter"/> class.
		/// </summary>
		/// <param name="parameterName">The value to use for 
		/// <see cref="ParameterName"/>.</param>
		/// <param name="dbType">One of the <see cref="OpenAccessDbType"/> values. </param>
		/// <param name="size">The length of the parameter.</param>
		/// <param name="direction">One of the <see cref="ParameterDirection"/> values.</param>
		/// <param name="isNullable">Whether or not this <see cref="OpenAccessParameter"/> can be null.</param>
		/// <param name="precision">The total number of digits to the left and right of the 
		/// decimal point.</param>
		/// <param name="scale">The total number of decimal places to which Value is resolved.</param>
		/// <param name="sourceColumn">The name of the source column.</param>
		/// <param name="sourceVersion"> One of the <see cref="DataRowVersion"/> values.</param>
		/// <param name="paramValue">The value of the parameter.</param>
		public OpenAccessParameter(
			string parameterName, 
			OpenAccessDbType dbType, 
			int size, 
			ParameterDirection direction, 
			bool isNullable, 
			byte precision, 
			byte scale, 
			string sourceColumn, 
			DataRowVersion sourceVersion, 
			object paramValue) 
		{
			ParameterName = parameterName;
			this.OpenAccessDbType = dbType;
			Size = size;
			Direction = direction;
			SourceColumn = sourceColumn;
			SourceVersion = sourceVersion;
			IsNullable = isNullable;
			Precision = precision;
			Scale = scale;
			Value = paramValue;
		}

        /// <summary> Initializes an instance of OpenAccessParameter with the parameter name and a value. </summary>
        /// <param name="parameterName">Name of the parameter</param>
        /// <param name="value">Value of the parameter</param>
        public OpenAccessParameter(string parameterName, object value) 
		{
			ParameterName = parameterName;
			Value = value;
		}

		/// <summary> Initializes an instance of OpenAccessParameter with the parameter name, the <see cref="OpenAccessDbType"/> of the parameter. </summary>
		/// <param name="parameterName">Name of the parameter</param>
		/// <param name="type">On of the <see cref="OpenAccessDbType"/> values.</param>
		public OpenAccessParameter(string parameterName, OpenAccessDbType type) 
		{			
			ParameterName = parameterName;
			this.OpenAccessDbType = type;
		}
	    /// <summary>
		/// The <see cref="OpenAccessDbType"/> of the parameter.
		/// </summary>
		/// <remarks>
		/// When <see cref="OpenAccessDbType"/> when setting <see cref="OpenAccessDbType"/> automatically sets the OpenAccessDbType to the 
		/// appropriate OpenAccessDbType.
		/// </remarks>
		[ DbProviderSpecificTypePropertyAttribute(true)]
		public OpenAccessDbType OpenAccessDbType
		{
			get
			{
				if (metaType == null) 
				{
					metaType = GetMetaType();
				}
				// sqlnkType_ is refreshed on every read because ColumnSize, ColumnPrecision and
				// ColumnScale switch on it, not on the metaType.
				sqlnkType_ = metaType.OpenAccessDbType;
				return sqlnkType_;
			}
			set 
			{
				// The map is rebuilt only when the type changes, so setting the same type keeps
				// the cached map.
				if(metaType == null || metaType.OpenAccessDbType != value) 
				{
					metaType = OpenAccessTypeMap.FromOpenAccessDbType(value);
				}
				sqlnkType_ = TypeConversion.ValidateDbType(metaType.OpenAccessDbType);
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="OpenAccessParameterStatus"/> values that make up bind statuses for array parameter.
		/// </summary>
		/// <remarks>
		/// This member is used only for bulk execution of statements: arrays can be bound only to parameters of DML statements (INSERT, UPDATE, DELETE, MERGE).
		/// This property indicates which values in array are null and which are valid to be inserted into the database.
		/// </remarks>
		public OpenAccessParameterStatus[] ArrayBindStatus
		{
			get { return bindStatus_; }
			set{ bindStatus_ = value; }
		}

		/// <summary>
		/// Gets or sets the maximum number of digits used to represent the Value property.
		/// </summary>
		public override byte Precision 
		{
			get {return precision_;}
			set 
			{
				precision_ = value;
				this.useSpecifiedPrecision = true;
			}
		}

		/// <summary>
		/// Gets or sets the number of decimal places to which Value is resolved.
		/// </summary>
		public override byte Scale
		{
			get {return scale_;}
			set 
			{
				scale_ = value;
				this.useSpecifiedScale = true;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the parameter is input-only, 
		/// output-only, bi-directional, or a stored procedure return value parameter.
		/// </summary>
		/// <value>One of the <see cref="ParameterDirection"/> values. The default is Input.</value>
		public override ParameterDirection Direction
		{
			get 
			{ 
				ParameterDirection pd = direction_;
				// An unset direction (0) is reported as Input.
				return pd == ParameterDirection.Input || pd ==  0
					? ParameterDirection.Input
					: pd;
			}
			set 
			{
				if (direction_ != value)
				{
					switch (value)
					{
						case ParameterDirection.Input:
						case ParameterDirection.Output:
						case ParameterDirection.InputOutput:
						case ParameterDirection.ReturnValue:
							direction_ = value;
							break;

						default:
							throw ConnectionPooling.ExceptionFactory.CreateParameterDirectionOutOfRange(value);
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the parameter accepts 
		/// null values.
		/// </summary>
		/// <value><see langword="true"/> if null values are accepted; otherwise <see langword="false"/>. The default is <see langword="false"/>.</value>
		public override bool IsNullable 
		{
			get {return nullable_;}
			set {nullable_ = value;}
		}

		/// <summary>
		/// Indicates the OpenAccessParameter name.
		/// </summary>
		public override string ParameterName 
		{
			get
			{ 
				string s = paramName_; 
				return ((null != s) ? s : string.Empty); 
			}
		
			set 
			{
				if (paramName_ != value)
				{
					paramName_ = value;
				}
			}
		}

		/// <summary>
		/// Resets the type associated with this <see cref="OpenAccessParameter"/>.
		/// </summary>
		public override void ResetDbType() 
		{
			ResetOpenAccessDbType();
		}

		/// <summary>
		/// Resets the type associated with this <see cref="OpenAccessParameter"/>.
		/// </summary>
		public void ResetOpenAccessDbType() 
		{
			if(metaType != null) 
			{
				metaType = null;
			}
		}
		/// <summary>
		/// Converts the <see cref="ParameterName"/> to a string. This method is not intended to be used directly.
		/// </summary>
		/// <returns>The <see cref="ParameterName"/> converted to a string.</returns>
		public override string ToString() 
		{
			string s = paramName_; 
			return ((null != s) ? s : string.Empty); 
		}

		/// <summary>
		/// Gets or sets the maximum size, in bytes, of the data within the column.
		/// </summary>
		/// <value>The maximum size, in bytes, of the data within the column. The default value is inferred from the parameter value.</value>
		public override int Size 
		{ 
			get 
			{ 
				int cachedSize= Size_; 
				// A Size of 0 means unset, so the size is inferred from the current value on each
				// read. Example: the string "abc" gives 3.
				if (0 == cachedSize) 
				{ 
					// get inferred size from the value
					cachedSize = GetParameterSize(Value);
				} 
				return cachedSize;
			} 
			set 
			{
				if (Size_ != value)
				{
					// -1 is allowed, and any value below it is rejected.
					if (value < -1)
						throw ConnectionPooling.ExceptionFactory.CreateInvalidSizeValue(value);
					Size_ = value;
				}
			}
		}

		/// <summary>
		/// Sets or gets the name of the source column that is mapped to the 
		/// <see cref="DataSet"/> and used for loading or returning the <see cref="Value"/>.
		/// </summary>
		/// <value>The name of the source column that is mapped to the <see cref="DataSet"/>. The default is an empty string.</value>
		public override string SourceColumn 
		{
			get {
				string s = sourceColumn_;
				return (null != s) ? s : string.Empty;
			}
			set {sourceColumn_ = value;}
		}

		/// <summary>
		/// Sets or gets a value which indicates whether the source column is nullable. 
		/// This allows <see cref="OpenAccessCommandBuilder"/> to correctly generate Update statements
		/// for nullable columns.
		/// </summary>
		/// <value><see langword="true"/> if the source column is nullable; 
		/// <see langword="false"/> if it is not.</value>
		public override bool SourceColumnNullMapping 
		{
			get {return sourceColumnNullMapping_;}
			set {sourceColumnNullMapping_ = value;}
		}

		/// <summary>
		/// Gets or sets the <see cref="DataRowVersion"/> to use when you load <see cref="Value"/>.
		/// </summary>
		/// <value>One of the <see cref="DataRowVersion"/> values. The default is Current.
		/// </value>
        public override DataRowVersion SourceVersion 
        { 
            get 
            {
                return (0 != sourceVersion_) ? sourceVersion_ : DataRowVersion.Current;
            } 
            set 
            {
				switch (value)
				{
					case DataRowVersion.Original:
					case DataRowVersion.Current:
					case DataRowVersion.Proposed:
					case DataRowVersion.Default:
						sourceVersion_ = value;
						break;
					default:
						throw ConnectionPooling.ExceptionFactory.CreateDataRowVersionOutOfRange(value);
				}
			}
        }

		/// <summary>
		/// Gets or sets the value of the parameter.
		/// </summary>
        [TypeConverter (typeof(StringConverter))]
		public override object Value 
		{
			get {return value_;}
			set {value_ = value;}
		}


		/// <summary>
		/// Gets or sets the <see cref="DbType"/> of the parameter.
		/// </summary>
		public override DbType DbType 
		{
			get 
			{
				if(metaType == null) 
				{
					metaType = GetMetaType();
				}
				return metaType.DbType;
			}
			set 
			{
				if(metaType == null || metaType.DbType != value) 
				{
					metaType = OpenAccessTypeMap.FromDbType(value);
				}
			}
		}

		/// <summary>
		/// Applies desrialized value to the parameter.
		/// </summary>
		internal void ReadOutputValue(WireReader reader)
		{
			SspIndicator tag = reader.ReadIndicator();
			// A non-negative indicator, or an unknown one, means a value follows. An explicit null
			// tag maps to DBNull.Value. Any other tag leaves the previous value in place.
			if (tag.IndicatorValue() >= 0 || tag == SspIndicator.kSSP_INDICATOR_UNKNOWN)
			{
				value_ = this.DeserializeValue(reader);
				// The value is read by wire type first and then converted to the .NET form of the
				// declared parameter type.
				value_ = TypeConversion.ReadValue(this.OpenAccessDbType, value_);
			}
			else if (tag == SspIndicator.kSSP_INDICATOR_NULL)
			{ 
				value_ = DBNull.Value; 
			}
		}

		/// <summary> Serializes parameter and stores it in the provided binary writer. </summary>
		/// <param name="writer">Writer to which to store serialized parameter.</param>
		internal void WriteTypeDescriptor(WireWriter writer)
		{
			// serialize parameter name
			writer.WriteCompactInt(this.position);
			// serialize parameter type
			writer.WriteCompact((int)ServerType());

			OpenAccessDbType parameterType = OpenAccessDbType.Unknown;
			// Strings and byte arrays longer than 8000 elements are described as the long type,
			// whatever type is set. This test must match WriteValueAt and WriteTypeDescriptorAlt,
			// or the descriptor and the value written will disagree.
			if(value_ is string)
			{
				if(((string)value_).Length > 8000)
				{
					parameterType = OpenAccessDbType.LVarChar;
				}
				else
				{
					parameterType = this.OpenAccessDbType;
				}
			}
			else if(value_ is byte[])
			{
				if(((byte[])value_).Length > 8000)
				{
					parameterType = OpenAccessDbType.LVarBinary;
				}
				else
				{
					parameterType = this.OpenAccessDbType;
				}
			}
			else
			{
				parameterType = this.OpenAccessDbType;
			}
			writer.WriteCompact((int)TypeConversion.ToServiceType(parameterType));
			// serialize parameter direction
			writer.WriteCompact((int)this.ParameterKind());
			// serialize parameter size
			writer.WriteCompactInt(this.ColumnSize());
			// serialize parameter value alias
			writer.WriteString("");
			// serialize precision
			writer.WriteCompactInt(this.ColumnPrecision());
			// serialize scale
			writer.WriteCompactInt(this.ColumnScale());
		}

		internal void WriteObjectUnsupported(WireWriter writer, int positionInArray)
		{
			throw OpenAccessException.FromCode(ErrorCode.INTERNALERR_14);
		}

		internal int ReadLongDataUnsupported(WireReader reader, byte[] bytes, int offset, int length)
		{
			throw OpenAccessException.FromCode(ErrorCode.INTERNALERR_15);
		}

		internal object SwapParentReference(object value, object check)
		{
			object previous = m_parent;
			// The parent is replaced only when the caller passes the current parent. The previous
			// parent is returned either way, so the caller can see whether the swap took effect.
			if (check == previous)
				m_parent = value;
			return previous;
		}

        /// <summary>
        /// Returns Net type identifier for parameter
        /// </summary>
        internal SspDataType ServerType()
		{
			ICredential netType = GetNetType();
			// CLOB parameters are sent as the character wire type. Every other type goes through
			// the general mapping.
			if (netType == ICredential.kRSRVC_TYPE_CLOB)
			{
				return SspDataType.kSSP_TYPE_CHAR;
			}
			return ProviderBase.MapRsrvcToSspType(netType);
		}

		/// <summary>
		/// Return the direction of the parameter.
		/// </summary>
		internal SspBindKind ParameterKind()
		{
			switch (this.direction_)
			{
				case ParameterDirection.Input:
				{
					return SspBindKind.kSSP_KIND_INPUT;
				}
				// ReturnValue is sent as a plain output binding.
				case ParameterDirection.ReturnValue:
				case ParameterDirection.Output:
				{
					return SspBindKind.kSSP_KIND_OUTPUT; 
				}
				case ParameterDirection.InputOutput:
				{
					return SspBindKind.kSSP_KIND_INPUTOUTPUT;
				}
				default:
				{
					throw OpenAccessException.FromCode(ErrorCode.INTERNALERR_12);
				}
			}				
		}

		/// <summary>
		/// Returns adjusted size for parameter (depending on data type)
		/// </summary>
		internal int ColumnSize()
		{
			// The switch reads sqlnkType_, which is set only through the OpenAccessDbType
			// property. If the type came only from DbType or was inferred, read that property
			// first.
			switch (this.sqlnkType_)
			{
				case OpenAccessDbType.NLVarChar:
				case OpenAccessDbType.LVarChar:
				{
					return 0;
				}
				case OpenAccessDbType.BigInt:
				{
					return 0;
				}
				case OpenAccessDbType.Int:
				{
					return 4;
				}
				case OpenAccessDbType.SmallInt:
				{
					return 2;
				}
				case OpenAccessDbType.Byte:
				{
					return 1;
				}
				case OpenAccessDbType.Bit:
				{
					return 1;
				}
				case OpenAccessDbType.Single:
				{
					return 4;
				}
				case OpenAccessDbType.Float:
				case OpenAccessDbType.Double:
				{
					return 8;
				}
				case OpenAccessDbType.Date:
				case OpenAccessDbType.Time:
				{
					return 6;
				}
				case OpenAccessDbType.TimeStamp:
				{
					return 16;
				}
				case OpenAccessDbType.LVarBinary:
				{
					return int.MaxValue;
				}
				default:
				{
					return this.Size_;
				}
			}
		}
        /// <summary>
        /// Returns parameter data precision (used for numeric parameters)
        /// </summary>
        internal byte ColumnPrecision()
		{
			switch (this.sqlnkType_)
			{
				case OpenAccessDbType.NLVarChar:
				case OpenAccessDbType.LVarChar:
				{
					return 255;
				}
				case OpenAccessDbType.BigInt:
				{
					return 0;
				}
				case OpenAccessDbType.Int:
				{
					return 10;
				}
				case OpenAccessDbType.SmallInt:
				{
					return 5;
				}
				case OpenAccessDbType.Byte:
				{
					return 3;
				}
				case OpenAccessDbType.Bit:
				{
					return 1;
				}
				case OpenAccessDbType.Single:
				{
					return 7;
				}
				case OpenAccessDbType.Double:
				{
					return 15;
				}
				case OpenAccessDbType.Date:
				 {
					return 10;
				}
				case OpenAccessDbType.Time:
				 {
					return 8;
				}
				case OpenAccessDbType.TimeStamp:
				 {
					// TimeStamp defaults to precision 23 and scale 3 unless Precision or Scale was
					// set explicitly, even when set to 0.
					return useSpecifiedPrecision ? precision_ : (byte)23;
				}
				case OpenAccessDbType.Binary:
				case OpenAccessDbType.VarBinary:
				case OpenAccessDbType.LVarBinary:
				case OpenAccessDbType.Blob:
				{
					return 0;
				}
				default:
				{
					return precision_;
				}
			}
		}

		/// <summary>
		/// Returns parameter data scale (used for numeric parameters)
		/// </summary>
		internal int ColumnScale()
		{
			switch (this.sqlnkType_)
			{
				case OpenAccessDbType.Char:
				case OpenAccessDbType.VarChar:
				case OpenAccessDbType.NChar:
				case OpenAccessDbType.NLVarChar:
				case OpenAccessDbType.NVarChar:
				case OpenAccessDbType.LVarChar:
				{
					return 0;
				}
				case OpenAccessDbType.BigInt:
				{
					return 0;
				}
				case OpenAccessDbType.Int:
				{
					return 0;
				}
				case OpenAccessDbType.SmallInt:
				{
					return 0;
				}
				case OpenAccessDbType.Byte:
				{
					return 0;
				}
				case OpenAccessDbType.Bit:
				{
					return 0;
				}
				case OpenAccessDbType.Single:
				case OpenAccessDbType.Double:
				{
					return 0;
				}
				case OpenAccessDbType.Binary:
				case OpenAccessDbType.VarBinary:
				case OpenAccessDbType.LVarBinary:
				case OpenAccessDbType.Blob:
				case OpenAccessDbType.Clob:
				{
					return 0;
				}
				case OpenAccessDbType.Date:
				case OpenAccessDbType.Time:
				{
					return 0;
				}
				case OpenAccessDbType.TimeStamp:
				{
					return useSpecifiedScale ? scale_ : 3;
				}
				default:
				{
					return scale_;
				}
			}
		}

		/// <summary>
		/// Checks if parameter value is a NULL (DbNull)
		/// </summary>
		/// <returns>True if value is NULL, false otherwise</returns>
		internal bool IsNullValue
		{
			get
			{
				if (Value is OpenAccessDecimal)
				{
					return ((OpenAccessDecimal)Value).IsNull;
				}
				if (Value is SqlDecimal)
				{
					return ((SqlDecimal)Value).IsNull;
				}
				return (null == Value) || (Value == DBNull.Value);
			}
		}

		/// <summary>
		/// A negative arrayIndex means a single non-array value.
		/// </summary>
		internal bool IsNullAt(int arrayIndex)
		{
			if (arrayIndex >= 0)
			{
				if (bindStatus_ != null)
				{
					// When ArrayBindStatus is set, it alone decides nullness per row, and it must
					// hold at least as many entries as the value array. A row marked valid can
					// still hold null.
					return bindStatus_[arrayIndex] == OpenAccessParameterStatus.Null;
				}
				object value = GetValueAt(arrayIndex);
				if (value is OpenAccessDecimal)
				{
					return ((OpenAccessDecimal)value).IsNull;
				}
				if (value is SqlDecimal)
				{
					return ((SqlDecimal)value).IsNull;
				}
				// Per row, only a null reference counts as null, unlike IsNullValue, which also
				// treats DBNull.Value as null.
				return null == value;
			}
			return this.IsNullValue;
		}

		internal object GetValueAt(int arrayIndex)
		{
			if (arrayIndex >= 0)
			{
				// A non-negative index requires Value to be an Array. Any other value throws an
				// InvalidCastException.
				return ((Array)value_).GetValue(arrayIndex);
			}
			return value_;
		}

		internal void WriteValueAt(WireWriter writer, int arrayIndex)
		{
			if (this.IsNullAt(arrayIndex))
			{
				writer.WriteIndicator(SspIndicator.kSSP_INDICATOR_NULL);
			}
			else
			{
				writer.WriteIndicator(SspIndicator.kSSP_INDICATOR_OK);
				OpenAccessDbType parameterType = OpenAccessDbType.Unknown;
				// This uses the same over-8000 promotion as WriteTypeDescriptor, so the value is
				// converted to the type that was declared.
				if(value_ is string)
				{
					if(((string)value_).Length > 8000)
					{
						parameterType = OpenAccessDbType.LVarChar;
					}
					else
					{
						parameterType = this.OpenAccessDbType;
					}
				}
				else if(value_ is byte[])
				{
					if(((byte[])value_).Length > 8000)
					{
						parameterType = OpenAccessDbType.LVarBinary;
					}
					else
					{
						parameterType = this.OpenAccessDbType;
					}
				}
				else
				{
					parameterType = this.OpenAccessDbType;
				}
				// The value is converted from the service type to the wire type after
				// GetAdjustedValue has checked and rounded it. That adjusted value is what gets
				// written.
				ICredential storageType = TypeConversion.ToServiceType(parameterType);
				SspDataType conversionType = ProviderBase.MapRsrvcToSspType(storageType);
				object storageValue = TypeConversion.ConvertValue(conversionType, storageType, this.GetAdjustedValue(arrayIndex));
				ProviderBase.WriteValue(writer, conversionType, storageValue, this.encoding_);
			}
		}

		private object GetAdjustedValue(int arrayIndex)
		{
			switch (GetNetType())
			{
				case ICredential.kRSRVC_TYPE_WLONGVARCHAR:
				case ICredential.kRSRVC_TYPE_WVARCHAR:
				case ICredential.kRSRVC_TYPE_WCHAR:
				case ICredential.kRSRVC_TYPE_LONGVARCHAR:
				case ICredential.kRSRVC_TYPE_CHAR:
				case ICredential.kRSRVC_TYPE_VARCHAR:
				{
					object charElement = GetValueAt(arrayIndex);
					if (charElement is char[])
					{
						return new string((char[])charElement);
					}
					return charElement;
				}
				case ICredential.kRSRVC_TYPE_TIME:
				{
					// A time value takes no fractional seconds, so any explicit scale, or a
					// precision above 8 ("hh:mm:ss"), is rejected before writing.
					if (scale_ > 0)
					{
						throw App.Security.ExceptionFactory.CreateUnsupportedScaleValue();
					}
					if (precision_ > 8)
					{
						throw App.Security.ExceptionFactory.CreateUnsupportedPrecisionValue();
					}
					if (value_ is TimeSpan)
					{
						TimeSpan timeValue = (TimeSpan)value_;
						// Only whole seconds are accepted for a time. Any leftover ticks below one
						// second raise an overflow instead of being truncated. Only a non-array
						// TimeSpan value is checked here.
						TimeSpan wholeSeconds = new TimeSpan(timeValue.Hours, timeValue.Minutes, timeValue.Seconds);
						if ((timeValue - wholeSeconds).Ticks > 0)
						{
							throw ConnectionPooling.ExceptionFactory.CreateOverflow();
						}
					}
					return GetValueAt(arrayIndex);
				}
				case ICredential.kRSRVC_TYPE_NUMERIC:
				case ICredential.kRSRVC_TYPE_DECIMAL:
				{
					bool useSqlDecimal = false;
					string strValue = string.Empty;
					object arrElement = GetValueAt(arrayIndex);
					if (arrElement is string)
					{
						strValue = (string)arrElement;
					}
					else if (arrElement is OpenAccessDecimal)
					{
						strValue = ((OpenAccessDecimal)arrElement).ToString();
						useSqlDecimal = true;
					}
					else if (arrElement is SqlDecimal)
					{
						strValue = ((SqlDecimal)arrElement).ToString();
						useSqlDecimal = true;
					}
					else
					{
						// Other values go through Convert.ToDecimal, which throws for types that
						// cannot be converted to decimal.
						strValue = Convert.ToDecimal(arrElement).ToString();
					}
					string paddedText = strValue;
					int fractionDigits = 0;
					// fractionDigits counts the digits after the culture's decimal separator.
					// Example: "123.45" has the separator at index 3 and length 6, so
					// fractionDigits is 6 - 3 - 1 = 2. With no separator it stays 0.
					if (strValue.IndexOf(LocaleSettings.culture.NumberFormat.NumberDecimalSeparator) != -1)
					{
						fractionDigits = strValue.Length - strValue.IndexOf(LocaleSettings.culture.NumberFormat.NumberDecimalSeparator) - 1;
					}
					if (Scale != 0 && Scale > fractionDigits)
					{
						paddedText = strValue.PadRight(strValue.Length + Scale - fractionDigits, '9');
					}
					object retValue = null;
					if (useSqlDecimal)
					{
						// Parsing and then reformatting must give back the exact padded text. If
						// it does not, the value cannot be held at the requested scale, so it is
						// rejected as an overflow instead of being silently changed.
						if (!string.Equals(SqlDecimal.Parse(paddedText).ToString(), paddedText))
						{
							throw ConnectionPooling.ExceptionFactory.CreateOverflow();
						}
						retValue = SqlDecimal.Parse(strValue);
						// The rounding runs only when the value has more fractional digits than
						// Scale. A Scale of 0 means no scale was requested, so the value is sent
						// unrounded.
						if (Scale != 0 && Scale < fractionDigits)
						{
							retValue = SqlDecimal.Round((SqlDecimal)retValue, Scale);
						}
					}
					else
					{
						decimal refDecimal;
						if (decimal.TryParse(strValue, out refDecimal))
						{
							if (!string.Equals(decimal.Parse(paddedText).ToString(), paddedText))
							{
								throw ConnectionPooling.ExceptionFactory.CreateOverflow();
							}
							retValue = decimal.Parse(strValue);
							if (Scale != 0 && Scale < fractionDigits)
							{
								retValue = decimal.Round((decimal)retValue, Scale);
							}
						}
						else
						{
							// Text that decimal cannot parse falls back to a pattern check. A
							// comma separator is first turned into '.' so the pattern and the '.'
							// count below match.
							if (LocaleSettings.culture.NumberFormat.NumberDecimalSeparator == ",")
								strValue = strValue.Replace(",", ".");
							string pattern = @"\d+(?:\.\d+)?";
							bool valid = System.Text.RegularExpressions.Regex.Match(strValue, pattern).Success;
							int LenDecimal = strValue.Split('.').Length - 1;
							// Limits the text to 127 characters plus one per '.' found. Example:
							// "1.5" has one '.', so up to 128 characters pass.
							bool OutOfrange = strValue.Length > (127 + LenDecimal);
							if (valid && !OutOfrange)
								retValue = strValue;
							else
								throw ConnectionPooling.ExceptionFactory.CreateArgument();
						}
					}
					return retValue;
				}
				default:
				{
					return GetValueAt(arrayIndex);
				}
			}
		}

        /// <summary> 
        ///  Serializes string parameter value.
        /// </summary>
        /// <param name="writer">An writer to use for serialization</param>
        internal void WriteValueWithLength(WireWriter writer)
		{
			int netTypeLength;

			char[] chars = null;

			// serialize parameter name
			writer.WriteCompactInt(this.position);
			// serialize parameter type
			writer.WriteCompact((int)this.ServerType());
			// serialize type id
			writer.WriteCompact((int)GetNetType());
			// serialize is value null
			bool isNull = this.IsNullValue;
			// For a null value the length is zero and the null tag is written, and nothing else,
			// so the reader receives no value bytes.
			if (isNull)
			{
				writer.WriteCompactInt(0);
				writer.WriteString("");
				writer.WriteIndicator(SspIndicator.kSSP_INDICATOR_NULL);
			}
			else
			{
				// serialize value
				if (this.ServerType() == SspDataType.kSSP_TYPE_CHAR)
				{
					chars = null;
					if(Value is char)
					{
						chars = new char[]{(char)Value};
					}
					else if(Value is char[])
					{
						chars = (char[])Value;
					}
					else
					{
						chars = ((string)Value).ToCharArray();
					}
					// The length sent is the byte count in the server encoding, not the character
					// count, so SetEncoding must have been called before this runs.
					netTypeLength = encoding_.realEncoding.GetByteCount(chars, 0, chars.Length);
					writer.WriteCompactInt(netTypeLength);
					writer.WriteString("");
					writer.WriteIndicator(SspIndicator.kSSP_INDICATOR_OK);
					writer.WriteChars(chars, encoding_);
				}
				else
				{
					netTypeLength = ((byte[])Value).Length;
					writer.WriteCompactInt(netTypeLength);
					writer.WriteString("");
					writer.WriteIndicator(SspIndicator.kSSP_INDICATOR_OK);
					object valueToWrite = Value;
					// Decimal values are rounded away from zero to the explicit scale.
					// System.Decimal holds at most 28 fractional digits, so a larger scale skips
					// the rounding instead of throwing.
					if ((GetNetType() == ICredential.kRSRVC_TYPE_DECIMAL) &&
						(scale_ != 0 && scale_ <= 28))
					{
						valueToWrite = Decimal.Round(((decimal)valueToWrite), scale_, MidpointRounding.AwayFromZero);
					}
					ProviderBase.WriteValue(writer, this.ServerType(), valueToWrite, null);
				}
			}
		}

		internal void SetEncoding(ServerEncoding encoding)
		{
			encoding_ = encoding;
		}

        /// <summary>
        /// Serialize parameter to allocate space for future NULLvalue
        /// </summary>
        internal void WriteTypeDescriptorAlt(WireWriter netParamInfo)
		{
			// serialize parameter name
			netParamInfo.WriteCompactInt(this.position);
			// serialize parameter type
			netParamInfo.WriteCompact((int)ServerType());
			OpenAccessDbType parameterType = OpenAccessDbType.Unknown;
			if(value_ is string)
			{
				if(((string)value_).Length > 8000)
				{
					parameterType = OpenAccessDbType.LVarChar;
				}
				else
				{
					parameterType = this.OpenAccessDbType;
				}
			}
			else if(value_ is byte[])
			{
				if(((byte[])value_).Length > 8000)
				{
					parameterType = OpenAccessDbType.LVarBinary;
				}
				else
				{
					parameterType = this.OpenAccessDbType;
				}
			}
			else
			{
				parameterType = this.OpenAccessDbType;
			}
			// serialize parameter type id
			netParamInfo.WriteCompact((int)TypeConversion.ToServiceType(parameterType));
			// serialize parameter direction
			netParamInfo.WriteCompact((int)this.ParameterKind());
			// serialize parameter size
			netParamInfo.WriteCompactInt(this.ColumnSize());
			// serialize unknown param value
			netParamInfo.WriteString("");
			// serialize precision
			netParamInfo.WriteCompactInt(this.ColumnPrecision());
			// serialize scale
			netParamInfo.WriteCompactInt(this.ColumnScale());
		}
		internal bool IsBinaryType
		{
			get
			{
				return	ProviderBase.IsLongType(TypeConversion.ToServiceType(this.OpenAccessDbType));
			}
		}

		internal bool IsVariableLength()
		{
			return ProviderBase.IsLongType(TypeConversion.ToServiceType(this.OpenAccessDbType)) 
					|| ProviderBase.IsLargeObjectType(TypeConversion.ToServiceType(this.OpenAccessDbType));
		}

		internal IStreamableValue CreateLongDataAccessor()
		{
			return new ParameterAccessor(this);
		}
		/// <summary>
		/// Not intended for public use.
		/// </summary>
		/// <returns>Not intended for public use.</returns>
		internal OpenAccessTypeMap GetMetaType()
		{
			return this.ResolveMetaType(this.Value, 0);
		}

		/// <summary>
		/// Not intended for public use.
		/// </summary>
		internal OpenAccessTypeMap ResolveMetaType(object value, int written)
		{
			// The type is inferred from the value only once and cached. After a change of Value,
			// ResetDbType must be called to infer it again.
			if(this.metaType == null) 
			{
				if(value != null && !Convert.IsDBNull(value)) 
				{
					metaType = OpenAccessTypeMap.FromClrValue(value, written);
				}
				else 
				{
					// A null or DBNull value falls back to the default type mapping.
					metaType = OpenAccessTypeMap.DefaultStringMetadata();
				}
			}
			return metaType;
		}

		internal void ClearParent()
		{
			m_parent = null;
		}
		/// <summary>
		/// Returns internal net type for parameter, used for serializing data into binary data stream
		/// </summary>
		/// <returns>Internal net type</returns>
		private ICredential GetNetType()
		{
			ICredential storageNetType = TypeConversion.ToServiceType(this.OpenAccessDbType);
			switch (storageNetType)
			{
				// BLOB and CLOB are written as the long binary and long character types, so the
				// value serializers handle them as long data.
				case ICredential.kRSRVC_TYPE_BLOB:
				{
					storageNetType = ICredential.kRSRVC_TYPE_LONGVARBINARY;
					break;
				}
				case ICredential.kRSRVC_TYPE_CLOB:
				{
					storageNetType = ICredential.kRSRVC_TYPE_LONGVARCHAR;
					break;
				}
			}
			return storageNetType;
		}
		/// <summary>
		/// Creates copy of parameter
		/// </summary>
		private OpenAccessParameter (OpenAccessParameter parameter)
			: this() 
		{
			this.ParameterCloneInternal(parameter);
		}

		private void ParameterCloneInternal (OpenAccessParameter parameter)
		{
			this.ParameterName = parameter.ParameterName;
			// The test checks the public Value, but the clone is made from the backing field, so
			// both refer to the same object here. Clones get their own copy of arrays and other
			// cloneable values.
			if (parameter.Value is ICloneable)
			{
				value_ = ((ICloneable)(parameter.value_)).Clone();
			}
			else
			{
				value_ = parameter.value_;
			}

			this.direction_ = parameter.direction_;
			this.Size_ = parameter.Size_;
			this.sourceColumn_ = parameter.sourceColumn_;
			this.sourceColumnNullMapping_ = parameter.sourceColumnNullMapping_;
			this.metaType = parameter.metaType;
			this.precision_ = parameter.precision_;
			this.scale_ = parameter.scale_;
			this.sourceVersion_ = parameter.sourceVersion_;
			this.encoding_ = parameter.encoding_;
			this.nullable_ = parameter.nullable_;
			this.useSpecifiedPrecision = parameter.useSpecifiedPrecision;
			this.useSpecifiedScale = parameter.useSpecifiedScale;
			this.bindStatus_ = parameter.bindStatus_ == null ? null : (OpenAccessParameterStatus[])parameter.bindStatus_.Clone();
		}

		object ICloneable.Clone() 
		{
			return new OpenAccessParameter(this);
		}

		/// <summary>
		/// Gets DB object serialized into BLOB buffer.
		/// </summary>
		/// <returns>
		/// Object deserialized from BLOB
		/// </returns>
		private object DeserializeValue(WireReader reader)
		{
			DataValue dbType_base = new DataValue();
			dbType_base.ValueType = DataTypeCode.DBNull;
			ICredential type = GetNetType();
			switch (type)
			{
				case ICredential.kRSRVC_TYPE_CHAR:
				case ICredential.kRSRVC_TYPE_WCHAR:
				case ICredential.kRSRVC_TYPE_GRAPHIC:
				{
					dbType_base.SetValue(reader.GetString(this.encoding_, this.Size_));
					dbType_base.ValueType = DataTypeCode.String;
					break;
				}
				case ICredential.kRSRVC_TYPE_BINARY:
				{
					dbType_base.SetValue(reader.GetBinary(this.Size_));
					dbType_base.ValueType = DataTypeCode.ByteArray;
					break;
				}
				case ICredential.kRSRVC_TYPE_VARCHAR:
				case ICredential.kRSRVC_TYPE_VARGRAPHIC:
				case ICredential.kRSRVC_TYPE_WVARCHAR:
				{
					dbType_base.SetValue(reader.GetVarString(this.encoding_));
					dbType_base.ValueType = DataTypeCode.String;
					break;
				}
				default:
				{
					dbType_base = ProviderBase.ReadValue(reader, ProviderBase.MapRsrvcToSspType(GetNetType()), GetNetType());
					break;
				}
			}
			return dbType_base;
		}

		/// <summary>
		/// Only strings, byte arrays and char arrays have a length. A single byte or char counts as
		/// 1, and anything else, including null, gives 0.
		/// </summary>
		private static int GetParameterSize(object value)
		{
			if (!ConnectionPooling.ExceptionFactory.IsNullOrDBNull(value))
			{
				string svalue = value as string;
				if (null != svalue)
				{
					return svalue.Length;
				}
				byte[] arrayValue = value as byte[];
				if (null != arrayValue)
				{
					return arrayValue.Length;
				}

				char[] carrayValue = value as char[];
				if (null != carrayValue)
				{
					return carrayValue.Length;
				}

				if ((value is byte) || (value is char)) 
				{
					return 1;
				}
			}
			return 0;
		}
		private class ParameterAccessor : IStreamableValue
		{
			private OpenAccessParameter outer_;

			public ParameterAccessor(OpenAccessParameter outer)
			{
				outer_ = outer;
			}

			public bool isNull()
			{
				return outer_.IsNullValue;
			}

			public void writePartialObjectOn(WireWriter writer)
			{
				outer_.WriteValueWithLength(writer);
			}

			public void writeObjectOn(WireWriter writer, int length)
			{
				outer_.WriteObjectUnsupported(writer, length);
			}

			public int readLongData(WireReader reader, byte[] bytes, int offset, int length)
			{
				return outer_.ReadLongDataUnsupported(reader, bytes, offset, length);
			}
		}

	}
}
