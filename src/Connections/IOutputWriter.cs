namespace Connections
{
	/// <summary>
	/// Destination for generated SQL bytes (SqlStatement.WriteSql).
	/// </summary>
	internal interface IOutputWriter
	{
		void Write(byte[] buffer, int offset, int count);
	}
}
