namespace App.Resources
{
	using System;
	using System.Globalization;
	using App.Core;
	using BriveNia.SuiteAnalyticsConnect;

	/// <summary>
	/// One decoded column or parameter value (also known as p and ValueReader). ValueType tags what
	/// the value holds; the getters convert it to the type asked for, and throw InvalidCast on null.
	/// </summary>
	internal class DataValue
	{
		private object value_;

		internal DataTypeCode ValueType = DataTypeCode.DBNull;

		/// <summary>True once a lazily fetched value (long data, CLOB text) has been stored.</summary>
		internal bool IsInitialized;

		/// <summary>Stores a value read from the wire; the caller sets ValueType.</summary>
		internal void SetValue(object value)
		{
			value_ = value;
		}

		/// <summary>Stores the final value of the column, typed from its CLR type.</summary>
		internal void Initialize(object value)
		{
			value_ = value;
			ValueType = (value == null || value is DBNull) ? DataTypeCode.DBNull : value is byte[] ? DataTypeCode.ByteArray : value is string ? DataTypeCode.String : DataTypeCode.Object;
			IsInitialized = true;
		}

		internal object GetObject()
		{
			if (ValueType == DataTypeCode.DBNull || value_ == null)
			{
				return DBNull.Value;
			}
			// DecimalAccessor keeps the decimal text as the server sent it.
			if (ValueType == DataTypeCode.Decimal && value_ is string)
			{
				return decimal.Parse((string) value_, NumberStyles.Number, LocaleSettings.culture);
			}
			return value_;
		}

		internal bool GetBoolean() { return Convert.ToBoolean(GetObject(), LocaleSettings.culture); }

		internal byte GetByte() { return Convert.ToByte(GetObject(), LocaleSettings.culture); }

		internal byte[] GetBytes() { return (byte[]) GetObject(); }

		internal char GetChar()
		{
			object value = GetObject();
			return value is string ? ((string) value)[0] : Convert.ToChar(value, LocaleSettings.culture);
		}

		internal DateTime GetDateTime() { return Convert.ToDateTime(GetObject(), LocaleSettings.culture); }

		internal decimal GetDecimal() { return Convert.ToDecimal(GetObject(), LocaleSettings.culture); }

		internal double GetDouble() { return Convert.ToDouble(GetObject(), LocaleSettings.culture); }

		internal float GetFloat() { return Convert.ToSingle(GetObject(), LocaleSettings.culture); }

		internal short GetInt16() { return Convert.ToInt16(GetObject(), LocaleSettings.culture); }

		internal int GetInt32() { return Convert.ToInt32(GetObject(), LocaleSettings.culture); }

		internal long GetInt64() { return Convert.ToInt64(GetObject(), LocaleSettings.culture); }

		internal string GetString()
		{
			if (ValueType == DataTypeCode.Decimal && value_ is string)
			{
				return (string) value_;
			}
			object value = GetObject();
			if (value is DBNull)
			{
				throw ConnectionPooling.ExceptionFactory.CreateInvalidCast();
			}
			return value is char[] ? new string((char[]) value) : Convert.ToString(value, LocaleSettings.culture);
		}

		/// <summary>The exact decimal; a null value gives a null OpenAccessDecimal.</summary>
		internal OpenAccessDecimal GetOpenAccessDecimal()
		{
			return GetObject() is DBNull ? new OpenAccessDecimal() : OpenAccessDecimal.Parse(GetString());
		}
	}
}
