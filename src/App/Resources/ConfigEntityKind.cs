/*
 * Enumeration of configuration entity kinds; each member takes an integer from zero upward in
 * declaration order.
 */
namespace App.Resources
{
	internal enum ConfigEntityKind
	{
		ATTRIBUTE,
		ENTITY,
		SERVICE,
		EVENTPROFILE,
		PROFILEENTRY,
		SERVICETEMPLATE,
		DATASOURCE,
		MVSGLOBAL,
		MVSDB2ROOT,
		MVSEXCI,
		MVSCICS,
		MVSUIDMAP,
		MGSSMECHAMISM,
		SSLCREDENTIAL
	}
}
