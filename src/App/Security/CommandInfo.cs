namespace App.Security
{
	using System;
	using System.Collections;
	using App.Core;
	using App.Resources;

	/// <summary>
	/// This class defines the SSP administration codec.
	/// <para>
	/// SSP administration verbs are used to modify the environment and are usually
	/// communicated on behalf of the application.
	/// </para>
	/// For internal use by the core.
	/// </summary>
	internal class CommandInfo : MessageBase
	{
		protected System.Collections.ArrayList subVerbs;

		/// <summary>
		/// This method construct an SSP administration codec </summary>
		/// <param name="context">
		///  the active SSP client context. </param>
		/// <param name="subVerbs">
		///  list of verbs to send to the server. </param>
		public CommandInfo(RequestBase context, System.Collections.ArrayList subVerbs) : base(SspFunction.kSSP_FUNC_ADMIN, context)
		{
			this.subVerbs = subVerbs;
		}

		/// <summary>
		/// This method streams the verbs over to the connection to the server.
		/// </summary>
		private void WriteSubVerbs()
		{
			// Verbs are written in list order, which is the order the reply is matched against.
			for (int i = subVerbs.Count, j = 0;j < i;j++)
			{
				// Stream 'this' verb structure
				((AttributeRequest) subVerbs[j]).Serialize(this.sos);
			}
		}

		//
		// SSP codec encoding and decoding
		//

		/// <summary>
		/// This method encodes SSP administration codec.
		/// </summary>
		protected override void WriteContext()
		{
			// request information
			//   number of verbs per administration request
			sos.WritePackedInt(subVerbs.Count);
			// for each verb in subVerbs
			//   write the verb structure
			//
			WriteSubVerbs();
		}

		/// <summary>
		/// This method decodes SSP administration codec.
		/// </summary>
		protected override void ReadHeader()
		{
			// reply information
			//   should be always zero
			sis.ReadUInt32();
			//   number of verbs the admin request was providing
			uint verbs = sis.ReadUInt32();
			// The reply must report exactly as many verbs as were sent.
			if (verbs != subVerbs.Count)
			{
				throw BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromCode(ErrorCode.SSP_UNEXPECTED_VALUE);
			}
			//   for each verb
			//      - update the verb structure
			//
			for (uint j = 0; j < verbs; j++)
			{
				// update the current verb structure
				AttributeRequest verb = (AttributeRequest) subVerbs[0];
				// Each verb is removed as it is read, so the list is empty after decoding. Callers
				// read results from their own references to the verbs.
				subVerbs.RemoveAt(0);
				verb.Deserialize(sis);
			}
		}
	}

}
