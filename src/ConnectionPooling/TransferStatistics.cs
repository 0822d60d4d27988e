/*
 * Keeps running totals of bytes and buffers sent and received, plus the largest single buffer in
 * each direction. Callers update each counter through its own method, and GetStatistics copies the
 * six values into a new Hashtable through the virtual ExportStatistics.
 */
using System.Collections;

namespace ConnectionPooling
{
	internal class TransferStatistics
	{
		private long m_bytesReceived;

		private long m_buffersReceived;

		/// <summary>
		/// Holds the largest count seen so far and only goes up until ResetStatistics is called.
		/// </summary>
		private long m_maxBytesPerBufferRecieved;

		private long m_bytesSent;

		private long m_buffersSent;

		private long m_maxBytesPerBufferSent;

		internal void IncrementBuffersReceived()
		{
			m_buffersReceived++;
		}

		internal void AddBytesReceived(int count)
		{
			// Adds the int count into a long total, with no checks on sign or size.
			m_bytesReceived += count;
		}

		internal void TrackMaxBytesReceived(int count)
		{
			// With counts 100 and then 50, the maximum stays at 100 because only a strictly larger
			// count replaces it.
			if (count > m_maxBytesPerBufferRecieved)
			{
				m_maxBytesPerBufferRecieved = count;
			}
		}

		internal void IncrementBuffersSent()
		{
			m_buffersSent++;
		}

		internal void AddBytesSent(int count)
		{
			m_bytesSent += count;
		}

		internal void TrackMaxBytesSent(int count)
		{
			if (count > m_maxBytesPerBufferSent)
			{
				m_maxBytesPerBufferSent = count;
			}
		}

		internal virtual void ExportStatistics(Hashtable statistics)
		{
			// Hashtable.Add throws if a key is already present, so the table passed in must not
			// already hold these names.
			statistics.Add("BytesReceived", m_bytesReceived);
			statistics.Add("BuffersReceived", m_buffersReceived);
			statistics.Add("MaxBytesPerBufferReceived", m_maxBytesPerBufferRecieved);
			statistics.Add("BytesSent", m_bytesSent);
			statistics.Add("BuffersSent", m_buffersSent);
			statistics.Add("MaxBytesPerBufferSent", m_maxBytesPerBufferSent);
		}

		/// <summary>
		/// Sets all six counters back to zero, including the two maximums.
		/// </summary>
		internal virtual void ResetStatistics()
		{
			m_bytesReceived = 0L;
			m_buffersReceived = 0L;
			m_maxBytesPerBufferRecieved = 0L;
			m_bytesSent = 0L;
			m_buffersSent = 0L;
			m_maxBytesPerBufferSent = 0L;
		}

		internal IDictionary GetStatistics()
		{
			Hashtable hashtable = new Hashtable();
			// The virtual ExportStatistics lets a subclass add its own entries to the new table.
			ExportStatistics(hashtable);
			return hashtable;
		}
	}
}
