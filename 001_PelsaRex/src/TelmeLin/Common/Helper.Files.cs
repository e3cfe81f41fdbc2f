using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using AppKit;
using Foundation;
using VD.Core.Settings;
using VD.Mac.Common;

namespace TelmeLin.Common
{
	/// <summary>
	/// Files and folders: sizes, Finder tags, the Finder's locations, folder contents, paths and
	/// the open panel.
	/// </summary>
	public static partial class Helper
	{
		// The extended attribute in which Finder keeps a file's tags, as a property list of
		// "name\ncolour" strings.
		const string TagsAttribute = "com.apple.metadata:_kMDItemUserTags";

		// Finder's colour tags, by their label number (the index in the workspace's label
		// colours).
		static readonly string[] tagNames = { null, "Gray", "Green", "Purple", "Blue", "Yellow", "Red", "Orange" };

		/// <summary>
		/// The size of the file in bytes; 0 when there is no such file.
		/// </summary>
		public static long GetFileSize (string path)
		{
			try {
				var info = new FileInfo (path);
				return info.Exists ? info.Length : 0;
			} catch (Exception) {
				return 0;
			}
		}

		/// <summary>
		/// Finder's colour tags, with their colours.
		/// </summary>
		public static List<SystemTag> GetSystemTags ()
		{
			var colors = NSWorkspace.SharedWorkspace.FileLabelColors;
			var tags = new List<SystemTag> ();
			for (var i = 1; i < tagNames.Length; i++)
				tags.Add (new SystemTag (tagNames [i], i < colors.Length ? colors [i] : NSColor.Clear));
			return tags;
		}

		/// <summary>
		/// Gives the file the Finder tags, in place of the ones it had. A colour tag's name gets
		/// its colour; others have none. A failure is logged.
		/// </summary>
		public static void WriteFileTags (string path, IEnumerable<string> tags)
		{
			if (string.IsNullOrEmpty (path) || tags == null || !File.Exists (path))
				return;
			var plist = new StringBuilder ();
			plist.Append ("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			plist.Append ("<!DOCTYPE plist PUBLIC \"-//Apple//DTD PLIST 1.0//EN\" \"http://www.apple.com/DTDs/PropertyList-1.0.dtd\">");
			plist.Append ("<plist version=\"1.0\"><array>");
			foreach (var tag in tags.Where (t => !string.IsNullOrWhiteSpace (t)).Distinct ()) {
				var label = Array.FindIndex (tagNames, n => n != null && string.Equals (n, tag, StringComparison.OrdinalIgnoreCase));
				var entry = label > 0 ? tagNames [label] + "\n" + label : tag;
				plist.Append ("<string>").Append (System.Security.SecurityElement.Escape (entry)).Append ("</string>");
			}
			plist.Append ("</array></plist>");
			try {
				var info = new ProcessStartInfo ("xattr") {
					UseShellExecute = false,
					RedirectStandardError = true,
					CreateNoWindow = true
				};
				info.ArgumentList.Add ("-w");
				info.ArgumentList.Add (TagsAttribute);
				info.ArgumentList.Add (plist.ToString ());
				info.ArgumentList.Add (path);
				using (var process = Process.Start (info)) {
					var error = process.StandardError.ReadToEnd ();
					process.WaitForExit (5000);
					if (process.ExitCode != 0)
						LogError ("The tags of " + path + " could not be written: " + error);
				}
			} catch (Exception ex) {
				LogError ("The tags of " + path + " could not be written.", ex);
			}
		}

		/// <summary>
		/// The Finder's locations of the kind: for Favorites the fixed Recents and AirDrop entries
		/// and the user's standard folders that exist; for Recents the folders downloaded to last,
		/// newest first. Icons suit the view's theme.
		/// </summary>
		public static List<OSLocation> ListSystemLocations (OSLocationTypes type, NSView view)
		{
			var dark = view.IsViewInDarkMode ();
			var locations = new List<OSLocation> ();
			if (type == OSLocationTypes.Recents) {
				foreach (var folder in GetFavoriteFolders ())
					locations.Add (new OSLocation (Path.GetFileName (folder), folder, false, NSWorkspace.SharedWorkspace.IconForFile (folder)));
				return locations;
			}
			var folderImage = NSImage.ImageNamed (dark ? "sidebar_folder_white" : "sidebar_folder");
			locations.Add (new OSLocation ("Recents", "Recents", true, folderImage));
			locations.Add (new OSLocation ("AirDrop", "/AirDrop", true, NSImage.ImageNamed (dark ? "sidebar_airdrop_white" : "sidebar_airdrop")));
			var home = Environment.GetFolderPath (Environment.SpecialFolder.UserProfile);
			var standard = new [] {
				Tuple.Create ("Movies", Path.Combine (home, "Movies")),
				Tuple.Create ("Applications", "/Applications"),
				Tuple.Create ("Desktop", Path.Combine (home, "Desktop")),
				Tuple.Create ("Documents", Path.Combine (home, "Documents")),
				Tuple.Create ("Downloads", Path.Combine (home, "Downloads")),
				Tuple.Create ("Music", Path.Combine (home, "Music")),
				Tuple.Create ("Pictures", Path.Combine (home, "Pictures")),
				Tuple.Create (Path.GetFileName (home), home)
			};
			foreach (var folder in standard) {
				if (Directory.Exists (folder.Item2))
					locations.Add (new OSLocation (folder.Item1, folder.Item2, false, NSWorkspace.SharedWorkspace.IconForFile (folder.Item2)));
			}
			return locations;
		}

