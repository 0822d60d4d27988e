/*
 * Supplies the level-9 set of call objects by inheriting every factory method from Version8Factory
 * and replacing only the logon, XA logon and two LOB read calls with other handler types. Every
 * other call comes unchanged from the base.
 */
using App.Core;
using App.Encryption;
using App.Resources;
using App.Security;

namespace AbortSpdu
{
	internal class Version9Factory : Version8Factory
	{
		internal Version9Factory(string name, int version)
			: base(name, version)
		{
		}

		internal override int FeatureLevel()
		{
			// This is the fixed level this factory reports, one above the 8 returned by its base.
			return 9;
		}

		internal override LogonCall CreateLogonCall(AttributeMap attributes, RequestBase request)
		{
			return new AsciiUserContextHandler(attributes, request);
		}

		internal override LogonForXaCall CreateLogonForXaCall(AttributeMap attributes, RequestBase request)
		{
			return new UserNameHandler(attributes, request);
		}

		internal override GetLobLengthCall CreateGetLobLengthCall(RequestBase request, LobLocator locator)
		{
			return new ClobEncodingHandler(request, locator);
		}

		internal override GetLobDataCall CreateGetLobDataCall(RequestBase request, LobLocator locator, byte[] data, int offset, uint length, int mode)
		{
			return new ClobGetLobDataCall(request, locator, data, offset, length, mode);
		}
	}
}
