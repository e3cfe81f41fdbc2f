using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using TelmeLin.Common;
using TelmeLin.ViewControllers.Convert;
using VD.Core.Conversion;
using VD.Core.Localization;
using VD.Core.Settings;
using VD.Core.Tasks;
using VD.Mac;
using VD.Mac.TableViews.Convert;

namespace TelmeLin.TabControllers
{
	/// <summary>
	/// The Drive (Convert) tab: a sidebar of folders, the folders and media files of the selected
	/// folder as tiles or as a table, filtered by the tab's search box, back/forward/home navigation
	/// and the file actions (convert, flash convert, play, show in Finder, delete).
	/// </summary>
	public class VDConvertTabLogic
	{
		const int TabNumber = 5;

		readonly VDMainController mainController;
		readonly NSTableView tableView;
		readonly NSOutlineView foldersTable;
		readonly FoldersDataSource foldersDataSource = new FoldersDataSource ();
		readonly FileTableDataSource tableDataSource;
		readonly List<string> backHistory = new List<string> ();
		readonly List<string> forwardHistory = new List<string> ();
		FileItemModel fileSelected;
		bool tableSelectionChanging;

		public VDConvertTabLogic (VDMainController controller, NSCollectionView filesList, NSTableView table, NSOutlineView folders)
		{
			mainController = controller;
			FilesList = filesList;
			tableView = table;
			foldersTable = folders;

			FilesList.RegisterClassForItem (typeof (FileItemController), "ConvertItem");
			FileItemsDataSource = new FileDataSource (FilesList);
			FilesList.CollectionViewLayout = new LeftFlowLayout (true) {
				ItemSize = new CGSize (162, 152),
				SectionInset = new NSEdgeInsets (10, 7, 34, 7),
				MinimumInteritemSpacing = 15,
				MinimumLineSpacing = 15
			};
			FilesList.WantsLayer = true;
			FilesList.Selectable = true;
			FilesList.AllowsMultipleSelection = true;
			FilesList.Delegate = new FileViewDelegate (this);

			tableDataSource = new FileTableDataSource (tableView);
			tableView.Delegate = new ConvertTableViewDelegate (tableDataSource, this, tableView);

			LoadSidebar ();
			SelectedFolder = new TreeFolder (Path.GetFileName (HomeDirectory), HomeDirectory, null);
		}

		public NSCollectionView FilesList { get; }

		public FileDataSource FileItemsDataSource { get; }

		/// <summary>
		/// Every file selected in the tiles or the table.
		/// </summary>
		public List<FileItemModel> AllFilesSelected { get; } = new List<FileItemModel> ();

		/// <summary>
		/// The folder whose contents are listed.
		/// </summary>
		public TreeFolder SelectedFolder { get; private set; }

		/// <summary>
		/// The focused file; setting it shows its name, dates, size and picture in the tab's detail
		/// pane.
		/// </summary>
		public FileItemModel FileSelected {
			get { return fileSelected; }
			set {
				fileSelected = value;
				mainController.SelectedFileNameConvert = value?.FileName ?? string.Empty;
				mainController.SelectedFileCreatedConvert = value?.DateCreated ?? string.Empty;
				mainController.SelectedFileModifiedConvert = value?.DateModified ?? string.Empty;
				mainController.SelectedFileSizeConvert = value == null || IsFolder (value) ? string.Empty : value.FileSizeFormatted;
				mainController.SelectedFileNotSupportedConvert = value != null && !value.IsSupported && !IsFolder (value);
				mainController.SelectedFileImageConvert = value?.Icon;
				mainController.DiskFileSelectionChanged ();
			}
		}

		static string HomeDirectory {
			get {
				var folder = ApplicationSettings.Instance.DefaultDirectory;
				return string.IsNullOrEmpty (folder) || !Directory.Exists (folder)
					? Environment.GetFolderPath (Environment.SpecialFolder.UserProfile)
					: folder;
			}
		}

		/// <summary>
		/// Lists the folder. A new folder is added to the back history and clears the forward one;
		/// isReload lists the current folder again (after a filter change) without touching the
		/// history.
		/// </summary>
		public void ItemSelected (TreeFolder folder, bool isReload = false)
		{
			if (folder == null || folder.IsGroup || string.IsNullOrEmpty (folder.Path))
				return;

			if (!isReload && SelectedFolder != null && SelectedFolder.Path != folder.Path) {
				backHistory.Add (SelectedFolder.Path);
				forwardHistory.Clear ();
			}
			SelectedFolder = folder;
			LoadFolder ();
		}

