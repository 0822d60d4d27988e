using System;
using System.IO;
using BriveNia.SuiteAnalyticsConnect.ssp;

namespace App.Core
{
	/// <summary>Reads SSP values big-endian from a stream; mirror of WireWriter.</summary>
	internal class WireReader
	{
		private readonly ServerEncoding encoding_;
		private Stream stream_;
		private long position_;
		private readonly byte[] scratch_ = new byte[8];

		public WireReader(ServerEncoding encoding)
		{
			encoding_ = encoding;
		}

		/// <summary>Sets the source stream and restarts the position count.</summary>
		public void SetStream(Stream stream)
		{
			stream_ = stream;
			position_ = 0;
		}

		/// <summary>The session charset strings are read in.</summary>
		public ServerEncoding GetEncoding()
		{
			return encoding_;
		}

		/// <summary>Bytes consumed since SetStream.</summary>
		public long GetPosition()
		{
			return position_;
		}

		/// <summary>Reads and drops count bytes.</summary>
		public void Skip(long count)
		{
			byte[] buffer = new byte[4096];
			while (count > 0)
			{
				int n = (int)Math.Min(count, buffer.Length);
				ReadFully(buffer, 0, n);
				count -= n;
			}
		}

		private void ReadFully(byte[] buffer, int offset, int count)
		{
			while (count > 0)
			{
				int n = stream_.Read(buffer, offset, count);
				if (n <= 0)
				{
					throw new EndOfStreamException();
				}
				position_ += n;
				offset += n;
				count -= n;
			}
		}

		/// <summary>Raw bytes; fewer than count when the stream ends.</summary>
		public byte[] ReadBytes(int count)
		{
			byte[] data = new byte[count];
			int total = 0;
			while (total < count)
			{
				int n = stream_.Read(data, total, count - total);
				if (n <= 0)
				{
					Array.Resize(ref data, total);
					break;
				}
				total += n;
			}
			position_ += total;
			return data;
		}

		/// <summary>One unsigned byte (0..255).</summary>
		public int ReadByte()
		{
			ReadFully(scratch_, 0, 1);
			return scratch_[0];
		}

		/// <summary>One signed byte (-128..127).</summary>
		public int ReadSByte()
		{
			return (sbyte)ReadByte();
		}

		/// <summary>int16 big-endian.</summary>
		public short ReadShort()
		{
			ReadFully(scratch_, 0, 2);
			return (short)((scratch_[0] << 8) | scratch_[1]);
		}

		/// <summary>int32 big-endian.</summary>
		public int ReadInt()
		{
			ReadFully(scratch_, 0, 4);
			return (scratch_[0] << 24) | (scratch_[1] << 16) | (scratch_[2] << 8) | scratch_[3];
		}

		/// <summary>uint32 big-endian (function codes).</summary>
		public uint ReadUInt32()
		{
			return (uint)ReadInt();
		}

		/// <summary>Keys, counts, XA codes (int32); mirror of WriteCompactInt.</summary>
		public int ReadCompactInt()
		{
			return ReadInt();
		}

		/// <summary>Context reference returned by LOGON/OPEN (int32).</summary>
		public int ReadReference()
		{
			return ReadInt();
		}

		/// <summary>Row or update count (int32); signed results may be -1/-2.</summary>
		public int ReadRowCount(bool signed)
		{
			return ReadInt();
		}

		/// <summary>Fetch status, provide count or output flag (int32).</summary>
		public int ReadStatus()
		{
			return ReadInt();
		}

		/// <summary>Result kind or transaction state (int32).</summary>
		public int ReadKind()
		{
			return ReadInt();
		}

		/// <summary>LOB length (uint32).</summary>
		public uint ReadLobLength()
		{
			return ReadUInt32();
		}

		/// <summary>IEEE-754 single, big-endian.</summary>
		public float ReadReal()
		{
			return BitConverter.Int32BitsToSingle(ReadInt());
		}

		/// <summary>IEEE-754 double, big-endian.</summary>
		public double ReadDouble()
		{
			long high = (uint)ReadInt();
			long low = (uint)ReadInt();
			return BitConverter.Int64BitsToDouble((high << 32) | low);
		}

