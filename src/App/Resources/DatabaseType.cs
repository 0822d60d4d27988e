/*
 * Enumeration of database types, starting with Unknown as the zero default.
 */
namespace App.Resources
{
	internal enum DatabaseType
	{
		Unknown,
		Access,
		DB2,
		Informix,
		MSSqlServer,
		Oracle,
		BriveNia,
		Sybase
	}
}
