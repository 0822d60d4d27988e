/*
 * Sends a request made of the context reference, an empty string and two zero compact integers,
 * then reads one compact integer from the reply header, which getXaRetCode returns.
 */
using App.Core;
using App.Resources;

namespace App.Security
{
    internal class ValueSource : MessageBase
    {
        /// <summary>
        /// Stays zero until ReadHeader has run.
        /// </summary>
        private int xaRetCode;

        public ValueSource(SspFunction sspCall, RequestBase context) : base(sspCall, context)
        {
        }

        protected override void WriteContext()
        {
            sos.WriteReference(context.Reference);
            sos.WriteString("");
            sos.WriteCompactInt(0);
            sos.WriteCompactInt(0);
        }

        protected override void ReadHeader()
        {
            xaRetCode = sis.ReadCompactInt();
        }

        public virtual int getXaRetCode()
        {
            return xaRetCode;
        }
    }
}
