/*
 * MemoryStream over a fixed buffer that can come from BufferPool; when it does, Close hands the
 * buffer back.
 */
using System.IO;
using System.Security.Cryptography;

using App.Core;

namespace Connections
{
    internal class PooledMemoryStream : MemoryStream
    {
        /// <summary>
        /// Rents the buffer from BufferPool and marks it managed; the stream's length is size.
        /// </summary>
        internal PooledMemoryStream(int size)
            : this(BufferPool.GetBuffer(size), 0, size, true)
        {
        }

        /// <summary>
        /// With managedBuffer false, the caller keeps ownership and Close leaves the buffer alone.
        /// </summary>
        internal PooledMemoryStream(byte[] buf, int begin, int length, bool managedBuffer)
            : base(buf, begin, length)
        {
            buf_ = buf;
            begin_ = begin;
            length_ = length;
            managedBuffer_ = managedBuffer;
        }

        internal byte[] ManagedBuffer()
        {
            return buf_;
        }

        public int BeginOffset()
        {
            return begin_;
        }

        public override void Close()
        {
            base.Close();
            if (managedBuffer_ && buf_ != null)
            {
                BufferPool.ReturnBuffer(buf_);
            }
            // Cleared after closing, so a second Close does not return the buffer twice, and
            // ManagedBuffer then gives null.
            buf_ = null;
        }

        byte[] buf_;
        int begin_;
        int length_;
        bool managedBuffer_;
    }
}
