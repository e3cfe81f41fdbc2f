/*
 * Backs a settings pane where the user lists, adds, removes and edits custom video conversion
 * profiles, writing every edit straight into ConversionProfileManager and saving at once.
 * ViewDidLoad sets up the collection view, fills the popups, loads the non-predefined profiles
 * into DataSource and selects the first one. ProfileSelected and ProfileDeselected copy a list
 * entry into the controls and turn editing on or off. Each edit is written to the stored profile
 * found by Identity through GetSourceProfile, which needs SelectedProfile to be set. The
 * output-location popup is rebuilt by FillWhere on each selection, and its "other folder" entry
 * opens a folder sheet.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using AppKit;
using Foundation;

using VD.Mac.CollectionViews.CustomProfiles;
using VD.Core.Conversion;
using VD.Core.Models;
using System.IO;
using VD.Core.Localization;
using CoreGraphics;
using VD.Core.Settings;
using TelmeLin.Common;
using System.Threading.Tasks;

namespace VD.Mac
{
	[Register("SettingsProfilesController")]
	public class SettingsProfilesController : NSViewController
	{
		/// <summary>
		/// Assigned in ViewDidAppear, so CloseWindowCommand and GoBackCommand only work once the
		/// view has appeared in a VDSettingsWindow.
		/// </summary>
		VDSettingsWindow myWindow;

		/// <summary>
		/// Shared settings instance that supplies the default output directory and the user's
		/// favorite disk locations for the location popup.
		/// </summary>
		ApplicationSettings settings = ApplicationSettings.Instance;

		/// <summary>
		/// Key of the "other folder" popup entry: a new GUID without hyphens, 32 hex characters. It
		/// holds no "/", so it differs from the absolute paths the other entries carry, and
		/// SelectFolderInWhere ignores it.
		/// </summary>
		string otherGuid = Guid.NewGuid().ToString().Replace("-", string.Empty);

		/// <summary>
		/// Filled once in ViewDidLoad before LoadCombos, because LoadCombos calls FillWhere, which
		/// iterates this list.
		/// </summary>
		List<OSLocation> systemFavorites;

		/// <summary>
		/// Path that was selected in the location popup before the latest change. It is restored
		/// when the user picks "other folder", so the popup shows a real folder while the sheet is
		/// open.
		/// </summary>
		string previousFolder;

		/// <summary>
		/// List entry currently being edited, or null when editing is disabled; every save path
		/// goes through it.
		/// </summary>
		CustomProfileModel SelectedProfile;

		/// <summary>
		/// Entry that was selected before the current one. It is updated on each new selection and
		/// on deselection of the current entry.
		/// </summary>
		CustomProfileModel PreviousSelectedProfile;

		/// <summary>
		/// Created in ViewDidLoad after ConfigureCollectionView. Its Data list backs profilesList,
		/// so every change to Data is followed by ReloadData.
		/// </summary>
		public CustomProfileDataSource DataSource { get; private set; }

		/// <summary>
		/// Not set in this class; it is passed to Helper when opening the plus-features prompt and
		/// the advanced profile settings.
		/// </summary>
		public NSStoryboard MainStoryBoard { get; set; }

		public SettingsProfilesController(IntPtr handle) : base(handle)
		{
		}

		/// <summary>
		/// Reapplies the dimming overlay color and the menu item styles on every layout pass, so
		/// they follow a switch between light and dark mode.
		/// </summary>
		public override void ViewWillLayout()
		{
			bool darkMode = Helper.IsViewInDarkMode(View);

			boxDisabled.WantsLayer = true;
			boxDisabled.Layer.Opacity = 0.66f;

			// The overlay sits at 66% opacity over the controls: RGB 38,36,35 in dark mode, white
			// otherwise.
			boxDisabled.FillColor = darkMode ? NSColor.FromRgb(38, 36, 35) : NSColor.White;
			// Headers are recognized by their disabled state, which SetMenuHeaderStyle sets.
			// FillWhere turns off AutoEnablesItems so that state is kept.
			var itemsCount = cmbWhere.Menu.Count;
			for (var i = 0; i < itemsCount; i++)
			{
				var item = cmbWhere.Menu.ItemAt(i);
				if (!item.Enabled)
				{
					SetMenuHeaderStyle(item, item.Title);
				}
				else
				{
					SetMenuNormalStyle(item, item.Title);
				}
			}
			base.ViewWillLayout();
		}

		public override void ViewDidAppear()
		{
			myWindow = View.Window.WindowController as VDSettingsWindow;
			base.ViewDidAppear();
		}

		/// <summary>
		/// Loads a list entry into the controls, gives it an output location, rebuilds the location
		/// popup and enables editing.
		/// </summary>
		public void ProfileSelected(CustomProfileModel profile)
		{
			// The TV format label and popup are visible only when the profile targets TV.
			lblTVFormat.Hidden = cmbTVFormat.Hidden = profile.OriginalProfile.TargetDevice != VideoConversionProfile.TargetDevices.TV;

			txtProfileName.StringValue = profile.ProfileName;

			// The target popup keys are the numeric enum values as strings, such as "6" for the TV
			// row in LoadCombos. A value with no matching key leaves the popup's previous
			// selection in place.
			SelectItemInCombo(cmbTargets, ((int)profile.OriginalProfile.TargetDevice).ToString());
			// PreferedQuality is matched against the keys "100", "1000", "2000" and "4000". Any
			// other value keeps whatever quality was shown before.
			SelectItemInCombo(cmbQualities, profile.OriginalProfile.PreferedQuality.ToString());
			SelectItemInCombo(cmbFileFormat, profile.OriginalProfile.FileFormat);
			SelectItemInCombo(cmbTVFormat, profile.OriginalProfile.Preset);

			// A profile without a stored location gets the default directory. That directory is
			// written back to the stored profile that matches the newly selected one.
			var path = profile.OriginalProfile.FileLocation;

			if (string.IsNullOrEmpty(path))
			{
				path = settings.DefaultDirectory;

				var permanentProfile = GetSourceProfile(profile);
				if (permanentProfile != null)
				{
					permanentProfile.FileLocation = path;
					ConversionProfileManager.Instance.SaveProfiles();
				}
			}

			// Rebuilds the location popup with this path as its first selectable entry, at index 1
			// under the Favorites header.
			FillWhere(path);

			// The previous selection is only recorded when there was one, so selecting the first
			// entry keeps the older value.
			if (SelectedProfile != null)
			{
				PreviousSelectedProfile = SelectedProfile;
			}

			SelectedProfile = profile;
			ToggleEditing(true);
		}

		/// <summary>
		/// Acts only when the deselected entry is the one being edited, so deselecting any other
		/// entry leaves the current editing state alone.
		/// </summary>
		public void ProfileDeselected(CustomProfileModel profile)
		{
			if (profile == SelectedProfile)
			{
				PreviousSelectedProfile = SelectedProfile;
				SelectedProfile = null;
				ToggleEditing(false);
			}
		}

		/// <summary>
		/// The order of these steps matters. The favorites are loaded before LoadCombos walks them,
		/// and the item class and delegate are registered before DataSource is created and filled.
		/// Editing is disabled before LoadSettings, so an empty list leaves the pane disabled. The
		/// save handlers are attached after the first profile is loaded.
		/// </summary>
		public override void ViewDidLoad()
		{
			systemFavorites = Helper.ListSystemLocations(OSLocationTypes.Favorites, View);

			scrollView.WantsLayer = true;
			profilesList.WantsLayer = true;
			listActions.WantsLayer = true;

			Localize();
			ConfigureCollectionView();

			DataSource = new CustomProfileDataSource(profilesList);

			LoadCombos();

			ToggleEditing(false);

			// Segment 0 adds a profile. Any other selected segment removes the selected profile.
			listActions.Activated += (sender, e) =>
			{
				if (listActions.IsSelectedForSegment(0))
				{
					AddCustomProfile();
				}
				else
				{
					RemoveCustomProfile();
				}
			};

			LoadSettings();
			SetSaveActions();

			base.ViewDidLoad();
		}

		/// <summary>
		/// Creates one list entry for each non-predefined stored profile, in the manager's order,
		/// with each entry sharing the stored profile object. It then selects the first entry.
		/// </summary>
		void LoadSettings()
		{
			var profiles = ConversionProfileManager.Instance.Profiles.Where(p => p.IsPredefinedFormat == false);
			if (profiles == null)
			{
				return;
			}

			// ToList takes a snapshot, so the loop reads a fixed set of profiles.
			foreach (var c in profiles.ToList())
			{
				var item = new CustomProfileModel()
				{
					ProfileName = c.Name,
					OriginalProfile = c
				};

				DataSource.Data.Add(item);
			}

			profilesList.ReloadData();

			if (DataSource.Data.Count > 0)
			{
				SelectProfile(DataSource.Data[0]);
			}
		}

		/// <summary>
		/// Creates a new custom profile from the "VideoFHD" template once the profiles-management
		/// feature check passes. It then saves it, adds it to the list, selects it and notifies
		/// listeners.
		/// </summary>
		public void AddCustomProfile()
		{
			// With showMessage false the check itself stays silent, and the plus-features prompt
			// below is shown instead.
			if (!FunctionalityManagementCore.Instance.CheckAvailability(FunctionalityManagementCore.LimitedFunctions.OutputProfilesManagement, showMessage: false))
			{
				Helper.ShowPlusFeaturesRequired(MainStoryBoard, Core.Enums.PlusFeatureWarnings.OutputProfilesManagement);
				return;
			}

			// The template is cloned, so the predefined profile itself is not changed by the edits
			// below.
			var item = (VideoConversionProfile)ConversionProfileManager.Instance.FindById("VideoFHD").Clone();

			// Picks the first free name. If "Custom Profile" and "Custom Profile 1" already exist,
			// the loop runs twice and produces "Custom Profile 2".
			var profileName = "Custom Profile";
			var count = 1;
			while (ConversionProfileManager.Instance.Find(profileName) != null)
			{
				profileName = "Custom Profile " + count.ToString();
				count++;
			}

			item.Name = profileName;
			item.IsPredefinedFormat = false;
			// Identity is 32 uppercase hex characters. GetSourceProfile matches on it, so each
			// custom profile needs its own value.
			item.Identity = Guid.NewGuid().ToString().Replace("-", string.Empty).ToUpper();

			// Adds the profile and persists it, then refreshes the manager's derived custom and
			// favorites lists.
			ConversionProfileManager.Instance.Profiles.Add(item);
			ConversionProfileManager.Instance.SaveProfiles();
			ConversionProfileManager.Instance.UpdateCustomAndFavoritesProfiles();

			var newProfile = new CustomProfileModel()
			{
				ProfileName = profileName,
				OriginalProfile = item
			};
			// The list entry wraps the same object that was added to the manager, so later edits
			// through either one reach both.
			DataSource.Data.Add(newProfile);
			profilesList.ReloadData();
			SelectProfile(newProfile);

			ConversionProfileManager.Instance.CallFavoritesChanged();
		}

		void RemoveCustomProfile()
		{
			if (SelectedProfile == null)
			{
				return;
			}

			// The stored profile is matched by Identity among custom profiles. The list entry is
			// removed even if no stored profile matched.
			var profile = GetSourceProfile();
			if (profile != null)
			{
				ConversionProfileManager.Instance.Profiles.Remove(profile);
				ConversionProfileManager.Instance.SaveProfiles();
				ConversionProfileManager.Instance.UpdateCustomAndFavoritesProfiles();
			}

			// The entry is removed and SelectedProfile cleared before reloading and disabling the
			// controls, so no later save can target the removed profile.
			DataSource.Data.Remove(SelectedProfile);
			SelectedProfile = null;
			profilesList.ReloadData();
			profilesList.DeselectAll(this);
			ToggleEditing(false);

			ConversionProfileManager.Instance.CallFavoritesChanged();
		}

		/// <summary>
		/// Marks as selected each realized item whose profile name equals the model's and unmarks
		/// the rest. It then hands the model to the delegate as a manual selection.
		/// </summary>
		void SelectProfile(CustomProfileModel model)
		{
			// Only section 0 is used; an empty list returns before the delegate is touched.
			if (profilesList.GetNumberOfItems(0) < 1)
			{
				return;
			}

			for (var i = 0; i < profilesList.GetNumberOfItems(0); i++)
			{
				var item = profilesList.ItemAtIndex(i) as CustomProfileController;
				// ItemAtIndex yields no CustomProfileController for items that are not realized,
				// and those are skipped.
				if (item == null)
					continue;
				item.Selected = item.ProfileItem.OriginalProfile.Name == model.OriginalProfile.Name;
			}

			(profilesList.Delegate as CustomProfileViewDelegate).SetManualSelection(model);
		}

		/// <summary>
		/// Registers CustomProfileController under the identifier "ProfileItem". It then lays out
		/// the list as 170 by 35 point items with no insets or spacing and allows a single
		/// selection.
		/// </summary>
		void ConfigureCollectionView()
		{
			profilesList.RegisterClassForItem(typeof(CustomProfileController), "ProfileItem");

			var flowLayout = new LeftFlowLayout()
			{
				ItemSize = new CGSize(170, 35),
				SectionInset = new NSEdgeInsets(0, 0, 0, 0),
				MinimumInteritemSpacing = 0,
				MinimumLineSpacing = 0
			};

			profilesList.WantsLayer = true;
			profilesList.Selectable = true;
			profilesList.AllowsMultipleSelection = false;
			profilesList.CollectionViewLayout = flowLayout;

			profilesList.Delegate = new CustomProfileViewDelegate(this);
		}

		/// <summary>
		/// Enables or disables the editable controls together and shows the dimming box over them
		/// while editing is off. The TV format popup is not toggled here; its visibility follows
		/// the target.
		/// </summary>
		void ToggleEditing(bool enable)
		{
			txtProfileName.Enabled = cmbTargets.Enabled = cmbQualities.Enabled = cmbWhere.Enabled = cmbFileFormat.Enabled = btnAdvanced.Enabled = btnBrowse.Enabled = enable;
			boxDisabled.Hidden = enable;
		}

		/// <summary>
		/// Runs on every text change. An empty field is refilled with "Custom Profile" before
		/// saving, so the stored name is never empty. The new name is also copied to the list entry
		/// that has the same Identity.
		/// </summary>
		void SaveProfileName()
		{
			if (string.IsNullOrEmpty(txtProfileName.StringValue))
			{
				txtProfileName.StringValue = "Custom Profile";
			}

			var profile = GetSourceProfile();
			if (profile == null)
			{
				return;
			}

			profile.Name = txtProfileName.StringValue;
			ConversionProfileManager.Instance.SaveProfiles();

			var item = DataSource.Data.FirstOrDefault(m => m.OriginalProfile.Identity == profile.Identity);
			if (item != null)
			{
				item.ProfileName = profile.Name;
			}
		}

		/// <summary>
		/// Attaches handlers that write the name, quality and file format straight to the stored
		/// profile and save all profiles on each change. Each handler does nothing when no stored
		/// profile matches the selection.
		/// </summary>
		void SetSaveActions()
		{
			txtProfileName.TextChanged += (sender, e) =>
			{
				SaveProfileName();
			};

			cmbQualities.Activated += (sender, e) =>
			{
				var profile = GetSourceProfile();
				if (profile == null)
				{
					return;
				}

				// Quality is stored as the integer form of the item key, for example "2000"
				// becomes 2000.
				profile.PreferedQuality = Convert.ToInt32(cmbQualities.SelectedItem.RepresentedObject.ToString());
				ConversionProfileManager.Instance.SaveProfiles();
			};

			cmbFileFormat.Activated += (sender, e) =>
			{
				var profile = GetSourceProfile();
				if (profile == null)
				{
					return;
				}

				profile.FileFormat = cmbFileFormat.SelectedItem.RepresentedObject.ToString();
				ConversionProfileManager.Instance.SaveProfiles();
			};
		}

		VideoConversionProfile GetSourceProfile()
		{
			if (SelectedProfile != null)
			{
				return GetSourceProfile(SelectedProfile);
			}

			return null;
		}

		/// <summary>
		/// The stored custom profile behind a list entry, matched by Identity.
		/// </summary>
		VideoConversionProfile GetSourceProfile(CustomProfileModel model)
		{
			// Predefined profiles are excluded, so only custom profiles can be edited here.
			return ConversionProfileManager.Instance.Profiles.FirstOrDefault(p => p.Identity == model.OriginalProfile.Identity && !p.IsPredefinedFormat);
		}

		/// <summary>
		/// Selects the popup entry whose key equals path, or inserts a new entry at the very top
		/// and selects it. It then records the result as previousFolder.
		/// </summary>
		void SelectFolderInWhere(string path)
		{
			// A string without "/" is ignored and previousFolder is left unchanged, which also
			// excludes otherGuid.
			if (!path.Contains("/"))
			{
				return;
			}

			var itemExists = false;

			foreach (var item in cmbWhere.Items())
			{
				if (item.RepresentedObject != null && item.RepresentedObject.ToString() == path)
				{
					itemExists = true;
					cmbWhere.SelectItem(item);
					break;
				}
			}

			if (!itemExists)
			{
				var menuItem = new NSMenuItem();
				// The title is the last path segment, for example "Movies" for
				// "/Volumes/Media/Movies".
				SetMenuNormalStyle(menuItem, new DirectoryInfo(path).Name);
				menuItem.Image = NSWorkspace.SharedWorkspace.IconForFile(path);
				menuItem.Image.Size = new CoreGraphics.CGSize(16, 16);
				menuItem.RepresentedObject = (NSString)path;
				cmbWhere.Menu.InsertItem(menuItem, 0);
				cmbWhere.SelectItem(0);
			}

			previousFolder = CurrentlySelectedFolder;
		}

		/// <summary>
		/// Copies the popup's selected path into the list entry's profile and the stored profile,
		/// then saves. Nothing is written when no stored profile matches.
		/// </summary>
		void SaveProfileLocation()
		{
			var permanentProfile = GetSourceProfile();
			if (permanentProfile != null)
			{
				if (SelectedProfile != null)
				{
					SelectedProfile.OriginalProfile.FileLocation = cmbWhere.SelectedItem.RepresentedObject.ToString();
				}

				permanentProfile.FileLocation = cmbWhere.SelectedItem.RepresentedObject.ToString();
				ConversionProfileManager.Instance.SaveProfiles();
			}
		}

		/// <summary>
		/// Queues the work to the thread pool and then runs it on the main thread, so this method
		/// returns before the sheet appears.
		/// </summary>
		void OpenFolderDialog()
		{
			Task.Run(() =>
			{
				InvokeOnMainThread(() =>
				{
					var dialog = new NSOpenPanel()
					{
						CanChooseFiles = false,
						CanChooseDirectories = true,
						CanCreateDirectories = true,
						AllowsMultipleSelection = false,
						DirectoryUrl = NSUrl.FromFilename(cmbWhere.SelectedItem.RepresentedObject.ToString())
					};

					dialog.BeginSheet(View.Window, returnCode =>
					{
						// 1 is the OK response; any other code is treated as cancel and closes the
						// panel without changes.
						if (returnCode != 1)
						{
							dialog.Close();
							return;
						}

						var url = dialog.Url;
						var path = url.Path;

						// The chosen folder is selected or inserted first, so SaveProfileLocation
						// reads it from the popup.
						SelectFolderInWhere(path);

						if (SelectedProfile != null)
						{
							SaveProfileLocation();
						}

						dialog.Close();
					});
				});
			});
		}

		/// <summary>
		/// Each row is {key, title}. The key becomes the item's RepresentedObject and is what
		/// lookups and saves compare against.
		/// </summary>
		void LoadCombos()
		{
			// These keys drive the switch in TargetChangedCommand.
			var values = new string[,]
			{
				{ "0", "Original" },
				{ "1", "Computer" },
				{ "5", "3gp" },
				{ "6", "TV" },
				{ "7", "Gif" }
			};

			LoadArrayInNSPopupButton(cmbTargets, values);
			values = new string[,]
			{
				{ "100", ProfilesQuality.SD480 },
				{ "1000", ProfilesQuality.HD },
				{ "2000", ProfilesQuality.FHD },
				{ "4000", ProfilesQuality.UHD },
			};

			LoadArrayInNSPopupButton(cmbQualities, values);

			values = new string[,]
			{
				{ "avi", "avi" },
				{ "mpeg", "mpeg" },
				{ "mp4", "mp4" },
				{ "m4v", "m4v" },
				{ "mkv", "mkv" },
				{ "mpg", "mpg" },
				{ "3gp", "3gp" },
				{ "ogm", "ogm" },
				{ "mp3", "mp3" },
				{ "wmv", "wmv" },
				{ "wma", "wma" },
				{ "flv", "flv" },
				{ "aac", "aac" },
				{ "ac3", "ac3" },
				{ "gif", "gif" },
			};

			LoadArrayInNSPopupButton(cmbFileFormat, values);

			values = new string[,]
			{
				{ "pal-dvd", "DVD (PAL)" },
				{ "pal-vcd", "VCD (PAL)" },
				{ "pal-svcd", "SVCD (PAL)" },
				{ "ntsc-dvd", "DVD (NTSC)" },
				{ "ntsc-vcd", "VCD (NTSC)" },
				{ "ntsc-svcd", "SVCD (NTSC)" }
			};

			LoadArrayInNSPopupButton(cmbTVFormat, values);

			// PAL DVD is the starting TV format; ProfileSelected replaces it with the profile's
			// Preset when that Preset matches a key.
			SelectItemInCombo(cmbTVFormat, "pal-dvd");

			// Builds the location popup around the default directory before any profile is
			// selected.
			FillWhere(ApplicationSettings.Instance.DefaultDirectory);
		}

		/// <summary>
		/// Selects the first item whose key equals value and otherwise leaves the selection as it
		/// was. It is only used on popups filled by LoadArrayInNSPopupButton, where every item
		/// carries a key.
		/// </summary>
		void SelectItemInCombo(NSPopUpButton btn, string value)
		{
			var item = btn.Items().FirstOrDefault(i => i.RepresentedObject.ToString() == value);
			if (item != null)
			{
				btn.SelectItem(item);
			}
		}

		/// <summary>
		/// Rebuilds the location popup in this order: Favorites header, the selectedPath entry,
		/// system favorites, settings favorites, separator, Finder locations header, root, home,
		/// Desktop, Downloads, separator, and "other folder". Most entries are skipped when their
		/// path is already listed.
		/// </summary>
		void FillWhere(string selectedPath)
		{
			var darkMode = Helper.IsViewInDarkMode(View);

			cmbWhere.AutoEnablesItems = false;
			cmbWhere.Menu.RemoveAllItems();

			var header = new NSMenuItem();
			SetMenuHeaderStyle(header, "Favorites".GetString());
			cmbWhere.Menu.AddItem(header);

			NSMenuItem item;
			item = new NSMenuItem();

			// A file path is shown as its folder. For "/Volumes/Media/Movies/clip.mp4" the key is
			// "/Volumes/Media/Movies" and the title is "Movies". A folder keeps its own path and
			// uses its last segment as the title.
			var name = Path.GetFileName(Path.GetDirectoryName(selectedPath));
			var path = selectedPath;
			// A selectedPath that no longer exists is listed as a folder, because File.GetAttributes
			// throws for it.
			var attr = File.Exists(selectedPath) || Directory.Exists(selectedPath) ? File.GetAttributes(selectedPath) : FileAttributes.Directory;
			if (attr.HasFlag(FileAttributes.Directory))
			{
				name = Path.GetFileName(selectedPath);
			}
			else
			{
				path = Path.GetDirectoryName(selectedPath);
			}

			SetMenuNormalStyle(item, name);
			item.Image = NSWorkspace.SharedWorkspace.IconForFile(path);
			item.Image.Size = new CoreGraphics.CGSize(16, 16);
			item.RepresentedObject = (NSString)path;
			cmbWhere.Menu.AddItem(item);

			foreach (var loc in systemFavorites)
			{
				// The fixed "Recents" location is never offered.
				if (loc.LocationName == "Recents" && loc.LocationIsFixed)
				{
					continue;
				}

				if (Helper.FolderExistsInList(cmbWhere, loc.LocationPath))
				{
					continue;
				}

				item = new NSMenuItem();
				SetMenuNormalStyle(item, loc.LocationName);
				item.Image = loc.LocationImage;
				item.Image.Size = new CoreGraphics.CGSize(16, 16);
				item.RepresentedObject = (NSString)loc.LocationPath;
				cmbWhere.Menu.AddItem(item);
			}

			foreach (var fav in settings.FavoriteDiskLocations)
			{
				if (Helper.FolderExistsInList(cmbWhere, fav))
				{
					continue;
				}

				item = new NSMenuItem();
				SetMenuNormalStyle(item, Path.GetFileName(fav));

				item.Image = NSWorkspace.SharedWorkspace.IconForFile(fav);
				item.Image.Size = new CoreGraphics.CGSize(16, 16);
				item.RepresentedObject = (NSString)fav;
				cmbWhere.Menu.AddItem(item);
			}

			cmbWhere.Menu.AddItem(NSMenuItem.SeparatorItem);

			header = new NSMenuItem();
			SetMenuHeaderStyle(header, "FinderLocations".GetString());
			cmbWhere.Menu.AddItem(header);

			item = new NSMenuItem();
			// The root entry is always added, with "/" as its key and no duplicate check.
			SetMenuNormalStyle(item, "Macintosh HD");
			item.Image = darkMode ? NSImage.ImageNamed("sidebar_disk_white") : NSImage.ImageNamed("sidebar_disk");
			item.Image.Size = new CoreGraphics.CGSize(16, 16);
			item.RepresentedObject = (NSString)"/";
			cmbWhere.Menu.AddItem(item);

			// Home and Downloads are based on the Personal special folder, while Desktop is built
			// from the HOME environment variable.
			var homeFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			if (!Helper.FolderExistsInList(cmbWhere, homeFolder))
			{
				item = new NSMenuItem();
				SetMenuNormalStyle(item, Path.GetFileName(homeFolder));
				item.Image = darkMode ? NSImage.ImageNamed("sidebar_home_white") : NSImage.ImageNamed("sidebar_home");
				item.Image.Size = new CoreGraphics.CGSize(16, 16);
				item.RepresentedObject = (NSString)homeFolder;
				cmbWhere.Menu.AddItem(item);
			}

			var desktopFolder = NSProcessInfo.ProcessInfo.Environment["HOME"] + "/Desktop";
			if (!Helper.FolderExistsInList(cmbWhere, desktopFolder))
			{
				item = new NSMenuItem();
				SetMenuNormalStyle(item, Path.GetFileName(desktopFolder));
				item.Image = darkMode ? NSImage.ImageNamed("sidebar_desktop_white") : NSImage.ImageNamed("sidebar_desktop");
				item.Image.Size = new CoreGraphics.CGSize(16, 16);
				item.RepresentedObject = (NSString)desktopFolder;
				cmbWhere.Menu.AddItem(item);
			}

			var downlPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Downloads";
			if (!Helper.FolderExistsInList(cmbWhere, downlPath))
			{
				item = new NSMenuItem();
				SetMenuNormalStyle(item, Path.GetFileName(downlPath));
				item.Image = darkMode ? NSImage.ImageNamed("sidebar_downloads_white") : NSImage.ImageNamed("sidebar_downloads");
				item.Image.Size = new CoreGraphics.CGSize(16, 16);
				item.RepresentedObject = (NSString)downlPath;
				cmbWhere.Menu.AddItem(item);
			}

			cmbWhere.Menu.AddItem(NSMenuItem.SeparatorItem);

			item = new NSMenuItem();
			SetMenuNormalStyle(item, "OtherFolder".GetString());
			// Carries otherGuid instead of a path, and FolderSelectedInDropDown_Command opens the
			// folder sheet when it sees that key.
			item.RepresentedObject = (NSString)otherGuid;
			cmbWhere.Menu.AddItem(item);

			// Index 1 is the selectedPath entry, because index 0 is the Favorites header.
			cmbWhere.SelectItem(1);

			previousFolder = CurrentlySelectedFolder;
		}

		/// <summary>
		/// Returns the key of the selected location entry, which may be otherGuid. It returns an
		/// empty string when there is no popup, no selection or no key.
		/// </summary>
		string CurrentlySelectedFolder
		{
			get
			{
				if (cmbWhere == null || cmbWhere.SelectedItem == null || cmbWhere.SelectedItem.RepresentedObject == null)
				{
					return string.Empty;
				}
				return cmbWhere.SelectedItem.RepresentedObject.ToString();
			}
		}

		/// <summary>
		/// Headers use half-transparent text in a 12-point form of lblTarget's font and are
		/// disabled. ViewWillLayout relies on the disabled flag to restyle them.
		/// </summary>
		void SetMenuHeaderStyle(NSMenuItem item, string title)
		{
			NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle();
			paragraphStyle.Alignment = NSTextAlignment.Left;

			NSStringAttributes attributes = new NSStringAttributes()
			{
				ForegroundColor = Helper.IsViewInDarkMode(View) ? NSColor.FromRgba(255, 255, 255, 0.5f) : NSColor.FromRgba(0, 0, 0, 0.5f),
				ParagraphStyle = paragraphStyle,
				Font = NSFontManager.SharedFontManager.ConvertFont(lblTarget.Font, 12)
			};

			item.AttributedTitle = new NSAttributedString(title, attributes);
			item.Enabled = false;
		}

		/// <summary>
		/// Normal entries use lblTarget's font and indentation level 3, so they sit to the right of
		/// the headers.
		/// </summary>
		void SetMenuNormalStyle(NSMenuItem item, string title)
		{
			NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle();
			paragraphStyle.Alignment = NSTextAlignment.Left;

			NSStringAttributes attributes = new NSStringAttributes()
			{
				ParagraphStyle = paragraphStyle,
				Font = lblTarget.Font
			};

			item.AttributedTitle = new NSAttributedString(title, attributes);
			item.IndentationLevel = 3;
		}

		/// <summary>
		/// data.Length counts every cell of the two-dimensional array, so halving it gives the row
		/// count for two columns: five rows make 10 cells and 5 items.
		/// </summary>
		void LoadArrayInNSPopupButton(NSPopUpButton btn, string[,] data)
		{
			btn.Menu.RemoveAllItems();

			var count = data.Length / 2;

			for (var i = 0; i < count; i++)
			{
				var item = new NSMenuItem()
				{
					Title = data[i, 1],
					RepresentedObject = (NSString)data[i, 0]
				};

				btn.Menu.AddItem(item);
			}
		}

		/// <summary>
		/// Each label text is looked up by key through GetString.
		/// </summary>
		void Localize()
		{
			lblHeader.StringValue = "OutputFormatsSettings".GetString();
			lblHeader.Font = NSFont.TitleBarFontOfSize(13);
			lblSelectDevice.StringValue = "TargetDevice".GetString();
			lblTarget.StringValue = "ProfilesTarget".GetString();
			lblProfileName.StringValue = "ProfileName".GetString();
			lblPreferredQuality.StringValue = "PrefQuality".GetString();
			lblOutputLocation.StringValue = "ProfileFileLocation".GetString();
			lblFileFormat.StringValue = "FileFormat".GetString();
			lblTVFormat.StringValue = "TVFormat".GetString();
			btnAdvanced.Title = "ProfilesAdvancedSettings".GetString();
		}

		[Outlet]
		NSBox boxContent { get; set; }

		[Outlet]
		NSBox boxDisabled { get; set; }

		[Outlet]
		NSBox boxTop { get; set; }

		[Outlet]
		NSButton btnAdvanced { get; set; }

		[Outlet]
		NSButton btnBrowse { get; set; }

		[Outlet]
		NSPopUpButton cmbFileFormat { get; set; }

		[Outlet]
		NSPopUpButton cmbQualities { get; set; }

		[Outlet]
		NSPopUpButton cmbTargets { get; set; }

		[Outlet]
		NSPopUpButton cmbTVFormat { get; set; }

		[Outlet]
		NSPopUpButton cmbWhere { get; set; }

		[Outlet]
		NSTextField lblFileFormat { get; set; }

		[Outlet]
		NSTextField lblHeader { get; set; }

		[Outlet]
		NSTextField lblOutputLocation { get; set; }

		[Outlet]
		NSTextField lblPreferredQuality { get; set; }

		[Outlet]
		NSTextField lblProfileName { get; set; }

		[Outlet]
		NSTextField lblSelectDevice { get; set; }

		[Outlet]
		NSTextField lblTarget { get; set; }

		[Outlet]
		NSTextField lblTVFormat { get; set; }

		[Outlet]
		NSSegmentedControl listActions { get; set; }

		[Outlet]
		NSCollectionView profilesList { get; set; }

		[Outlet]
		NSScrollView scrollView { get; set; }

		[Outlet]
		TelmeLin.VDTextBox txtProfileName { get; set; }

		/// <summary>
		/// Like the other actions, this returns at once for a null sender. It opens the advanced
		/// settings for the selected profile's Identity and then refreshes the manager's derived
		/// lists.
		/// </summary>
		[Action("AdvancedProfileCommand:")]
		void AdvancedProfileCommand(NSObject sender)
		{
			if (sender == null)
			{
				return;
			}

			Helper.LaunchProfileAdvanced(MainStoryBoard, SelectedProfile.OriginalProfile.Identity);
			ConversionProfileManager.Instance.UpdateCustomAndFavoritesProfiles();
		}

		[Action("CloseWindowCommand:")]
		void CloseWindowCommand(NSObject sender)
		{
			if (sender == null)
			{
				return;
			}

			myWindow.Window.Close();
		}

		/// <summary>
		/// Choosing "other folder" first reselects the previous real folder and then opens the
		/// folder sheet. Any other choice is saved as the profile location.
		/// </summary>
		[Action("FolderSelectedInDropDown_Command:")]
		void FolderSelectedInDropDown_Command(NSObject sender)
		{
			if (sender == null)
			{
				return;
			}

			if (CurrentlySelectedFolder == otherGuid)
			{
				if (!string.IsNullOrEmpty(previousFolder))
				{
					SelectFolderInWhere(previousFolder);
				}
				// Passing this gives the action a non-null sender, so its guard lets the dialog
				// open.
				OpenFolderDialogCommand(this);
				return;
			}

			SaveProfileLocation();
		}

		[Action("GoBackCommand:")]
		void GoBackCommand(NSObject sender)
		{
			if (sender == null)
			{
				return;
			}

			// Sets the main controller's forward target to this pane and records a new window
			// position before swapping in the main controller.
			myWindow.MainController.ForwardController = myWindow.ProfilesController;
			// The new y is Y + Height - 234; for example, Y 300 and height 500 give 566.
			myWindow.WindowPosition = new CGPoint(myWindow.Window.Frame.X, myWindow.Window.Frame.Y + myWindow.Window.Frame.Height - 234);
			myWindow.Window.ContentViewController = myWindow.MainController;
		}

		[Action("OpenFolderDialogCommand:")]
		void OpenFolderDialogCommand(NSObject sender)
		{
			if (sender == null)
			{
				return;
			}

			OpenFolderDialog();
		}

		/// <summary>
		/// Resets the format and advanced controls to enabled and hides the TV controls. Every
		/// target except "1" then forces a fixed file format and disables those controls: "0" uses
		/// flv, "5" uses 3gp, "6" uses mpg and shows the TV controls, and "7" uses gif. Unknown
		/// keys are treated like "0". The stored profile is saved only when it exists, but the
		/// controls change either way.
		/// </summary>
		[Action("TargetChangedCommand:")]
		void TargetChangedCommand(NSObject sender)
		{
			if (sender == null)
			{
				return;
			}

			var value = cmbTargets.SelectedItem.RepresentedObject.ToString();

			cmbFileFormat.Enabled = true;
			btnAdvanced.Enabled = true;

			lblTVFormat.Hidden = cmbTVFormat.Hidden = true;

			var permanentProfile = GetSourceProfile();

			switch (value)
			{
				case "0":
					btnAdvanced.Enabled = false;
					SelectItemInCombo(cmbFileFormat, "flv");
					cmbFileFormat.Enabled = false;

					if (permanentProfile != null)
					{
						permanentProfile.FileFormat = "flv";
						permanentProfile.TargetDevice = VideoConversionProfile.TargetDevices.Original;
						ConversionProfileManager.Instance.SaveProfiles();
					}

					break;
				// Computer keeps the profile's current file format and leaves the format and
				// advanced controls enabled.
				case "1":
					if (permanentProfile != null)
					{
						permanentProfile.TargetDevice = VideoConversionProfile.TargetDevices.Computer;
						ConversionProfileManager.Instance.SaveProfiles();
					}

					break;
				case "5":
					btnAdvanced.Enabled = false;
					SelectItemInCombo(cmbFileFormat, "3gp");
					cmbFileFormat.Enabled = false;

					if (permanentProfile != null)
					{
						permanentProfile.FileFormat = "3gp";
						permanentProfile.TargetDevice = VideoConversionProfile.TargetDevices.Mobiles;
						ConversionProfileManager.Instance.SaveProfiles();
					}

					break;
				case "6":
					btnAdvanced.Enabled = false;
					SelectItemInCombo(cmbFileFormat, "mpg");
					cmbFileFormat.Enabled = false;

					lblTVFormat.Hidden = cmbTVFormat.Hidden = false;

					if (permanentProfile != null)
					{
						permanentProfile.FileFormat = "mpg";
						permanentProfile.TargetDevice = VideoConversionProfile.TargetDevices.TV;
						ConversionProfileManager.Instance.SaveProfiles();
					}

					break;
				case "7":
					btnAdvanced.Enabled = false;
					SelectItemInCombo(cmbFileFormat, "gif");
					cmbFileFormat.Enabled = false;

					if (permanentProfile != null)
					{
						permanentProfile.FileFormat = "gif";
						permanentProfile.TargetDevice = VideoConversionProfile.TargetDevices.Gif;
						ConversionProfileManager.Instance.SaveProfiles();
					}

					break;
				default:
					btnAdvanced.Enabled = false;
					SelectItemInCombo(cmbFileFormat, "flv");
					cmbFileFormat.Enabled = false;

					if (permanentProfile != null)
					{
						permanentProfile.FileFormat = "flv";
						permanentProfile.TargetDevice = VideoConversionProfile.TargetDevices.Original;
						ConversionProfileManager.Instance.SaveProfiles();
					}
					break;
			}
		}

		/// <summary>
		/// Disposes each outlet that is set and clears it, so afterwards every outlet property is
		/// null.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (boxContent != null)
			{
				boxContent.Dispose();
				boxContent = null;
			}

			if (boxDisabled != null)
			{
				boxDisabled.Dispose();
				boxDisabled = null;
			}

			if (boxTop != null)
			{
				boxTop.Dispose();
				boxTop = null;
			}

			if (btnAdvanced != null)
			{
				btnAdvanced.Dispose();
				btnAdvanced = null;
			}

			if (btnBrowse != null)
			{
				btnBrowse.Dispose();
				btnBrowse = null;
			}

			if (cmbFileFormat != null)
			{
				cmbFileFormat.Dispose();
				cmbFileFormat = null;
			}

			if (cmbQualities != null)
			{
				cmbQualities.Dispose();
				cmbQualities = null;
			}

			if (cmbTargets != null)
			{
				cmbTargets.Dispose();
				cmbTargets = null;
			}

			if (cmbTVFormat != null)
			{
				cmbTVFormat.Dispose();
				cmbTVFormat = null;
			}

			if (cmbWhere != null)
			{
				cmbWhere.Dispose();
				cmbWhere = null;
			}

			if (lblFileFormat != null)
			{
				lblFileFormat.Dispose();
				lblFileFormat = null;
			}

			if (lblHeader != null)
			{
				lblHeader.Dispose();
				lblHeader = null;
			}

			if (lblOutputLocation != null)
			{
				lblOutputLocation.Dispose();
				lblOutputLocation = null;
			}

			if (lblPreferredQuality != null)
			{
				lblPreferredQuality.Dispose();
				lblPreferredQuality = null;
			}

			if (lblProfileName != null)
			{
				lblProfileName.Dispose();
				lblProfileName = null;
			}

			if (lblSelectDevice != null)
			{
				lblSelectDevice.Dispose();
				lblSelectDevice = null;
			}

			if (lblTarget != null)
			{
				lblTarget.Dispose();
				lblTarget = null;
			}

			if (lblTVFormat != null)
			{
				lblTVFormat.Dispose();
				lblTVFormat = null;
			}

			if (listActions != null)
			{
				listActions.Dispose();
				listActions = null;
			}

			if (profilesList != null)
			{
				profilesList.Dispose();
				profilesList = null;
			}

			if (scrollView != null)
			{
				scrollView.Dispose();
				scrollView = null;
			}

			if (txtProfileName != null)
			{
				txtProfileName.Dispose();
				txtProfileName = null;
			}
		}
	}
}
