namespace App.Security
{
	using App.Core;
	using App.Resources;

	/// <summary>
	/// This class defines the SSP free variables codec.
	/// <para>
	/// SSP free variables are SSP objects that are not associated with a specific
	/// dbms level context.
	/// </para>
	/// For internal use by the core.
	/// </summary>
	internal class RowContext : MessageBase
	{

		/// <summary>
		/// This constructs a codec to send SSP free variables.
		/// </summary>
		/// <param name="kind"> identifies the free variable. </param>
		/// <param name="context"> the active SSP client context. </param>
		public RowContext(SspBindKind kind, RequestBase context) : base(SspFunction.kSSP_FUNC_FREEVARIABLES, context)
		{
			// Sent as kSSP_FUNC_FREEVARIABLES. SspSession.isLastCodecFreeVariables compares queued
			// codecs by this kind.
			kind_ = kind;
		}

		/// <summary>
		/// This method is used to identify the SSP variable.
		/// </summary>
		/// <returns> the enum used to identify the SSP variable. </returns>
		public SspBindKind GetKind()
		{
			return kind_;
		}
		/// <summary>
		/// This method encodes the functionality of a SSP free variable codec.
		/// </summary>
		protected override void WriteContext()
		{
			// The wire order is the context reference, then the kind as a compact value.
			sos.WriteReference(context.Reference);
			sos.WriteCompact((int)kind_);
		}
		private SspBindKind kind_;
	}

}
