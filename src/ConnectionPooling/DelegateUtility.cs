using System;

namespace ConnectionPooling
{
	internal static class DelegateUtility
	{
		/// <summary>The first delegate of a handler list whose target is an OpenAccessCommandBuilder, else null.</summary>
		internal static Delegate FindBuilder(Delegate handler)
		{
			foreach (Delegate d in handler.GetInvocationList())
			{
				if (d.Target is BriveNia.SuiteAnalyticsConnect.OpenAccessCommandBuilder)
				{
					return d;
				}
			}
			return null;
		}
	}
}
