namespace Connections
{
	using System;
	using System.IO;
	using System.Net.Security;
	using System.Security.Authentication;
	using App.Core;

	/// <summary>
	/// This class provides a convenient way of converting SSP data into an
	/// unsigned byte buffer which can then be sent over a socket.
	/// <para>
	/// The first preambleSize bytes of the buffer are reserved for the header
	/// which will contain the total message length.  The buffer grows whenever
	/// it reaches capacity.
	/// </para>
	/// </summary>
	internal class RequestStream : System.IO.Stream
	{
		//
		// instance variables
		//
		private System.IO.Stream innerStream;
		private bool isSSLEnabled;
		private string sslServerName;
		/// <summary>
		/// Holds the length of the initial header. </summary>
		private int preambleSize_;
		/// <summary>
		/// Holds the data to be streamed. </summary>
		private byte[] buf_;
		/// <summary>
		/// Holds the valid initial part of this stream's buffer.  Bytes up
		/// to but not including begin_ are reserved for the header which
		/// will contain the total message length. </summary>
		private int begin_;
		/// <summary>
		/// Holds the valid last byte in the initial stream's buffer. </summary>
		private int end_;
		/// <summary>
		/// The stream's current position. </summary>
		private int position_;

		internal void SetSslEnabled(bool isSSLEnabled)
		{
			this.isSSLEnabled = isSSLEnabled;
		}

		/// <summary>
		/// The first preambleSize bytes are reserved for the length header, so writing starts after
		/// them.
		/// </summary>
		internal RequestStream(int preambleSize, bool isSSLEnabled, string sslServerName)
		{
			preambleSize_ = preambleSize;
			begin_ = preambleSize;
			buf_ = BufferPool.GetBuffer();
			end_ = buf_.Length;
			position_ = preambleSize;
			this.isSSLEnabled = isSSLEnabled;
			this.sslServerName = sslServerName;
			// Writes go straight into buf_. The inner stream only serves Read, Seek, SetLength,
			// CanRead and CanSeek.
			innerStream = CreateInnerStream(position_);
		}

		private System.IO.Stream CreateInnerStream(int position)
		{
			// The MemoryStream wraps the current array and cannot grow. It must be rebuilt
			// whenever buf_ is replaced.
			System.IO.Stream stream = new System.IO.MemoryStream(buf_);
			if (isSSLEnabled)
			{
				stream = new System.Net.Security.SslStream(stream);
			}
			return stream;
		}

		/// <summary>
		/// Writes the specified byte to this stream.
		/// </summary>
		/// <param name="b"> the byte to be written. </param>
		public override void WriteByte(byte b)
		{
			// The buffer grows when the write position reaches its end, and the inner stream is
			// rebuilt over the new array.
			if (position_ >= end_)
			{
				buf_ = BufferPool.GetBiggerBuffer(buf_);
				end_ = buf_.Length;
				innerStream = CreateInnerStream(position_);
			}
			buf_[position_++] = b;
		}

		/// <summary>
		/// Writes len bytes from the specified byte array starting at offset off to
		/// this stream. </summary>
		/// <param name="b"> the data. </param>
		/// <param name="off"> the start offset in the data. </param>
		/// <param name="len"> the number of bytes to write. </param>
		public override void Write(byte[] b, int off, int len)
		{
			// A zero or negative length writes nothing.
			if (len <= 0)
			{
				return;
			}
			// The buffer keeps growing until the whole write fits.
			while (position_ + len > buf_.Length)
			{
				buf_ = BufferPool.GetBiggerBuffer(buf_);
				end_ = buf_.Length;
				innerStream = CreateInnerStream(position_);
			}

			Array.Copy(b, off, buf_, position_, len);
			position_ += len;
		}

		/// <summary>
		/// Returns a stream over the reserved preamble of this object's buffer.
		/// </summary>
		/// <returns> a stream over the first preambleSize_ bytes of this object's buffer. </returns>
		internal System.IO.Stream GetPreambleStream()
		{
			// The preamble view wraps the current array. Call it after all body writes, because
			// growing the buffer replaces that array.
			return new System.IO.MemoryStream(buf_,0,preambleSize_);
		}

		/// <summary>
		/// This returns a direct reference to the data buffer
		/// associated with this object. </summary>
		/// <returns> a direct reference to the internal buf_ data member. </returns>
		internal byte[] GetBuffer()
		{
			// This is the live array. It changes when the stream grows or is reset, so a reference
			// taken earlier goes stale.
			return buf_;
		}

		/// <summary>
		/// This method allows a larger data buffer to be associated
		/// with this stream. </summary>
		/// <param name="newSize"> the length of the greater data buffer. </param>
		internal void EnsureCapacity(int newSize)
		{
			if (newSize > buf_.Length)
			{
				buf_ = BufferPool.GetBiggerBuffer(buf_, newSize);
				innerStream = CreateInnerStream(position_);
			}
		}

		/// <summary>
		/// This method prepares this object for fresh data. It takes a new
		/// buffer and sets the position back to the end of the preamble.
		/// </summary>
		internal void ResetBuffer()
		{
			// The old buffer goes back to the pool first. Arrays obtained earlier through
			// GetBuffer must not be used after this.
			BufferPool.ReturnBuffer(buf_);
			buf_ = BufferPool.GetBuffer();

			end_ = buf_.Length;
			position_ = preambleSize_;
			innerStream = CreateInnerStream(position_);
		}

		public override void Close()
		{
			// The null check stops a second Close from returning the same buffer to the pool
			// twice.
			if (buf_ != null)
				BufferPool.ReturnBuffer(buf_);
			buf_ = null;
			innerStream.Close();
		}
		public override bool CanRead
		{
			get
			{
				return innerStream.CanRead;
			}
		}
		public override bool CanWrite
		{
			get
			{
				return true;
			}
		}
		public override bool CanSeek
		{
			get
			{
				return innerStream.CanSeek;
			}
		}

		/// <summary>
		/// This method returns the beginning of the valid data portion
		/// of this object's buffer. Since the first so many bytes of this
		/// buffer are reserved for the header, the begin_ is a constant.
		/// </summary>
		/// <returns> value of the begin_ data member. </returns>
		public int GetBeginOffset()
		{
			return begin_;
		}

		public override long Length
		{
			get
			{
				// Length excludes the preamble but Position does not. With an 8-byte preamble and
				// 100 bytes written, Position is 108 and Length is 100.
				return position_ - begin_;
			}
		}
		public override long Position
		{
			get
			{
				return position_;
			}
			set
			{
				// Values beyond the int range throw OverflowException.
				position_ = checked((int)value);
			}
		}
		public override void Flush()
		{ }
		public override long Seek(long offset, SeekOrigin origin)
		{
			return innerStream.Seek(offset, origin);
		}
		public override void SetLength(long value)
		{
			innerStream.SetLength(value);
		}
		public override int Read(byte[] buffer, int offset, int count)
		{
			return innerStream.Read(buffer, offset, count);
		}
	}

}
