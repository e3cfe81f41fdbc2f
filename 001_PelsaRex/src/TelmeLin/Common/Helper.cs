using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using AppKit;
using CoreGraphics;
using Foundation;
using TelmeLin.TabControllers;
using VD.Core.ErrorManagement;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Settings;

namespace TelmeLin.Common
{
	/// <summary>
	/// Shared helpers of the Mac app: the main controller and browser logic it works with, the
	/// system theme, alerts and notifications, drawing and text measuring. The windows and dialogs
	/// are in Helper.Windows.cs, downloads in Helper.Downloads.cs and files in Helper.Files.cs.
	/// </summary>
	public static partial class Helper
	{
		/// <summary>
		/// The main window's controller, set when it loads; windows that need a storyboard or a
		/// parent window and have none given use its own.
		/// </summary>
		public static VDMainController MainController { get; set; }

		/// <summary>
		/// The logic of the Web tab, set with MainController; sign-in pages are opened in it.
		/// </summary>
		public static VDBrowseTabLogic LogicBrowser { get; set; }

		/// <summary>
		/// The width of the main window, kept up to date on resize; list rows are sized from it
		/// when their own view has no width yet. 0 until the window has loaded.
		/// </summary>
		public static nfloat MainWindowWidth { get; set; }

		/// <summary>
		/// The theme the views were last drawn for. Compared with IsInDarkMode to see whether the
		/// system theme changed since.
		/// </summary>
		public static CurrentOsTheme CurrentTheme { get; set; }

		#region Theme

		// The system setting is read from the defaults database at most once a second, since
		// drawing code asks for it often.
		static readonly TimeSpan themeCacheTime = TimeSpan.FromSeconds (1);
		static readonly object themeLock = new object ();
		static DateTime themeReadAt = DateTime.MinValue;
		static bool darkMode;

		/// <summary>
		/// Whether macOS is in dark mode: the global AppleInterfaceStyle default is "Dark" then,
		/// and missing in light mode.
		/// </summary>
		public static bool IsInDarkMode {
			get {
				lock (themeLock) {
					if (DateTime.UtcNow - themeReadAt < themeCacheTime)
						return darkMode;
					darkMode = string.Equals (RunTool ("defaults", "read -g AppleInterfaceStyle")?.Trim (), "Dark", StringComparison.OrdinalIgnoreCase);
					themeReadAt = DateTime.UtcNow;
					return darkMode;
				}
			}
		}

		/// <summary>
		/// Whether the view is drawn in dark mode. No view of the app sets its own appearance, so
		/// every view has the system's.
		/// </summary>
		public static bool IsViewInDarkMode (this NSView view)
		{
			return IsInDarkMode;
		}

		/// <summary>
		/// Runs a command-line tool and returns what it printed, or null when it could not run or
		/// failed.
		/// </summary>
		static string RunTool (string fileName, string arguments)
		{
			try {
				var info = new ProcessStartInfo (fileName, arguments) {
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					UseShellExecute = false,
					CreateNoWindow = true
				};
				using (var process = Process.Start (info)) {
					var output = process.StandardOutput.ReadToEnd ();
					process.WaitForExit (5000);
					return process.ExitCode == 0 ? output : null;
				}
			} catch (Exception) {
				return null;
			}
		}

		/// <summary>
		/// Opens a web address or a file with its default application (browser, player, Finder).
		/// </summary>
		public static void OpenWithDefaultApplication (string urlOrPath)
		{
			try {
				Process.Start (new ProcessStartInfo ("open", "\"" + urlOrPath.Replace ("\"", "\\\"") + "\"") { UseShellExecute = false });
			} catch (Exception ex) {
				LogError ("Could not open " + urlOrPath, ex);
			}
		}

		static void LogError (string description, Exception ex = null)
		{
			LogManager.Instance.Add (new LogItem {
				Type = LogItemType.Error,
				Description = description,
				Exception = ex,
				Occured = DateTime.Now
			});
		}

		#endregion

		#region Alerts and notifications

		/// <summary>
		/// Shows a message with an OK button and waits until it is closed. With invokeOnMainThread
		/// it is shown through the main thread, so callers on other threads may use it.
		/// </summary>
		public static void ShowAlert (string message, NSAlertStyle style = NSAlertStyle.Warning, bool invokeOnMainThread = true)
		{
			RunAlert (message, style, invokeOnMainThread, new List<string> { LocExtension.GetString ("Ok") });
		}

		/// <summary>
		/// Asks a question and returns the button chosen: 1000 for the first, 1001 for the second,
		/// 1002 for the third. Without buttons they are Yes and No, so 1001 means no.
		/// </summary>
		public static nint ShowConfirmationAlert (string message, NSAlertStyle style, bool invokeOnMainThread = true, List<string> buttons = null)
		{
			if (buttons == null || buttons.Count == 0)
				buttons = new List<string> { LocExtension.GetString ("OptionYes"), LocExtension.GetString ("OptionNo") };
			return RunAlert (message, style, invokeOnMainThread, buttons);
		}

