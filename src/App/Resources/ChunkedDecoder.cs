/*
 * Appends decoded text from successive byte chunks to a StringBuilder, reusing one stateful
 * Decoder so characters split between chunks survive.
 */
namespace App.Resources
{
	using System.Text;

	internal class ChunkedDecoder
	{
		internal System.Text.Decoder decoder_;
		
		internal System.Text.StringBuilder Builder;
		
		internal char[] cbuf_ = new char[1024];
		
		internal ChunkedDecoder(System.Text.Decoder decoder, System.Text.StringBuilder builder)
		{
			decoder_ = decoder;
			Builder = builder;
		}
		
		internal void AppendBytes(byte[] bytes, int offset, int count)
		{
			int charCount = decoder_.GetCharCount(bytes, offset, count);
			if (cbuf_.Length < charCount)
			{
				// The scratch array grows to fit the largest chunk seen and never shrinks.
				cbuf_ = new char[charCount];
			}
			decoder_.GetChars(bytes, offset, count, cbuf_, 0);
			Builder.Append(cbuf_, 0, charCount);
		}
	}
}