		/// <summary>int32 count + bytes; null for count -1.</summary>
		public byte[] ReadBytes()
		{
			int count = ReadInt();
			if (count < 0)
			{
				return null;
			}
			byte[] data = new byte[count];
			ReadFully(data, 0, count);
			return data;
		}

		/// <summary>BINARY value of a declared size (int32 count + bytes).</summary>
		public byte[] GetBinary(int size)
		{
			return ReadBytes();
		}

		/// <summary>LOB locator (int32 count + bytes).</summary>
		public byte[] ReadLob()
		{
			return ReadBytes();
		}

		/// <summary>Binary chunk: int32 n then n bytes into buffer[offset]; returns n.</summary>
		public int ReadChunk(byte[] buffer, int offset, int length)
		{
			int count = ReadInt();
			if (count <= 0)
			{
				return count < 0 ? 0 : count;
			}
			ReadFully(buffer, offset, count);
			return count;
		}

		/// <summary>Character ("CString") chunk: same layout as ReadChunk.</summary>
		public int ReadCharChunk(byte[] buffer, int offset, int length)
		{
			return ReadChunk(buffer, offset, length);
		}

		/// <summary>String in the session charset: int32 byte count (-1 null) + bytes.</summary>
		public string ReadString()
		{
			return ReadString(encoding_);
		}

		/// <summary>String in the given charset (session charset when null).</summary>
		public string ReadString(ServerEncoding encoding)
		{
			byte[] data = ReadBytes();
			return data == null ? null : (encoding ?? encoding_).realEncoding.GetString(data);
		}

		/// <summary>Bounded CHAR value: a string cut to size characters.</summary>
		public string GetString(ServerEncoding encoding, int size)
		{
			string value = ReadString(encoding);
			return value != null && size > 0 && value.Length > size ? value.Substring(0, size) : value;
		}

		/// <summary>Unbounded string in the given charset.</summary>
		public string GetVarString(ServerEncoding encoding)
		{
			return ReadString(encoding);
		}

		/// <summary>String as a char array (null stays null).</summary>
		public char[] ReadCharArray()
		{
			string value = ReadString();
			return value == null ? null : value.ToCharArray();
		}

		/// <summary>Value indicator (int32) as the shared SspIndicator constants.</summary>
		public SspIndicator ReadIndicator()
		{
			return SspIndicator.FromValue(ReadInt());
		}

		/// <summary>DATE: int16 year, month, day.</summary>
		public DateTime ReadDate()
		{
			int year = ReadShort();
			int month = ReadShort();
			return new DateTime(year, month, ReadShort());
		}

		/// <summary>TIME: int16 hour, minute, second.</summary>
		public TimeSpan ReadTime()
		{
			int hour = ReadShort();
			int minute = ReadShort();
			return new TimeSpan(hour, minute, ReadShort());
		}

		/// <summary>TIMESTAMP: int16 y, m, d, h, mi, s + uint32 nanoseconds.</summary>
		public DateTime ReadTimestamp()
		{
			DateTime date = ReadDate();
			TimeSpan time = ReadTime();
			return date.Add(time).AddTicks(ReadUInt32() / 100);
		}

		/// <summary>Raw BCD bytes (BcdNumber layout: ndigits, scale, ndigits/2+1 packed bytes).</summary>
		public byte[] ReadBcd()
		{
			int digits = ReadByte();
			byte[] bcd = new byte[2 + digits / 2 + 1];
			bcd[0] = (byte)digits;
			ReadFully(bcd, 1, bcd.Length - 1);
			return bcd;
		}

		/// <summary>BCD value as decimal text.</summary>
		public string ReadDecimalText()
		{
			return BcdNumber.toString(ReadBcd());
		}

		/// <summary>BCD value as decimal.</summary>
		public decimal ReadDecimal()
		{
			return BcdNumber.toDecimal(ReadBcd());
		}

		/// <summary>BCD value as long (BIGINT).</summary>
		public long ReadBigInt()
		{
			return (long)ReadDecimal();
		}

		/// <summary>XA id: int32 formatId, bytes gtrid, bytes bqual.</summary>
		public XaIdentifier ReadXid()
		{
			int formatId = ReadInt();
			byte[] gtrid = ReadBytes();
			return new XaIdentifier(formatId, gtrid, ReadBytes());
		}
	}
}
