/*
 * Declares three event-handler delegate types, each taking a sender object and its own event-args
 * type.
 */
using MiviTra.Common;

namespace BriveNia.SuiteAnalyticsConnect
{
	public delegate void OpenAccessInfoMessageEventHandler(object sender, OpenAccessInfoMessageEventArgs e);

	public delegate void OpenAccessRowUpdatedEventHandler(object sender, OpenAccessRowUpdatedEventArgs e);

	public delegate void OpenAccessRowUpdatingEventHandler(object sender, OpenAccessRowUpdatingEventArgs e);
}
