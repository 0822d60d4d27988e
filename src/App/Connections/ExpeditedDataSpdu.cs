/*
 * Holds at most 14 bytes of user data for a kEXPDATA unit. Either constructor throws
 * SPDU_USERDATALEN for 15 or more bytes, and one of them also passes a session key to the base.
 * encode delegates to ExpeditedDataEncoder and returns its byte count.
 */
using System.IO;
using App.Resources;
using Connections;
using ListCounting;
using BriveNia.SuiteAnalyticsConnect;
namespace App.Connections
{
	internal class ExpeditedDataSpdu : Spdu
	{
		private const int kMAXUSERDATA = 14;
		private byte[] userData;

		internal ExpeditedDataSpdu(byte[] data) : base(SessionConstants.SpduKind.kEXPDATA)
		{
			if (data.Length > kMAXUSERDATA)
			{
				throw OpenAccessException.FromCode(ErrorCode.SPDU_USERDATALEN);
			}
			// The caller's array is stored by reference, so later changes the caller makes to it
			// show through.
			userData = data;
		}

		internal ExpeditedDataSpdu(byte[] sessionKey, byte[] data) : base(SessionConstants.SpduKind.kEXPDATA, sessionKey)
		{
			if (data.Length > kMAXUSERDATA)
			{
				throw OpenAccessException.FromCode(ErrorCode.SPDU_USERDATALEN);
			}
			userData = data;
		}

		public virtual byte[] getUserData()
		{
			return userData;
		}

		public override int encode(Stream os)
		{
			ExpeditedDataEncoder encoder = new ExpeditedDataEncoder(os, this);
			return encoder.size();
		}
	}
}
