/*
 * Entry point. It registers the platform implementations the shared core uses for file access,
 * video conversion, token encryption and completed operations. It then fills in a missing
 * conversion profile and a missing language, saving each, and sets the UI culture. Finally it
 * initializes AppKit, starts the tracking session, records whether the system is in dark or light
 * mode, and hands control to the AppKit run loop.
 */
using System;
using AppKit;
using System.Globalization;
using TelmeLin.Common;
using VD.Core.Localization;
using GAMeasurement;

using NativeImplementation = VD.Core.Common.NativeImplementation;


namespace TelmeLin
{
	static class MainClass
	{
		static void Main (string[] args)
		{
			NativeImplementation.FileAccess = new NativeFileAccess ();
            NativeImplementation.VideoConverterProvider = new VideoConverterProvider ();
            NativeImplementation.TalviNiaTokenCryptor = new TalviNiaTokenCryptor();
			NativeImplementation.CompletedOperationsManager = CompletedOperationsManager.Instance;
            if (string.IsNullOrEmpty (VD.Core.Settings.ApplicationSettings.Instance.ConversionProfileIdentify)) {
                VD.Core.Settings.ApplicationSettings.Instance.ConversionProfileIdentify = VD.Core.Conversion.ConversionProfileManager.DEFAULT_PROFILE_ID;
                VD.Core.Settings.ApplicationSettings.Instance.Save ();
            }
			string language = VD.Core.Settings.ApplicationSettings.Instance.Language;
			// Saved so that later launches read "en" directly.
			if (string.IsNullOrEmpty (language)) {
				VD.Core.Settings.ApplicationSettings.Instance.Language = "en";
				VD.Core.Settings.ApplicationSettings.Instance.Save ();
				language = "en";
			}
			LocalizationManager.UICulture = new CultureInfo (language);
			// An AggregateException thrown during Init is ignored and startup continues.
			try {
				NSApplication.Init ();
				NSApplication.CheckForEventAndDelegateMismatches = false;
			} catch (AggregateException) {
			}

			ApplicationTrackManager.Instance.StartSession ();
            // The theme is read once here, before the run loop starts.
            Helper.CurrentTheme = Helper.IsInDarkMode ? CurrentOsTheme.Dark : CurrentOsTheme.Light;
			NSApplication.Main (args);
		}
	}
}
