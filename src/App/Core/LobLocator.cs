namespace App.Core
{
	/// <summary>
	/// Server-side large object handle: the locator bytes, refreshed by each read or write reply,
	/// plus what the last length and data requests reported.
	/// </summary>
	internal class LobLocator
	{
		internal LobType lobType;
		internal byte[] locator;
		internal ServerEncoding encoding;
		internal FetchStatus moreToCome;
		internal uint lobLength;

		internal LobLocator(LobType lobType, byte[] locator, ServerEncoding encoding)
		{
			this.lobType = lobType;
			this.locator = locator;
			this.encoding = encoding;
		}
	}
}
