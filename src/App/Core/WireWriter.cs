using System;
using System.Globalization;
using System.IO;
using BriveNia.SuiteAnalyticsConnect.ssp;
using ConnectionPooling;

namespace App.Core
{
	/// <summary>Writes SSP values big-endian to a stream.</summary>
	internal class WireWriter
	{
		/// <summary>Fixed bytes opening the connect payload; the server echoes them.</summary>
		public static readonly byte[] Preamble = new byte[] { (byte)'S', (byte)'S', (byte)'P', 0 };

		private readonly ServerEncoding encoding_;
		private Stream stream_;
		private readonly byte[] scratch_ = new byte[8];

		public WireWriter(ServerEncoding encoding)
		{
			encoding_ = encoding;
		}

		/// <summary>Sets the target stream; writes go at its current position.</summary>
		public void SetStream(Stream stream)
		{
			stream_ = stream;
		}

		/// <summary>The session charset strings are written in.</summary>
		public ServerEncoding GetEncoding()
		{
			return encoding_;
		}

		/// <summary>Absolute position in the target stream.</summary>
		public int GetPosition()
		{
			return (int)stream_.Position;
		}

		/// <summary>Writes the connect-payload preamble.</summary>
		public void WritePreamble()
		{
			stream_.Write(Preamble, 0, Preamble.Length);
		}

		/// <summary>One byte (value &amp; 0xFF).</summary>
		public void WriteByte(int value)
		{
			stream_.WriteByte((byte)value);
		}

		/// <summary>One byte: small enum/flag values and the 0xCC delimiter.</summary>
		public void WriteCompact(int value)
		{
			stream_.WriteByte((byte)value);
		}

		/// <summary>int16 big-endian.</summary>
		public void WriteShort(int value)
		{
			scratch_[0] = (byte)(value >> 8);
			scratch_[1] = (byte)value;
			stream_.Write(scratch_, 0, 2);
		}

		/// <summary>int32 big-endian.</summary>
		public void WriteInt(int value)
		{
			scratch_[0] = (byte)(value >> 24);
			scratch_[1] = (byte)(value >> 16);
			scratch_[2] = (byte)(value >> 8);
			scratch_[3] = (byte)value;
			stream_.Write(scratch_, 0, 4);
		}

		/// <summary>Overwrites 4 bytes at an absolute position with an int32, keeping the current position.</summary>
		public void WriteIntAt(int position, int value)
		{
			long current = stream_.Position;
			stream_.Position = position;
			WriteInt(value);
			stream_.Position = current;
		}

		/// <summary>Context reference (int32).</summary>
		public void WriteReference(int value)
		{
			WriteInt(value);
		}

		/// <summary>Function codes and offsets (uint32).</summary>
		public void WritePackedInt(int value)
		{
			WriteInt(value);
		}

		/// <summary>Keys, counts and sizes (int32).</summary>
		public void WriteCompactInt(int value)
		{
			WriteInt(value);
		}

		/// <summary>IEEE-754 single, big-endian.</summary>
		public void WriteFloat(float value)
		{
			WriteInt(BitConverter.SingleToInt32Bits(value));
		}

		/// <summary>IEEE-754 double, big-endian.</summary>
		public void WriteDouble(double value)
		{
			long bits = BitConverter.DoubleToInt64Bits(value);
			WriteInt((int)(bits >> 32));
			WriteInt((int)bits);
		}

		/// <summary>int32 count + bytes; null is count -1.</summary>
		public void WriteBytes(byte[] data)
		{
			if (data == null)
			{
				WriteInt(-1);
				return;
			}
			WriteCountedBytes(data, 0, data.Length);
		}

		/// <summary>int32 count + len bytes from data[offset].</summary>
		public void WriteCountedBytes(byte[] data, int offset, int length)
		{
			WriteInt(length);
			stream_.Write(data, offset, length);
		}

		/// <summary>CLOB chunk: same layout as WriteCountedBytes.</summary>
		public void WriteCountedBytesCompact(byte[] data, int offset, int length)
		{
			WriteCountedBytes(data, offset, length);
		}

		/// <summary>LOB locator: int32 count + bytes.</summary>
		public void WriteLob(byte[] locator)
		{
			WriteBytes(locator);
		}

		/// <summary>Secret text, same bytes as WriteString of its clear text.</summary>
		public void WriteProtectedString(ProtectedString value)
		{
			WriteBytes(value == null || value.IsNull() ? null : value.GetEncodedByteArray(encoding_.realEncoding));
		}

		/// <summary>String in the session charset: int32 byte count (-1 null) + bytes.</summary>
		public void WriteString(string value)
		{
			WriteStringWithEncoding(value, encoding_);
		}

		/// <summary>String in the given charset (session charset when null).</summary>
		public void WriteStringWithEncoding(string value, ServerEncoding encoding)
		{
			WriteBytes(value == null ? null : (encoding ?? encoding_).realEncoding.GetBytes(value));
		}

		/// <summary>Characters as raw bytes in the given charset, no count (the caller wrote it).</summary>
		public void WriteChars(char[] value, ServerEncoding encoding)
		{
			byte[] data = (encoding ?? encoding_).realEncoding.GetBytes(value);
			stream_.Write(data, 0, data.Length);
		}

		/// <summary>Value indicator as int32.</summary>
		public void WriteIndicator(SspIndicator indicator)
		{
			WriteInt(indicator.IndicatorValue());
		}

		/// <summary>DATE: int16 year, month, day.</summary>
		public void WriteDate(DateTime value)
		{
			WriteShort(value.Year);
			WriteShort(value.Month);
			WriteShort(value.Day);
		}

		/// <summary>TIME: int16 hour, minute, second.</summary>
		public void WriteTimeSpan(TimeSpan value)
		{
			WriteShort(value.Hours);
			WriteShort(value.Minutes);
			WriteShort(value.Seconds);
		}

		/// <summary>TIMESTAMP: int16 y, m, d, h, mi, s + uint32 nanoseconds.</summary>
		public void WriteTimestamp(DateTime value)
		{
			WriteDate(value);
			WriteTimeSpan(value.TimeOfDay);
			WriteInt((int)(value.Ticks % TimeSpan.TicksPerSecond) * 100);
		}

		/// <summary>BCD (BcdNumber layout) of a decimal, SqlDecimal, integer or numeric text.</summary>
		public void WriteDecimal(object value)
		{
			string text = value as string ?? Convert.ToString(value, CultureInfo.InvariantCulture);
			byte[] bcd = BcdNumber.FromString(text);
			stream_.Write(bcd, 0, bcd.Length);
		}

		/// <summary>XA id: int32 formatId, bytes gtrid, bytes bqual.</summary>
		public void WriteXid(XaIdentifier xid)
		{
			WriteInt(xid.formatId);
			WriteBytes(xid.globalTransactionId);
			WriteBytes(xid.branchQualifier);
		}
	}
}
