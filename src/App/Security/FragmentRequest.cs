using App.Core;

namespace App.Security
{
	/// <summary> IIOP request that is sent as one fragment of a fragmented message
	/// </summary>
	internal class FragmentRequest:IiopMessage
	{
		/// <summary> first fragment of a request
		/// </summary>
		internal FragmentRequest(int reqId, int dataLen):base(IiopMessage.MessageType.kMSG_REQUEST, reqId, dataLen)
		{
			// A first fragment always has more fragments following, so the more-fragments bit is
			// set.
			SetFragment(IiopMessage.FragmentKind.kFRAG_FIRST);
		}

		/// <summary> middle fragment if more fragments follow, last fragment otherwise
		/// </summary>
		internal FragmentRequest(int reqId, int dataLen, bool moreFragments):base(IiopMessage.MessageType.kMSG_REQUEST, reqId, dataLen)
		{
			// A middle fragment sets the more-fragments bit; a last one leaves it clear.
			if (moreFragments)
			{
				SetFragment(IiopMessage.FragmentKind.kFRAG_MIDDLE);
				return;
			}
			SetFragment(IiopMessage.FragmentKind.kFRAG_LAST);
		}
	}
}
