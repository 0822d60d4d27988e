/*
 * Builds a partial-bind message whose body is the context's reference followed by the partial
 * object encoding of the wrapped value.
 */
using App.Core;
using App.Resources;

namespace App.Security
{
	internal class PartialBindRequest : MessageBase
	{
		private IStreamableValue strVar_;

		public PartialBindRequest(IStreamableValue strVar, RequestBase context)
			: base(SspFunction.kSSP_FUNC_PARTIALBIND, context)
		{
			strVar_ = strVar;
		}

		protected override void WriteContext()
		{
			base.sos.WriteReference(base.context.Reference);
			strVar_.writePartialObjectOn(sos);
		}
	}
}
