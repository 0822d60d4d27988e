/*
 * Hands out byte buffers for chunked reads and takes them back, keeping a small shared list of
 * spare minimum-size buffers. Requests up to 32000 bytes reuse a pooled buffer when one is free;
 * larger requests are rounded up to a multiple of 32000 and newly allocated. GetBiggerBuffer
 * copies into a larger array and hands the old one back to the pool, so callers must drop the old
 * reference.
 */
namespace App.Core
{
	using BriveNia.SuiteAnalyticsConnect;
	using BriveNia;
	using System.Collections;

	internal abstract class BufferPool
	{
		private const int MinBufferSize = 32000;
		
		private const int SizeIncrement = 32000;
		
		private const int InitialPoolSize = 1;
		
		private const int MaxPoolSize = 4;
		
		/// <summary>
		/// Shared by all threads; every read and change of this list happens under a lock on the
		/// list itself.
		/// </summary>
		private static ArrayList Pool;
		
		static BufferPool()
		{
			Pool = new ArrayList();
			for (int index = 0; index < InitialPoolSize; index++)
			{
				Pool.Add(new byte[MinBufferSize]);
			}
		}
		
		protected BufferPool()
		{
		}
		
		public static byte[] GetBuffer()
		{
			return GetBuffer(MinBufferSize);
		}
		
		public static byte[] GetBuffer(int minSize)
		{
			// The bound is int.MaxValue minus 32000, so rounding up by at most one increment below
			// stays within int.
			if (minSize >= 2147451647)
			{
				throw BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromCode(global::App.Resources.ErrorCode.BM_BUFFER_TOO_BIG);
			}
			else if (minSize <= MinBufferSize)
			{
				lock (Pool)
				{
					if (Pool.Count > 0)
					{
						byte[] pooled = (byte[]) Pool[0];
						Pool.RemoveAt(0);
						return pooled;
					}
				}
				return new byte[MinBufferSize];
			}
			else
			{
				// Rounds up to the next multiple of 32000: 50000 gives (17999 / 32000) + 1 = 1
				// increment, so 64000; 64001 gives 2 increments, so 96000.
				int increments = (minSize - MinBufferSize - 1) / SizeIncrement + 1;
				return new byte[MinBufferSize + increments * SizeIncrement];
			}
		}
		
		public static byte[] GetBiggerBuffer(byte[] buffer)
		{
			if (buffer.Length + SizeIncrement >= 2147451647)
			{
				throw BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromCode(global::App.Resources.ErrorCode.BM_BUFFER_TOO_BIG);
			}
			byte[] bigger = new byte[buffer.Length + SizeIncrement];
			System.Array.Copy(buffer, 0, bigger, 0, buffer.Length);
			ReturnBuffer(buffer);
			return bigger;
		}
		
		public static byte[] GetBiggerBuffer(byte[] buffer, int minSize)
		{
			if (minSize <= buffer.Length)
			{
				return buffer;
			}
			if (minSize >= 2147451647)
			{
				throw BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromCode(global::App.Resources.ErrorCode.BM_BUFFER_TOO_BIG);
			}
			int increments = (minSize - MinBufferSize - 1) / SizeIncrement + 1;
			byte[] bigger = new byte[MinBufferSize + increments * SizeIncrement];
			System.Array.Copy(buffer, 0, bigger, 0, buffer.Length);
			ReturnBuffer(buffer);
			return bigger;
		}
		
		public static void ReturnBuffer(byte[] buffer)
		{
			lock (Pool)
			{
				// Only arrays of exactly the minimum size are kept, so grown buffers are left to
				// the garbage collector.
				if (Pool.Count <= MaxPoolSize && buffer.Length == MinBufferSize)
				{
					Pool.Add(buffer);
				}
			}
		}
	}
}
