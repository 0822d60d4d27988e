/*
 * Lists internal error codes as an implicitly numbered enum.
 */
namespace Connections
{
	/// <summary>
	/// Values run from 0 to 12 in declaration order. Inserting a member renumbers everything after
	/// it, and GENERIC_SYSTEM_ERROR is the default value.
	/// </summary>
	internal enum InternalErrorCode
	{
		GENERIC_SYSTEM_ERROR,
		NO_MORE_DATA_TO_READ,
		END_OF_STREAM,
		TEMP_BUF_READ_ERR,
		TEMP_FILE_TRUNCATE_ERR,
		TEMP_FILE_CREATE_ERR,
		TEMP_FILE_WRITE_ERR,
		TEMP_FILE_READ_ERR,
		TRANSLITERATION_TABLE_NOT_FOUND,
		ICU_TRANSLITERATION_TABLE_FORMAT_ERROR,
		ICU_MAPTYPE_NOT_SUPPORTED,
		TRANSLITERATION_DATA_FORMAT_ERROR,
		PEEK_EXCEEDS_INTERNAL_BUFFLEN
	}
}
