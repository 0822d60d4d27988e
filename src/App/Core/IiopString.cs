using System;
using System.IO;
using BriveNia.SuiteAnalyticsConnect;
using App.Resources;

namespace App.Core
{
	/// <summary> class that encapsulates
	/// IDL:omg.org/CORBA/String:1.0
	/// 
	/// An IIOP string is a 4 byte length followed by the bytes of the string
	/// and a null terminator; the length includes the null terminator.
	/// </summary>
	internal sealed class IiopString
	{
		/// <summary> create this from the native bytes of the string
		/// 
		/// </summary>
		internal IiopString(byte[] str)
		{
			// The native bytes exclude the null terminator; setData appends it.
			inputString_ = str;
			setData();
		}
		
		/// <summary> create this from a message buffer obtained through the I/O stream
		/// 
		/// </summary>
		internal IiopString(System.IO.BinaryReader reader)
		{
			getData(reader);
            // The IIOP form is rebuilt from the bytes read so both forms are available.
            setData();

		}

		/// <summary>
		/// return the native string representation
		/// </summary>
		/// <returns> native string representation
		/// </returns>
		public byte[] getNativeString()
		{
			return inputString_;
		}
		
		
		/// <summary> return the IIOP representation: 4 byte length, string bytes and null terminator
		/// 
		/// </summary>
		/// <returns> IIOP string
		/// </returns>
		public byte[] getIIOPString()
		{
			return iiopString_;
		}
		
		/// <summary> Given native string bytes
        /// this method returns the length of the IIOP encoded string.
		/// 
		/// </summary>
		/// <param name="input">native bytes of the String
		/// </param>
		/// <returns> IIOP encoded String Length
		/// </returns>
		public static int getLengthIIOPString(byte[] input)
		{
				// Example: a 3 byte name encodes as 4 + 3 + 1 = 8 bytes.
				return 4 + input.Length + 1;
		}

		private static byte[] readBytes(System.IO.BinaryReader reader, int count)
		{
			if (count < 0)
			{
				throw OpenAccessException.FromCode(ErrorCode.IIOP_DATALEN);
			}
			using (System.IO.MemoryStream buffer = new System.IO.MemoryStream())
			{
				byte[] chunk = new byte[Math.Min(count, 8192)];
				int remaining = count;
				while (remaining > 0)
				{
					int read = reader.Read(chunk, 0, Math.Min(remaining, chunk.Length));
					if (read <= 0)
					{
						throw new System.IO.EndOfStreamException();
					}
					buffer.Write(chunk, 0, read);
					remaining -= read;
				}
				return buffer.ToArray();
			}
		}
		private byte[] inputString_;
		private byte[] iiopString_;
		private int inputStrLen;
		private int iiopStrLen;

		/// <summary> encode the native string into the IIOP representation
		/// </summary>
		private void  setData()
		{
			inputStrLen = inputString_.Length; // does not include a padding null terminator
			iiopStrLen = 4 + inputStrLen + 1;
			// room for the 4 byte length, the string bytes and the null terminator
			iiopString_ = new byte[iiopStrLen];

			System.IO.Stream stream = new System.IO.MemoryStream(iiopString_);
			System.IO.BinaryWriter bout = new BigEndianWriter(stream);

			//encode data in at this point
			try
			{
				// The length written includes the null terminator, so "ab" gives 3.
				bout.Write(inputStrLen + 1);

				stream.Write(inputString_, 0, inputStrLen);

				stream.WriteByte((byte) '\0');
			}
			catch (System.IO.IOException e)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.IIOP_IOEXCEPTION, e);
			}
		}
		
		/// <summary> get the actual native string out of the IIOP byte stream
		/// </summary>
		private void  getData(System.IO.BinaryReader reader)
		{
			try
			{
				int _inputStrLen = reader.ReadInt32(); // we get back the length of the string plus the null byte (\0)
				
				// The bytes read include the terminator byte, since the length on the wire counts
				// it; the terminator is then dropped from the native bytes.
				inputString_ = readBytes(reader, _inputStrLen);
				if (inputString_.Length > 0)
				{
					Array.Resize(ref inputString_, inputString_.Length - 1);
				}
			}
			catch (System.IO.IOException e)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.IIOP_IOEXCEPTION, e);
			}
		}
	}
}
