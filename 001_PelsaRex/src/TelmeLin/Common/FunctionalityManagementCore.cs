using System;
using System.Linq;
using TelmeLin.Licensing;
using VD.Core.ErrorManagement;
using VD.Core.Localization;
using CoreVersion = VD.Core.FunctionalityManagement.ApplicationVersion;

namespace TelmeLin.Common
{
	/// <summary>
	/// Decides which functions the Mac app may use. Only a genuine, unexpired key that LicenseHelper
	/// accepts makes it the Plus version, and only a running trial the trial version; otherwise it
	/// is the free version and the Plus-only functions are refused.
	/// </summary>
	public class FunctionalityManagementCore
	{
		/// <summary>
		/// The functions that the free version refuses.
		/// </summary>
		public enum LimitedFunctions
		{
			PlaylistDownload,
			Over3Feeds,
			Over3BatchDownloads,
			SchedulerSettings,
			OutputProfilesManagement,
			HighResolutionDownload
		}

		/// <summary>
		/// The editions, as the screens name them (the core's ApplicationVersion values).
		/// </summary>
		public static class ApplicationVersion
		{
			public const CoreVersion Free = CoreVersion.Free;
			public const CoreVersion Trial = CoreVersion.Trial;
			public const CoreVersion Plus = CoreVersion.Plus;
		}

		public static FunctionalityManagementCore Instance { get; } = new FunctionalityManagementCore ();

		/// <summary>
		/// Plus for a genuine key that has not expired, Trial for a running trial, Free otherwise.
		/// </summary>
		public CoreVersion Version {
			get {
				if (LicenseHelper.IsGenuine && !LicenseHelper.IsKeyExpired)
					return CoreVersion.Plus;
				if (LicenseHelper.IsInTrialMode)
					return CoreVersion.Trial;
				return CoreVersion.Free;
			}
		}

		/// <summary>
		/// Whether the function may be used now: in the Plus and trial versions always, in the free
		/// version never. A refusal with showMessage set puts the upgrade message into the event
		/// log; the callers show the Plus-features window themselves.
		/// </summary>
		public bool CheckAvailability (LimitedFunctions function, bool showMessage = false)
		{
			var version = Version;
			if (version == CoreVersion.Plus || version == CoreVersion.Trial)
				return true;
			if (showMessage) {
				LogManager.Instance.Add (new LogItem {
					Type = LogItemType.Warning,
					Description = LocExtension.GetString ("PremiumVersionOnly") + " (" + function + ")",
					Occured = DateTime.Now
				});
			}
			return false;
		}
	}

	/// <summary>
	/// The editions under the name the Web tab uses: the same values as
	/// FunctionalityManagementCore.ApplicationVersion.
	/// </summary>
	public static class FunctionalityVersion
	{
		public const CoreVersion Free = CoreVersion.Free;
		public const CoreVersion Trial = CoreVersion.Trial;
		public const CoreVersion Plus = CoreVersion.Plus;
	}
}