		static nint RunAlert (string message, NSAlertStyle style, bool invokeOnMainThread, List<string> buttons)
		{
			nint result = 0;
			Action show = () => {
				var alert = new NSAlert {
					MessageText = LocExtension.GetString ("ApplicationName"),
					InformativeText = message ?? string.Empty,
					AlertStyle = style
				};
				foreach (var title in buttons)
					alert.AddButton (title);
				result = alert.RunModal ();
			};
			if (invokeOnMainThread)
				NSApplication.SharedApplication.InvokeOnMainThread (show);
			else
				show ();
			return result;
		}

		/// <summary>
		/// Posts a macOS notification with the title and text, as the user set the app's
		/// notifications in System Preferences. context is what the notification is about (a log
		/// item or a download); it is logged with the text when the notification cannot be shown.
		/// </summary>
		public static void PostNotification (string title, string text, object context = null)
		{
			var script = string.Format ("display notification \"{0}\" with title \"{1}\"", EscapeAppleScript (text), EscapeAppleScript (title));
			NSApplication.SharedApplication.BeginInvokeOnMainThread (() => {
				try {
					NSDictionary error;
					new NSAppleScript (script).ExecuteAndReturnError (out error);
					if (error != null)
						LogError ("Notification not shown: " + title + " - " + text + (context == null ? string.Empty : " (" + context + ")"));
				} catch (Exception ex) {
					LogError ("Notification not shown: " + title + " - " + text, ex);
				}
			});
		}

		static string EscapeAppleScript (string text)
		{
			return (text ?? string.Empty).Replace ("\\", "\\\\").Replace ("\"", "\\\"");
		}

		#endregion

		#region Formatting

		/// <summary>
		/// The text's UTF-8 bytes in Base64, as the player page and the licence server expect
		/// parameters; empty for null.
		/// </summary>
		public static string Base64Encode (string plainText)
		{
			return plainText.ToBase64 ();
		}

		/// <summary>
		/// The colour written as "#RGB", "#RRGGBB" or "#RRGGBBAA" (the # may be left out). A value
		/// that is not such a colour gives black.
		/// </summary>
		public static NSColor GetNSColorFromHexstring (string hex)
		{
			var value = (hex ?? string.Empty).Trim ().TrimStart ('#');
			if (value.Length == 3)
				value = string.Concat (value [0], value [0], value [1], value [1], value [2], value [2]);
			if (value.Length == 6)
				value += "FF";
			uint rgba;
			if (value.Length != 8 || !uint.TryParse (value, System.Globalization.NumberStyles.HexNumber, null, out rgba))
				return NSColor.Black;
			return NSColor.FromRgba ((nfloat)(((rgba >> 24) & 0xFF) / 255.0), (nfloat)(((rgba >> 16) & 0xFF) / 255.0),
				(nfloat)(((rgba >> 8) & 0xFF) / 255.0), (nfloat)((rgba & 0xFF) / 255.0));
		}

		/// <summary>
		/// The width in points of the text drawn in the font, rounded up.
		/// </summary>
		public static int GetStringLengthInPixels (string text, NSFont font)
		{
			if (string.IsNullOrEmpty (text))
				return 0;
			var attributes = new NSStringAttributes ();
			if (font != null)
				attributes.Font = font;
			var size = new NSAttributedString (text, attributes).Size;
			return (int)Math.Ceiling ((double)size.Width);
		}

		/// <summary>
		/// Fits a filter tab header to its title: the box is placed at offset and made as wide as
		/// the label's text plus a margin on each side; the label and the button fill it. Returns
		/// the new width.
		/// </summary>
		public static int SizeTabHeaderByStringLength (NSBox box, NSTextField label, NSButton button, int offset)
		{
			const int margin = 8;
			var width = GetStringLengthInPixels (label.StringValue, label.Font) + 2 * margin;
			var frame = box.Frame;
			box.Frame = new CGRect (offset, frame.Y, width, frame.Height);
			var labelFrame = label.Frame;
			label.Frame = new CGRect (margin, labelFrame.Y, width - 2 * margin, labelFrame.Height);
			if (button != null) {
				var buttonFrame = button.Frame;
				button.Frame = new CGRect (0, buttonFrame.Y, width, buttonFrame.Height);
			}
			return width;
		}

		/// <summary>
		/// Styles a menu item as a section header: the title small and dimmed, not selectable.
		/// </summary>
		public static void SetMenuHeaderStyle (NSMenuItem item, string title, NSFont font)
		{
			var paragraphStyle = new NSMutableParagraphStyle ();
			paragraphStyle.Alignment = NSTextAlignment.Left;
			var attributes = new NSStringAttributes {
				ForegroundColor = IsInDarkMode ? NSColor.FromRgba (1, 1, 1, 0.5f) : NSColor.FromRgba (0, 0, 0, 0.5f),
				ParagraphStyle = paragraphStyle
			};
			if (font != null)
				attributes.Font = NSFontManager.SharedFontManager.ConvertFont (font, 12);
			// The plain title is set too: headers are found again by it.
			item.Title = title ?? string.Empty;
			item.AttributedTitle = new NSAttributedString (title ?? string.Empty, attributes);
			// Disabled items are the headers; the menus keep this while AutoEnablesItems is off.
			item.Enabled = false;
		}

