namespace App.Security
{
	using System.Collections;
	using App.Core;
	using App.Resources;

	/// <summary>
	/// This class defines the codec for authentication in distributed environments.
	/// <para>
	/// It sends a collection of descriptors to the server on behalf of the
	/// active SSP client context.
	/// </para>
	/// </summary>
	internal class BatchResult : MessageBase
	{

		/// <summary>
		/// This method construct an SSP authentication codec </summary>
		/// <param name="func"> The SSP message identifier. </param>
		/// <param name="descriptors"> A collection of <code>SspElement</code>s. </param>
		/// <param name="context"> the active SSP client context. </param>
		public BatchResult(SspFunction func, ICollection descriptors, RequestBase context) : base(func, context) // authentication package
		{
			descriptors_ = descriptors;
		}

		//
		// SSP codec encoding and decoding
		//

		/// <summary>
		/// Encodes SSP authentication codec.
		/// </summary>
		protected override void WriteContext()
		{
			// request information

			// session is optional
			sos.WriteReference(context.Reference);

			// The count is written before the descriptors and must match them. Every item must be
			// an SspElement, or the cast throws.
			int numDescriptors = descriptors_.Count;
			sos.WriteCompactInt(numDescriptors);

			// Descriptors are written in the collection's enumeration order.
			foreach (object descriptor in descriptors_)
			{
				(( SspElement ) descriptor).Serialize(sos);
			}
		}
		private System.Collections.ICollection descriptors_;
	}

}
