/*
 * Describes a session event by its session state, data-token ownership, SPDU indication, direction
 * and a bit mask of functionality requirements, and compares events by these values rather than by
 * reference.
 */
using App.Connections;

namespace Connections
{
	/// <summary> session state, indication and direction of an event
	/// 
	/// </summary>
	internal class SessionEvent
	{
		internal IiopSession.SessionState state;
		internal bool ownsDataToken;
		internal IiopSession.SpduIndication indication;
		internal bool outgoing;
		internal int fuReq;

        protected SessionEvent()
        {
            return ;
        }

        internal SessionEvent(IiopSession.SessionState state_, bool ownsDataToken_, IiopSession.SpduIndication indication_, bool outgoing_, int fuReq_)
        {
            state = state_;
            ownsDataToken = ownsDataToken_;
            indication = indication_;
            outgoing = outgoing_;
            fuReq = fuReq_;
        }

        public override bool Equals(object o)
        {
            SessionEvent other = (SessionEvent)o;
            // Events are equal when state, token ownership, indication and direction match and the
            // two fuReq masks share at least one bit. For example, 0x5 and 0x1 match, while 0x2
            // and 0x1 do not.
            return other.state == state && other.ownsDataToken == ownsDataToken && other.indication == indication && other.outgoing == outgoing && (other.fuReq & fuReq) > 0;
        }

        public override int GetHashCode()
        {
            // fuReq is left out of the hash because Equals matches masks that overlap rather than
            // masks that are identical. Hashing fuReq would give events that Equals treats as
            // equal different hash codes.
            return (int)state + (ownsDataToken ? 1 : 0) + (int)indication + (outgoing ? 1 : 0);
        }
    }
}