		/// <summary>
		/// Styles a menu item as an entry under a header: the title in the font, indented.
		/// </summary>
		public static void SetMenuNormalStyle (NSMenuItem item, string title, NSFont font)
		{
			var paragraphStyle = new NSMutableParagraphStyle ();
			paragraphStyle.Alignment = NSTextAlignment.Left;
			var attributes = new NSStringAttributes {
				ParagraphStyle = paragraphStyle
			};
			if (font != null)
				attributes.Font = font;
			item.Title = title ?? string.Empty;
			item.AttributedTitle = new NSAttributedString (title ?? string.Empty, attributes);
			item.Enabled = true;
			item.IndentationLevel = 3;
		}

		#endregion

		#region Images

		static readonly ConcurrentDictionary<string, NSImage> imageCache = new ConcurrentDictionary<string, NSImage> ();
		static readonly HttpClient imageClient = new HttpClient { Timeout = TimeSpan.FromSeconds (20) };

		/// <summary>
		/// The picture at the address (a thumbnail or a site icon), or null when the address is
		/// empty or the picture cannot be loaded. Pictures are kept on disk in the cache folder and
		/// in memory, so each address is downloaded once.
		/// </summary>
		public static NSImage GetImageFromUrl (string url)
		{
			if (string.IsNullOrEmpty (url))
				return null;
			NSImage cached;
			if (imageCache.TryGetValue (url, out cached))
				return cached;
			try {
				var file = url;
				if (url.StartsWith ("http", StringComparison.OrdinalIgnoreCase)) {
					file = Path.Combine (ImageCacheFolder, HashOf (url) + ".img");
					if (!File.Exists (file)) {
						var bytes = imageClient.GetByteArrayAsync (url).GetAwaiter ().GetResult ();
						if (bytes == null || bytes.Length == 0)
							return null;
						File.WriteAllBytes (file, bytes);
					}
				} else if (!File.Exists (file)) {
					return null;
				}
				var image = new NSImage (NSUrl.FromFilename (file));
				imageCache [url] = image;
				return image;
			} catch (Exception) {
				return null;
			}
		}

		static string ImageCacheFolder {
			get {
				var folder = Path.Combine (ApplicationSettings.LocalAppData, "Thumbnails");
				Directory.CreateDirectory (folder);
				return folder;
			}
		}

		static string HashOf (string text)
		{
			using (var sha = SHA1.Create ()) {
				var hash = sha.ComputeHash (Encoding.UTF8.GetBytes (text));
				return BitConverter.ToString (hash).Replace ("-", string.Empty).ToLowerInvariant ();
			}
		}

		/// <summary>
		/// A blurred copy of the picture, the same size, shown under the play button when the
		/// mouse is over a thumbnail; null for null.
		/// </summary>
		public static NSImage GetImageBlurred (NSImage image)
		{
			if (image == null)
				return null;
			try {
				var input = CoreImage.CIImage.FromData (image.AsTiff ());
				var blur = new CoreImage.CIGaussianBlur {
					InputImage = input,
					Radius = 6f
				};
				// The blur spreads past the edges; the result is cut back to the picture.
				var output = blur.OutputImage.ImageByCroppingToRect (input.Extent);
				var blurred = new NSImage (image.Size);
				blurred.AddRepresentation (NSCIImageRep.FromCIImage (output));
				return blurred;
			} catch (Exception) {
				return image;
			}
		}

		// The running fade of each view and key, so a new one replaces the old.
		static readonly ConcurrentDictionary<string, Timer> transitions = new ConcurrentDictionary<string, Timer> ();

		/// <summary>
		/// Makes the next change of the image view's picture a fade: the view turns transparent
		/// and comes back over duration seconds. A later transition with the same key on the same
		/// view replaces a running one.
		/// </summary>
		public static void ApplyBlurTransition (NSImageView view, string key, float duration = 0.25f)
		{
			if (view == null)
				return;
			view.WantsLayer = true;
			var id = key + "@" + view.GetHashCode ();
			const int steps = 10;
			var step = 0;
			Timer timer = null;
			timer = new Timer (state => {
				var current = Interlocked.Increment (ref step);
				view.BeginInvokeOnMainThread (() => {
					view.AlphaValue = (nfloat)Math.Min (1.0, (double)current / steps);
				});
				if (current >= steps) {
					Timer ended;
					if (transitions.TryGetValue (id, out ended) && ended == timer)
						transitions.TryRemove (id, out ended);
					timer.Dispose ();
				}
			}, null, Timeout.Infinite, Timeout.Infinite);
			var interval = Math.Max (1, (int)(duration * 1000 / steps));
			transitions.AddOrUpdate (id, timer, (k, old) => {
				old.Dispose ();
				return timer;
			});
			view.AlphaValue = 0;
			timer.Change (interval, interval);
		}

		#endregion
	}
}