		public void RefreshCurrentFolder ()
		{
			if (SelectedFolder != null)
				LoadFolder ();
		}

		public string GetPreviousLocation () => backHistory.LastOrDefault ();

		public string GetNextLocation () => forwardHistory.LastOrDefault ();

		public void GoBack ()
		{
			var previous = GetPreviousLocation ();
			if (string.IsNullOrEmpty (previous))
				return;
			backHistory.RemoveAt (backHistory.Count - 1);
			forwardHistory.Add (SelectedFolder.Path);
			SelectedFolder = FolderFor (previous);
			LoadFolder ();
		}

		public void GoForward ()
		{
			var next = GetNextLocation ();
			if (string.IsNullOrEmpty (next))
				return;
			forwardHistory.RemoveAt (forwardHistory.Count - 1);
			backHistory.Add (SelectedFolder.Path);
			SelectedFolder = FolderFor (next);
			LoadFolder ();
		}

		public void GoHome ()
		{
			ItemSelected (FolderFor (HomeDirectory));
		}

		/// <summary>
		/// A folder is opened, a file is played in the default player.
		/// </summary>
		public void FileItemDoubleClicked (FileItemModel item)
		{
			if (item == null)
				return;
			if (IsFolder (item))
				ItemSelected (FolderFor (item.FullPath));
			else
				PlayFile (item);
		}

		/// <summary>
		/// Opens the save-as dialog for the file, where the output profile, folder, name and part
		/// of the video are chosen; once it is confirmed the conversion task is queued.
		/// </summary>
		public void ConvertItem (FileItemModel item)
		{
			if (!CanConvert (item))
				return;

			Helper.LaunchConvertDialog (mainController, item.FullPath, CurrentProfile ());
		}

		public void FlashConvertItem (FileItemModel item)
		{
			if (!CanConvert (item))
				return;

			var profile = CurrentProfile ();
			if (profile == null || profile.Identity == ConversionProfileManager.DEFAULT_PROFILE_ID) {
				Helper.ShowAlert (LocExtension.GetString ("NoProfileSelectedForConversion"), NSAlertStyle.Critical);
				return;
			}
			TaskManager.Instance.AddConversionTask (item.FullPath, null, profile, new VideoConverter (), false);
		}

		public void MenuConvertClicked ()
		{
			foreach (var item in SelectedFiles ())
				ConvertItem (item);
		}

		public void MenuFlashConvertClicked ()
		{
			foreach (var item in SelectedFiles ())
				FlashConvertItem (item);
		}

		public void MenuPlayClicked ()
		{
			if (FileSelected != null && !IsFolder (FileSelected))
				PlayFile (FileSelected);
		}

		public void MenuShowInFinderClicked ()
		{
			if (FileSelected != null)
				NSWorkspace.SharedWorkspace.SelectFile (FileSelected.FullPath, Path.GetDirectoryName (FileSelected.FullPath));
		}

		/// <summary>
		/// Deletes the selected files after the user confirms it, when the settings ask for that.
		/// </summary>
		public void MenuDeleteClicked ()
		{
			var items = SelectedFiles (true).ToList ();
			if (items.Count == 0)
				return;

			if (ApplicationSettings.Instance.DeletionConfirmation) {
				var alert = new NSAlert {
					MessageText = "TelmeLin",
					InformativeText = string.Format (LocExtension.GetString ("DeleteFilesConfirmation"), items.Count),
					AlertStyle = NSAlertStyle.Warning
				};
				alert.AddButton (LocExtension.GetString ("Ok"));
				alert.AddButton (LocExtension.GetString ("Cancel"));
				if (alert.RunModal () != (nint)(long)NSAlertButtonReturn.First)
					return;
			}

			foreach (var item in items) {
				try {
					if (IsFolder (item))
						Directory.Delete (item.FullPath, true);
					else
						File.Delete (item.FullPath);
				} catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) {
					Helper.ShowAlert (ex.Message, NSAlertStyle.Critical);
				}
			}
			RefreshCurrentFolder ();
		}

		/// <summary>
		/// The Convert menu's items need a selected file; convert and play need a supported one.
		/// </summary>
		public bool ValidateMenuItem (NSMenuItem item)
		{
			if (FileSelected == null)
				return false;
			switch (item.Action?.Name) {
			case "ConvertFileConvertClicked:":
			case "FlashConvertConvertClicked:":
			case "ConvertFileCommand:":
			case "ConvertLocalVideoCommand:":
			case "PlayConvertClicked:":
				return FileSelected.IsSupported && !IsFolder (FileSelected);
			default:
				return true;
			}
		}

