using Connections;


namespace App.Connections
{
    /**
	 * StateTransition - holds the fields related to
	 * 		a message layer state, event, and next state. Used by the
	 * 		state transition table
	 */
	internal class StateTransition:SessionEvent
	{
		/// <summary>
		/// The state and data-token ownership the session moves to once the event held in the base
		/// class matches.
		/// </summary>
		internal IiopSession.SessionState newState;
		internal bool ownerDataToken;
		
		internal StateTransition(IiopSession.SessionState state_, bool ownsDataToken_, IiopSession.SpduIndication indication_, bool outgoing_, IiopSession.SessionState newState_, bool ownerDataToken_, int fuReq_):base(state_, ownsDataToken_, indication_, outgoing_, fuReq_)
        {
            newState = newState_;
            ownerDataToken = ownerDataToken_;
        }
    }
}