		/// <summary>
		/// The folders the user saved downloads in (videos and audio), newest first, those that
		/// still exist.
		/// </summary>
		public static List<string> GetFavoriteFolders ()
		{
			var settings = ApplicationSettings.Instance;
			return settings.FavoriteDiskLocations.Reverse ()
				.Concat (settings.FavoriteAudioDiskLocations.Reverse ())
				.Where (f => !string.IsNullOrEmpty (f) && Directory.Exists (f))
				.Distinct ()
				.ToList ();
		}

		/// <summary>
		/// What is in the folder (only its subfolders with foldersOnly), hidden items left out,
		/// sorted by name; null when the folder can't be read.
		/// </summary>
		public static List<NSUrl> GetFolderContents (string path, bool foldersOnly)
		{
			if (string.IsNullOrEmpty (path) || !Directory.Exists (path))
				return null;
			NSError error;
			var contents = NSFileManager.DefaultManager.GetDirectoryContent (NSUrl.FromFilename (path), null, NSDirectoryEnumerationOptions.SkipsHiddenFiles, out error);
			if (error != null || contents == null)
				return null;
			return contents.Where (u => !foldersOnly || Directory.Exists (u.Path))
				.OrderBy (u => u.LastPathComponent, StringComparer.OrdinalIgnoreCase)
				.ToList ();
		}

		/// <summary>
		/// Whether an item of the folder list stands for the folder.
		/// </summary>
		public static bool FolderExistsInList (NSPopUpButton list, string folder)
		{
			if (list == null || string.IsNullOrEmpty (folder))
				return false;
			var wanted = folder.Length > 1 ? folder.TrimEnd ('/') : folder;
			return list.Items ().Any (item => {
				var path = item.RepresentedObject?.ToString ();
				if (string.IsNullOrEmpty (path))
					return false;
				return (path.Length > 1 ? path.TrimEnd ('/') : path) == wanted;
			});
		}

		/// <summary>
		/// Whether the path can name a file: absolute, with a name that is not only dots or
		/// spaces, no character a path or file name can't have, and no part over 255 characters.
		/// </summary>
		public static bool IsFilePathValid (string path)
		{
			if (string.IsNullOrWhiteSpace (path) || !Path.IsPathRooted (path))
				return false;
			if (path.IndexOfAny (Path.GetInvalidPathChars ()) >= 0)
				return false;
			var name = Path.GetFileName (path);
			if (string.IsNullOrWhiteSpace (name) || name.Trim ('.', ' ').Length == 0)
				return false;
			if (name.IndexOfAny (Path.GetInvalidFileNameChars ()) >= 0 || name.Contains (":"))
				return false;
			return path.Split ('/').All (part => part.Length <= 255);
		}

		/// <summary>
		/// Asks for a file, starting in the directory; empty when none was chosen. A file whose
		/// extension is not one of extensions (when given) is refused with a message.
		/// </summary>
		public static string ChooseFile (string directory, string[] extensions)
		{
			var panel = NSOpenPanel.OpenPanel;
			panel.CanChooseFiles = true;
			panel.CanChooseDirectories = false;
			panel.AllowsMultipleSelection = false;
			if (!string.IsNullOrEmpty (directory) && Directory.Exists (directory))
				panel.DirectoryUrl = NSUrl.FromFilename (directory);
			// The panel runs in a modal session that its completion ends with the user's answer.
			panel.Begin (result => NSApplication.SharedApplication.StopModalWithCode (result));
			var answer = NSApplication.SharedApplication.RunModalForWindow (panel);
			if (answer != (nint)(long)NSModalResponse.OK || panel.Url == null)
				return string.Empty;
			var file = panel.Url.Path;
			if (extensions != null && extensions.Length > 0) {
				var extension = Path.GetExtension (file).TrimStart ('.');
				if (!extensions.Any (e => string.Equals (e.TrimStart ('.'), extension, StringComparison.OrdinalIgnoreCase))) {
					ShowAlert ("Please, choose a file of one of these types: " + string.Join (", ", extensions), NSAlertStyle.Warning);
					return string.Empty;
				}
			}
			return file;
		}

		static readonly Dictionary<string, string> mimeTypes = new Dictionary<string, string> (StringComparer.OrdinalIgnoreCase) {
			{ "zip", "application/zip" },
			{ "jpg", "image/jpeg" }, { "jpeg", "image/jpeg" }, { "jpe", "image/jpeg" }, { "jfif", "image/jpeg" },
			{ "png", "image/png" }, { "bmp", "image/bmp" }, { "gif", "image/gif" },
			{ "tif", "image/tiff" }, { "tiff", "image/tiff" },
			{ "txt", "text/plain" }, { "log", "text/plain" },
			{ "xml", "application/xml" }, { "json", "application/json" }, { "pdf", "application/pdf" }
		};

		/// <summary>
		/// The MIME type of files with the extension (".png" or "png"); application/octet-stream
		/// for one not known.
		/// </summary>
		public static string GetMimeType (string extension)
		{
			string type;
			if (!string.IsNullOrEmpty (extension) && mimeTypes.TryGetValue (extension.TrimStart ('.'), out type))
				return type;
			return "application/octet-stream";
		}

		/// <summary>
		/// The address as an NSUrl: a file URL for a local path, else the address with the
		/// characters a URL can't hold escaped. Null for an empty address or one that can't be
		/// made a URL.
		/// </summary>
		public static NSUrl NSUrlFromUrlString (string url)
		{
			if (string.IsNullOrWhiteSpace (url))
				return null;
			url = url.Trim ();
			try {
				if (url.StartsWith ("/", StringComparison.Ordinal))
					return NSUrl.FromFilename (url);
				return NSUrl.FromString (url)
					?? NSUrl.FromString (new NSString (url).CreateStringByAddingPercentEscapes (NSStringEncoding.UTF8));
			} catch (Exception) {
				return null;
			}
		}
	}
}