		/// <summary>
		/// Shows or hides the detail pane on the right of the file list.
		/// </summary>
		public void PositionSplitView (bool showDetails)
		{
			var splitView = mainController.ConvertSplitView;
			if (splitView == null || splitView.Subviews.Length < 2)
				return;
			var width = splitView.Frame.Width;
			splitView.SetPositionOfDivider (showDetails ? width - 260 : width, 1);
			if (mainController.DiskRightPanelConstraint != null)
				mainController.DiskRightPanelConstraint.Active = showDetails;
		}

		public void TilesViewSelectionChanged ()
		{
			SyncTableWithSelection ();
			mainController.DiskFileSelectionChanged ();
			PositionSplitView (FileSelected != null);
		}

		public void TableViewSelectionChanged ()
		{
			if (tableSelectionChanging)
				return;
			var row = tableView.SelectedRow;
			AllFilesSelected.Clear ();
			if (row >= 0 && row < tableDataSource.Data.Count) {
				AllFilesSelected.Add (tableDataSource.Data [(int)row]);
				FileSelected = tableDataSource.Data [(int)row];
			} else {
				FileSelected = null;
			}
			SyncTilesWithSelection ();
			PositionSplitView (FileSelected != null);
		}

		public void DeselectAllInTiles ()
		{
			for (int i = 0; i < FileItemsDataSource.Data.Count; i++) {
				if (FilesList.ItemAtIndex (i) is FileItemController item)
					item.Selected = false;
			}
			FilesList.SelectionIndexes = new NSIndexSet ();
		}

		public void DeselectAllInTable ()
		{
			tableSelectionChanging = true;
			tableView.SelectRow (-1, false);
			tableSelectionChanging = false;
		}

		void LoadFolder ()
		{
			mainController.SetStatusActivity (TabNumber, true);
			mainController.StatusConvert = LocExtension.GetString ("PleaseWait");
			mainController.CurrentFolderConvert = SelectedFolder.Path;

			var keywords = mainController.ConvertKeywords?.Trim () ?? string.Empty;
			var items = new List<FileItemModel> ();
			try {
				var directory = new DirectoryInfo (SelectedFolder.Path);
				foreach (var entry in directory.EnumerateFileSystemInfos ()) {
					if (entry.Name.StartsWith (".", StringComparison.Ordinal) || (entry.Attributes & FileAttributes.Hidden) != 0)
						continue;
					if (keywords.Length > 0 && entry.Name.IndexOf (keywords, StringComparison.CurrentCultureIgnoreCase) < 0)
						continue;
					bool isFolder = entry is DirectoryInfo;
					bool isMedia = SupportedFormats.FileExtensions.Contains (entry.Extension.ToLowerInvariant ());
					items.Add (new FileItemModel {
						FullPath = entry.FullName,
						FileName = entry.Name,
						IsSupported = isFolder || isMedia,
						DateCreated = entry.CreationTime.ToString ("g"),
						DateModified = entry.LastWriteTime.ToString ("g"),
						FileSize = isFolder ? 0 : ((FileInfo)entry).Length,
						Icon = NSWorkspace.SharedWorkspace.IconForFile (entry.FullName)
					});
				}
			} catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is System.Security.SecurityException) {
				mainController.StatusConvert = ex.Message;
			}

			// Folders first, then files, each by name.
			items = items.OrderBy (i => IsFolder (i) ? 0 : 1).ThenBy (i => i.FileName, StringComparer.CurrentCultureIgnoreCase).ToList ();

			AllFilesSelected.Clear ();
			FileItemsDataSource.Data = items;
			tableDataSource.Data = items;
			FilesList.ReloadData ();
			tableView.ReloadData ();
			// The main controller's detail setters read this logic back, so they are not called
			// while it is being made (nothing is selected then).
			if (fileSelected != null)
				FileSelected = null;

