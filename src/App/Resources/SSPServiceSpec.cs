/*
 * Declares the contract for values that can be written to a WireWriter and read back from a
 * WireReader, plus the numbered operation codes in ServiceOperation. Both types are only declared
 * here.
 */
using App.Core;
using Connections;

namespace App.Resources
{
	internal interface IStreamableValue
	{
		/// <summary>
		/// Takes a WireWriter and returns nothing, so anything it produces goes through that
		/// writer.
		/// </summary>
		void writePartialObjectOn(WireWriter sos);

		bool isNull();

		void writeObjectOn(WireWriter sos, int length);

		/// <summary>
		/// The buffer, offset and length follow the usual fill-a-range pattern, and the int result
		/// is the count reported back.
		/// </summary>
		int readLongData(WireReader sis, byte[] bytes, int offset, int length);
	}

	/// <summary>
	/// Each member has an explicit value, so reordering members leaves the numbers unchanged. There
	/// is no member for 10 or 32770, so casting those ints gives unnamed values.
	/// </summary>
	internal enum ServiceOperation
	{
		LISTENTITY_PK = 0,
		LISTENTITY = 1,
		ADMIN_GETVERSION2 = 2,
		ENTITYADD = 3,
		ENTITYDELETE = 4,
		ENTITYADDATTRIB = 5,
		ENTITYDELETEATTRIB = 6,
		ENTITYREPLACEATTRIB = 7,
		ENTITYDELETEALL = 8,
		ADMIN_CHECKVERSION2 = 9,
		SERVICECREATEFROMTPL = 11,
		SAVE = 12,
		SERVICEREGISTER = 13,
		SERVICEUNREGISTER = 14,
		ENTITYFINDATTRIB = 15,
		/// <summary>
		/// The values from 100 to 106 are declared out of numeric order. Lookups go by value, not
		/// by where the member sits.
		/// </summary>
		LISTENTITY_PK_THISSRVC = 100,
		LISTENTITY_THISSRVC = 101,
		ENTITYFINDATTRIB_THISSRVC = 103,
		ENTITYFINDATTRIB_THISDSRC = 105,
		ENTITYFINDATTRIB_THISCONN = 106,
		ENTITYGETALLATTRIB_THISSRVC = 102,
		ENTITYGETALLATTRIB_THISDSRC = 104,
		SSLCRED_PRIVATEKEYADD = 200,
		SSLCRED_PRIVATEKEYIMPORT = 201,
		SSLCRED_CERTIFICATEGENERATE = 202,
		SSLCRED_CERTIFICATEREQUEST = 203,
		SSLCRED_CERTIFICATEIMPORT = 204,
		SSLCRED_CERTIFICATEEXPORT = 205,
		SSLCRED_INFO = 206,
		/// <summary>
		/// 32768 is 0x8000, so the OSINFO codes are the only ones with bit 15 set.
		/// </summary>
		OSINFO_GETOSTYPE = 32768,
		OSINFO_GETOSNAME = 32769,
		OSINFO_ENUMUSERS = 32771,
		OSINFO_ENUMDOMAINS = 32772,
		OSINFO_ENUMGROUPS = 32773
	}
}
