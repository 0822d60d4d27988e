namespace App.Encryption
{
	/// <summary>
	/// SSP level 7 provider, chosen when the server selects level 7. It builds its requests as the
	/// version 8 factory does and only reports its own level.
	/// </summary>
	internal class Ssp7Provider : Version8Factory
	{
		internal Ssp7Provider(string name, int version)
			: base(name, version)
		{
		}

		internal override int FeatureLevel()
		{
			return 7;
		}
	}
}