			mainController.ConvertEmptyMessage.Hidden = items.Count > 0;
			mainController.StatusConvert = string.Format ("{0} {1}", items.Count, LocExtension.GetString ("Items"));
			mainController.SetStatusActivity (TabNumber, false);
			PositionSplitView (false);
		}

		void LoadSidebar ()
		{
			bool darkMode = Helper.IsViewInDarkMode (mainController.View);
			var folderIcon = darkMode ? NSImage.ImageNamed ("sidebar_folder_white") : NSImage.ImageNamed ("sidebar_folder");
			var home = Environment.GetFolderPath (Environment.SpecialFolder.UserProfile);

			foldersDataSource.Folders.Clear ();
			foldersDataSource.Folders.Add (new TreeFolder (LocExtension.GetString ("OutputType_Favorites"), string.Empty, null) { IsGroup = true });
			AddSidebarFolder (new TreeFolder (Path.GetFileName (HomeDirectory), HomeDirectory, folderIcon) { DefaultFolderType = SidebarDefaultFolders.Videos });
			AddSidebarFolder (new TreeFolder (Path.GetFileName (home), home, darkMode ? NSImage.ImageNamed ("sidebar_home_home") : NSImage.ImageNamed ("sidebar_home")) { DefaultFolderType = SidebarDefaultFolders.Home });
			AddSidebarFolder (new TreeFolder ("Desktop", Path.Combine (home, "Desktop"), darkMode ? NSImage.ImageNamed ("sidebar_desktop_white") : NSImage.ImageNamed ("sidebar_desktop")) { DefaultFolderType = SidebarDefaultFolders.Desktop });
			AddSidebarFolder (new TreeFolder ("Downloads", Path.Combine (home, "Downloads"), darkMode ? NSImage.ImageNamed ("sidebar_downloads_white") : NSImage.ImageNamed ("sidebar_downloads")) { DefaultFolderType = SidebarDefaultFolders.Downloads });
			AddSidebarFolder (new TreeFolder ("Movies", Path.Combine (home, "Movies"), folderIcon) { DefaultFolderType = SidebarDefaultFolders.Videos });
			foldersDataSource.Folders.Add (new TreeFolder (LocExtension.GetString ("FinderLocations"), string.Empty, null) { IsGroup = true });
			AddSidebarFolder (new TreeFolder ("Macintosh HD", "/", darkMode ? NSImage.ImageNamed ("sidebar_disk_white") : NSImage.ImageNamed ("sidebar_disk")) { DefaultFolderType = SidebarDefaultFolders.Disk });

			foldersTable.SelectionHighlightStyle = NSTableViewSelectionHighlightStyle.SourceList;
			foldersTable.DataSource = foldersDataSource;
			foldersTable.Delegate = new FoldersViewDelegate (foldersDataSource, this);
			foldersTable.ReloadData ();
		}

		void AddSidebarFolder (TreeFolder folder)
		{
			if (Directory.Exists (folder.Path) && !foldersDataSource.Folders.Any (f => f.Path == folder.Path))
				foldersDataSource.Folders.Add (folder);
		}

		TreeFolder FolderFor (string path)
		{
			return foldersDataSource.Folders.FirstOrDefault (f => f.Path == path)
				?? new TreeFolder (Path.GetFileName (path.TrimEnd ('/')), path, NSWorkspace.SharedWorkspace.IconForFile (path));
		}

		IEnumerable<FileItemModel> SelectedFiles (bool includeFolders = false)
		{
			var items = AllFilesSelected.Count > 0 ? AllFilesSelected.ToList () : (FileSelected != null ? new List<FileItemModel> { FileSelected } : new List<FileItemModel> ());
			return items.Where (i => includeFolders || !IsFolder (i));
		}

		bool CanConvert (FileItemModel item)
		{
			return item != null && item.IsSupported && !IsFolder (item) && File.Exists (item.FullPath);
		}

		static VD.Core.Models.VideoConversionProfile CurrentProfile ()
		{
			return ConversionProfileManager.Instance.FindById (ApplicationSettings.Instance.ConversionProfileIdentify)
				?? ConversionProfileManager.Instance.FindById (ConversionProfileManager.DEFAULT_PROFILE_ID);
		}

		static bool IsFolder (FileItemModel item) => Directory.Exists (item.FullPath);

		static void PlayFile (FileItemModel item)
		{
			if (File.Exists (item.FullPath))
				System.Diagnostics.Process.Start (new System.Diagnostics.ProcessStartInfo ("open", "\"" + item.FullPath + "\"") { UseShellExecute = false });
		}

		void SyncTableWithSelection ()
		{
			tableSelectionChanging = true;
			var index = FileSelected == null ? -1 : tableDataSource.Data.IndexOf (FileSelected);
			tableView.SelectRow (index, false);
			tableSelectionChanging = false;
		}

		void SyncTilesWithSelection ()
		{
			for (int i = 0; i < FileItemsDataSource.Data.Count; i++) {
				if (FilesList.ItemAtIndex (i) is FileItemController item)
					item.Selected = AllFilesSelected.Contains (FileItemsDataSource.Data [i]);
			}
		}
	}
}
