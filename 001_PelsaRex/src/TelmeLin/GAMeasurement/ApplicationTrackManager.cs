using System;
using System.Collections.Generic;

namespace GAMeasurement
{
	/// <summary>
	/// Usage statistics of the app (sessions and events). No statistics service is set up in this
	/// build: the session and the events are kept in memory and sent nowhere.
	/// </summary>
	public class ApplicationTrackManager
	{
		readonly List<string> events = new List<string> ();

		public static ApplicationTrackManager Instance { get; } = new ApplicationTrackManager ();

		/// <summary>
		/// When the running session started; null outside a session.
		/// </summary>
		public DateTime? SessionStarted { get; private set; }

		/// <summary>
		/// The events logged in this run, as "category/action/label".
		/// </summary>
		public IReadOnlyList<string> Events => events;

		public void StartSession ()
		{
			SessionStarted = DateTime.Now;
		}

		public void EndSession ()
		{
			SessionStarted = null;
		}

		public void LogEvent (string category, string action, string label)
		{
			lock (events)
				events.Add (category + "/" + action + "/" + label);
		}
	}
}
