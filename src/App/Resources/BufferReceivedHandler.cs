/*
 * Delegate type for a callback that receives a byte array together with an offset and a count.
 */
namespace App.Resources
{
	internal delegate void BufferReceivedHandler(byte[] bbuf, int offset, int count);
}
