/*
 * Holds string constants used as keys for connection settings; the abstract class has only
 * constants and is used through the type name, never an instance.
 */
namespace App.Resources
{
	using System.Resources;
	using System.Net.Sockets;
	using System.Security.Principal;

	abstract class ConnectionKeys
	{
        public const string APPLICATIONNAME = "APPLICATIONNAME";
        public const string DATASOURCEORANUMBER0ISNUMERIC = "DATASOURCEORANUMBER0ISNUMERIC";
        public const string DATASOURCEMSSMAPLONGTODECIMAL = "DATASOURCEMSSMAPLONGTODECIMAL";
        public const string DATASOURCEDEFERDESCRIBEPARAM = "DATASOURCEDEFERDESCRIBEPARAM";        
        public const string SERVICE_SSLENABLED = "SERVICE_SSLENABLED";
        /// <summary>
        /// The stored key is QUERYTIMEOUT, without the DATASOURCE prefix that the field name
        /// carries.
        /// </summary>
        public const string DATASOURCE_QUERYTIMEOUT = "QUERYTIMEOUT";

        public const string IIOPOBJECTKEY = "IIOPOBJECTKEY";
        public const string IIOPOPERATIONTARGET = "IIOPOPERATIONTARGET";
    }
}
