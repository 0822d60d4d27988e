/*
 * Base class for the encoders. The constructor writes the header at once (a one-byte key length,
 * the key bytes, and the type tag from SpduTables.ToTag), so subclass constructors append their
 * parameters after it. getLen predicts that header as 2 plus the key length, and size() returns
 * the writer's BytesWritten count cast to int.
 */
using System.IO;
using App.Core;
using App.Resources;
using Connections;
using BriveNia.SuiteAnalyticsConnect;
namespace App.Connections
{
	internal class SpduWriterBase : SpduTables
	{
		private BigEndianWriter dos_;
		private Spdu spdu_;
		internal SpduWriterBase(Stream stream, Spdu spdu)
		{
			dos_ = new BigEndianWriter(stream);
			spdu_ = spdu;
			WriteSessionKey();
			WriteSpduType();
		}
		public int size()
		{
			return (int)dos_.BytesWritten();
		}
		public static int getLen(Spdu spdu)
		{
			byte[] sessionKey = spdu.getSessionKey();
			return 2 + sessionKey.Length;
		}
		private void WriteSessionKey()
		{
			byte[] sessionKey = spdu_.getSessionKey();
			try
			{
				// The length is cast to a single byte and is written even when the key is empty;
				// only the key bytes are then skipped.
				dos_.Write((byte)sessionKey.Length);
				if (sessionKey.Length != 0)
				{
					dos_.Write(sessionKey);
				}
			}
			catch (IOException ex)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.SPDU_IOEXCEPTION, ex);
			}
		}
		private void WriteSpduType()
		{
			sbyte tag = SpduTables.ToTag(spdu_.getSpduType());
			try
			{
				dos_.Write((byte)tag);
			}
			catch (IOException ex)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.SPDU_IOEXCEPTION, ex);
			}
		}
		protected BigEndianWriter GetDataOutput()
		{
			return dos_;
		}
	}
}
