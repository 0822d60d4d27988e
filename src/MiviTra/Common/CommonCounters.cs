using System.Threading;

namespace MiviTra.Common
{
	/// <summary>
	/// Pool and connection counters of one driver. They are created and updated only on Windows
	/// (the callers check the platform) and are kept in process.
	/// </summary>
	internal class CommonCounters
	{
		internal readonly Counter CurrentNumberOfConnectionPools = new Counter();

		internal readonly Counter CurrentNumberOfConnections = new Counter();

		internal readonly Counter CurrentNumberOfPooledConnections = new Counter();

		internal readonly Counter PeakNumberOfPooledConnections = new Counter();
	}

	/// <summary>
	/// A thread-safe count.
	/// </summary>
	internal sealed class Counter
	{
		private long m_value;

		internal long Value
		{
			get { return Interlocked.Read(ref m_value); }
		}

		internal void Increment()
		{
			Interlocked.Increment(ref m_value);
		}

		internal void Decrement()
		{
			Interlocked.Decrement(ref m_value);
		}

		/// <summary>
		/// Raises this counter to the other's value when that is higher (keeps a peak).
		/// </summary>
		internal void RaiseTo(Counter other)
		{
			long value = other.Value;
			long current;
			while ((current = Interlocked.Read(ref m_value)) < value && Interlocked.CompareExchange(ref m_value, value, current) != current)
			{
			}
		}
	}
}
