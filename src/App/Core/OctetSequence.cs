using System.IO;
using BriveNia.SuiteAnalyticsConnect;
using App.Resources;

namespace App.Core
{
	/// <summary> class encapsulates the 
	/// 
	/// IDL:omg.org/CORBA/OctetSequence:1.0
	/// 
	/// This IDL is simply defined
	/// 
	/// typedef sequence<octet> OctetSequence;
	/// 
	/// and it is a contiguous byte sequence
	/// 
	/// </summary>
	internal sealed class OctetSequence
	{
		private byte[] octetSequence;
		private byte[] iiopOctetSequence;
		/// <summary>
		/// A single zero byte written once per padding byte.
		/// </summary>
		private static readonly byte[] ALIGNMENT = new byte[] { (byte) '\x0'};

		/// <summary> create an IIOP OctetSequence with user native byte representation of a octet sequence
		/// </summary>
		internal OctetSequence(byte[] buff)
		{
			octetSequence = buff;
			setData();
		}
		
		/// <summary> create IIOP Octet sequence by reading the 4 byte length + variable octet sequence bytes
		/// and skipping the padding that follows the octet sequence
		/// </summary>
		internal OctetSequence(System.IO.BinaryReader bin)
		{
			getData(bin);
		}
		
		
		/// <summary> return the encapsulated sequence + length in octets that is IIOP formatted
		/// 
		/// </summary>
		/// <returns> this 4 byte length + octetsequence bytes + padding
		/// </returns>
		public byte[] getIIOPOctetSequence()
		{
			return iiopOctetSequence;
		}
		
		
		/// <summary> return the native representation of the Octet Sequence
		/// 
		/// </summary>
		/// <returns> bytes of the Octet sequence
		/// </returns>
		public byte[] getOctetSequence()
		{
			return octetSequence;
		}
		
		/// <summary> return the length of the IIOP encoded octet sequence
		/// </summary>
		public static int getLengthIIOPOctetSequence(byte[] octetSequence)
		{
			// Example: a 5 byte sequence takes 4 length bytes + 3 padding + 5 data = 12 bytes.
			return 4 + sizeOfOctetSequencePadding(octetSequence.Length) + octetSequence.Length;
		}

		private static int sizeOfOctetSequencePadding(int size)
		{
			// Pads up to the next multiple of 4; when the size is already a multiple, a full 4
			// bytes are added, e.g. size 8 gives 4.
			return (size / 4 + 1) * 4 - size;
		}

		private static byte[] readBytes(System.IO.BinaryReader reader, int count)
		{
			// A negative length read from the stream is rejected before anything is allocated.
			if (count < 0)
			{
				throw OpenAccessException.FromCode(ErrorCode.IIOP_DATALEN);
			}
			using (System.IO.MemoryStream buffer = new System.IO.MemoryStream())
			{
				// The chunk grows no larger than 8192 bytes, so a large length does not allocate
				// all its bytes at once.
				byte[] chunk = new byte[System.Math.Min(count, 8192)];
				int remaining = count;
				while (remaining > 0)
				{
					int read = reader.Read(chunk, 0, System.Math.Min(remaining, chunk.Length));
					// A stream that ends before count bytes arrive throws instead of returning a
					// short array.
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
		/// <summary> encode the octet sequence into the IIOP representation
		/// 
		/// </summary>
		private void  setData()
		{
			int paddedStringLen ;// bytes to accomodate  the length of the Octets sent on the wire
			int os_size = octetSequence.Length;
			paddedStringLen = 4 + 	                    // bytes to accomodate length of the bytes sent
				os_size + 	                            // bytes to accomodate the actual bytes in the octet sequence
				sizeOfOctetSequencePadding(os_size);    // bytes of padding
							
			iiopOctetSequence = new byte[paddedStringLen];
			//encode data in this object into a string
			System.IO.Stream stream = new System.IO.MemoryStream(iiopOctetSequence);
			System.IO.BinaryWriter ber = new BigEndianWriter(stream);

			try
			{
				// The length prefix counts only the data bytes, not the padding.
				ber.Write(os_size);
				stream.Write(octetSequence, 0, os_size);
				for (int i = 0; i < sizeOfOctetSequencePadding(os_size); i++)
				{
					stream.Write(ALIGNMENT, 0, 1);
				}
			}
			catch (System.IO.IOException e)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.IIOP_IOEXCEPTION, e);
			}
		}
		
		/// <summary> reads the encoded octet sequence and creates the native byte sequence
		/// 
		/// </summary>
		/// <param name="reader">a big endian reader
		/// </param>
    	private void  getData(System.IO.BinaryReader reader)
		{

			try
			{				
				int ss_len = reader.ReadInt32();	// get the bytes to accomodate the length of the octet sequence
				
				// compute padding
				int paddingSize = sizeOfOctetSequencePadding(ss_len);
				
				// read the ss_len data and return it to calling function
				octetSequence = readBytes(reader, ss_len);
				System.IO.BinaryReader seekHack = reader;
				long p = seekHack.BaseStream.Position;
				// Padding is skipped by seeking, so the base stream must support seeking.
				p = seekHack.BaseStream.Seek(paddingSize, System.IO.SeekOrigin.Current) - p;
			}
			catch (System.IO.IOException e)
			{
				throw OpenAccessException.FromCodeWithInner(ErrorCode.IIOP_IOEXCEPTION, e);
			}
		}
	}
}
