namespace App.Core
{
	/// <summary>Value indicator sent before a value: OK 0, NULL -1, UNKNOWN -2, n &gt; 0 data of total length n.</summary>
	internal sealed class SspIndicator
	{
		public static readonly SspIndicator kSSP_INDICATOR_OK = new SspIndicator(0);
		public static readonly SspIndicator kSSP_INDICATOR_NULL = new SspIndicator(-1);
		public static readonly SspIndicator kSSP_INDICATOR_UNKNOWN = new SspIndicator(-2);

		private readonly int value_;

		private SspIndicator(int value)
		{
			value_ = value;
		}

		/// <summary>Returns the shared constant for 0/-1/-2, else a new indicator holding the value.</summary>
		public static SspIndicator FromValue(int value)
		{
			switch (value)
			{
			case 0: return kSSP_INDICATOR_OK;
			case -1: return kSSP_INDICATOR_NULL;
			case -2: return kSSP_INDICATOR_UNKNOWN;
			default: return new SspIndicator(value);
			}
		}

		/// <summary>The int value on the wire.</summary>
		public int IndicatorValue()
		{
			return value_;
		}

		/// <summary>True when a value follows (OK or a length).</summary>
		public bool isData()
		{
			return value_ >= 0;
		}
	}
}
