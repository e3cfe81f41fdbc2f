using System;
using wyDay.TurboActivate;

namespace TelmeLin.Licensing
{
	/// <summary>
	/// The Mac app's licence state, asked of the TurboActivate licence client: whether the product
	/// key is genuine, whether it or the trial has run out, and who it is licensed to. The state is
	/// read anew by CheckGenuineness, after an activation and when the app starts.
	/// </summary>
	public static class LicenseHelper
	{
		const string ProductId = "YOUR_TURBOACTIVATE_PRODUCT_ID";

		static wyDay.TurboActivate.TurboActivate turboActivate;
		static bool checkedOnce;
		static bool isGenuine;
		static bool isKeyExpired;
		static string expirationDate = string.Empty;
		static string licensedTo = string.Empty;

		/// <summary>
		/// The licence client; it checks and keeps product keys, activates them and runs trials.
		/// </summary>
		public static wyDay.TurboActivate.TurboActivate TurboActivate {
			get {
				if (turboActivate == null)
					turboActivate = new wyDay.TurboActivate.TurboActivate (ProductId);
				return turboActivate;
			}
		}

		/// <summary>
		/// An activated key that the licence client calls genuine.
		/// </summary>
		public static bool IsGenuine {
			get {
				EnsureChecked ();
				return isGenuine;
			}
		}

		/// <summary>
		/// A genuine key whose expiry date has passed.
		/// </summary>
		public static bool IsKeyExpired {
			get {
				EnsureChecked ();
				return isKeyExpired;
			}
		}

		/// <summary>
		/// The key's expiry date as the licence keeps it; empty for a key without one or without a
		/// key.
		/// </summary>
		public static string ExpirationDate {
			get {
				EnsureChecked ();
				return expirationDate;
			}
		}

		/// <summary>
		/// The name the key is licensed to; empty without a genuine key.
		/// </summary>
		public static string LicensedTo {
			get {
				EnsureChecked ();
				return licensedTo;
			}
		}

		/// <summary>
		/// The days of trial left; null until a trial has been asked for on this run.
		/// </summary>
		public static int? TrialDaysLeft { get; private set; }

		/// <summary>
		/// A running trial without a genuine key.
		/// </summary>
		public static bool IsInTrialMode => !IsGenuine && TrialDaysLeft.HasValue && TrialDaysLeft.Value > 0;

		/// <summary>
		/// Reads the licence state anew from the licence client.
		/// </summary>
		public static void CheckGenuineness ()
		{
			checkedOnce = true;
			isGenuine = false;
			isKeyExpired = false;
			expirationDate = string.Empty;
			licensedTo = string.Empty;
			try {
				var result = TurboActivate.IsGenuine ();
				if ((result == wyDay.TurboActivate.IsGenuineResult.Genuine || result == wyDay.TurboActivate.IsGenuineResult.GenuineFeaturesChanged) && TurboActivate.IsActivated ()) {
					isGenuine = true;
					licensedTo = TurboActivate.GetFeatureValue ("name") ?? string.Empty;
					expirationDate = TurboActivate.GetFeatureValue ("expiration") ?? string.Empty;
					if (!string.IsNullOrEmpty (expirationDate))
						isKeyExpired = !TurboActivate.IsDateValid (expirationDate, wyDay.TurboActivate.TA_DateCheckFlags.TA_HAS_NOT_EXPIRED);
				} else if (result == wyDay.TurboActivate.IsGenuineResult.KeyExpied) {
					isKeyExpired = true;
				}
			} catch (TurboActivateException) {
				// A licence client that cannot tell accepts nothing.
				isGenuine = false;
			}
		}

		/// <summary>
		/// Removes the activation and the key from this computer; false with the reason when the
		/// licence client refuses.
		/// </summary>
		public static bool Deactivate (out string error)
		{
			error = null;
			try {
				TurboActivate.Deactivate (true);
				CheckGenuineness ();
				return true;
			} catch (TurboActivateException ex) {
				error = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Starts the trial through the licence client and reads the days it grants.
		/// </summary>
		/// <exception cref="TurboActivateException">The licence client grants no trial.</exception>
		public static void UseTrial ()
		{
			var flags = wyDay.TurboActivate.TA_Flags.TA_USER | wyDay.TurboActivate.TA_Flags.TA_VERIFIED_TRIAL;
			TurboActivate.UseTrial (flags);
			TrialDaysLeft = (int)TurboActivate.TrialDaysRemaining (flags);
		}

		/// <summary>
		/// The product key kept on this computer; empty without an activated one.
		/// </summary>
		public static string GetLicenceKey ()
		{
			try {
				return IsGenuine ? TurboActivate.GetPKey () ?? string.Empty : string.Empty;
			} catch (TurboActivateException) {
				return string.Empty;
			}
		}

		static void EnsureChecked ()
		{
			if (!checkedOnce)
				CheckGenuineness ();
		}
	}
}
