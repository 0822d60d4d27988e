/*
 * Exception that carries an OpenAccessError built from an error code and an optional single
 * argument. Message and GetErrorNumber both come from that error, so the base message is never
 * shown through Message.
 */
using System;
using BriveNia.SuiteAnalyticsConnect;
using App.Resources;

namespace Connections
{
	internal class AuthException : Exception
	{
		private OpenAccessError error_;

		public AuthException(ErrorCode majorCode)
		{
			error_ = new OpenAccessError((int)majorCode);
		}

		public AuthException(ErrorCode majorCode, Exception inner) : base("", inner)
		{
			error_ = new OpenAccessError((int)majorCode);
		}

		public AuthException(ErrorCode majorCode, string arg)
		{
			error_ = new OpenAccessError((int)majorCode, new string[] { arg });
		}

		public override string Message
		{
			get
			{
				return error_.Message;
			}
		}

		public int GetErrorNumber()
		{
			return error_.Number;
		}
	}
}
