// Stand-in for the app's usage statistics service, which is not rebuilt: no statistics service is
// set up in this build, so sessions and events are sent nowhere and nothing is kept.

namespace GAMeasurement
{
	/// <summary>
	/// Usage statistics of the app: its sessions and the events it logs.
	/// </summary>
	public class ApplicationTrackManager
	{
		public static ApplicationTrackManager Instance { get; } = new ApplicationTrackManager ();

		public void StartSession ()
		{
		}

		public void EndSession ()
		{
		}

		public void LogEvent (string category, string action, string label)
		{
		}
	}
}
