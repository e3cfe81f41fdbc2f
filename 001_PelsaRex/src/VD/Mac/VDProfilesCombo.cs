using System;
using System.Linq;
using System.Text.RegularExpressions;
using AppKit;
using Foundation;
using VD.Core;
using VD.Core.Conversion;
using VD.Core.Enums;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Models;
using TelmeLin.Common;

namespace VD.Mac {

	/// <summary>
	/// Pop-up of conversion profiles that can also list the analysed resource's original stream
	/// formats. Profile items carry "profile_&lt;id&gt;" as their represented object, and
	/// original-format items carry the stream URL.
	/// </summary>
	[Register ("VDProfilesCombo")]
	public class VDProfilesCombo : VDPopupButton {

		/// <summary>
		/// Fires when a selection is made in the Original Media Types menu so the media location can be redownloaded and re-analyzed
		/// </summary>
		public event EventHandler OnMirrorSelect;

		public string SelectedMirrorUrl { get; set; }

		/// <summary>
		/// Ids this control makes itself are hyphen-free, since parsing below splits on "_" and
		/// keeps only the second piece.
		/// </summary>
		public string OtherProfileId = Guid.NewGuid().ToString().Replace("-", string.Empty);

		/// <summary>
		/// Gets info about the resource that selections in this menu control
		/// </summary>
		public InitialResourceInfo ResourceInfo { get; set; }

		/// <summary>
		/// Gets the selected VideoConversionProfile in the menu
		/// </summary>
		public VideoConversionProfile ConversionProfile {
			get {

				// Disabled items are header rows, so selecting one yields no profile.
				if	(SelectedItem == null || SelectedItem.RepresentedObject == null || !SelectedItem.Enabled)
					return null; // nothing selected
				
				// get id & try to find profile		
				var propVar = SelectedItem.RepresentedObject.ToString();

				if	(propVar.StartsWith("profile_", StringComparison.Ordinal))
				{					
					// "profile_abc" gives "abc". An id that itself contained "_" would be cut
					// short here.
					var id = Regex.Split(propVar, "_")[1];
					return ConversionProfileManager.Instance.FindById(id);
				}

				return null;
			}

			// Setting null throws here, because Identity is read before any check.
			set { SelectOutputProfile(value.Identity); }
		}

		public VDProfilesCombo (IntPtr handle) : base (handle) {
			// The profile list is filled at construction, before any original formats are inserted
			// at the top.
			Helper.LoadOutputProfiles(this, Font, OtherProfileId, true);
		}

		/// <summary>
		/// Updates the combo box with colors that match its parent view's dark mode appearance
		/// </summary>
		public void RedrawOnThemeChange(NSMenuItem menuItem = null)
		{
			// Images are compared by reference below, so this relies on ImageNamed handing back
			// the same cached instance each time.
			var isDark = Helper.IsInDarkMode;

			// get lazy-loaded images from the combo box that don't match the current theme of its parent
			var darkVideo = NSImage.ImageNamed("video_dark");
			var lightvideo = NSImage.ImageNamed("video_light");
			var darkAudio = NSImage.ImageNamed("audio_dark");
			var lightAudio = NSImage.ImageNamed("audio_light");

			// find the items to replace
			var menuItems = menuItem == null ? Menu.Items : menuItem.Submenu.Items;

			foreach (var i1 in menuItems)
			{
				// The first two branches use && and the last two use the non-short-circuit &. With
				// bools the result is the same.
				if (i1.Image == darkVideo && !isDark)
				{
					i1.Image = lightvideo;
					// The size is set again after each swap so the icon keeps its 16x16 menu size.
					i1.Image.Size = new CoreGraphics.CGSize(16, 16);
				}
				else if (i1.Image == darkAudio && !isDark)
				{
					i1.Image = lightAudio;
					i1.Image.Size = new CoreGraphics.CGSize(16, 16);
				}
				else if (i1.Image == lightvideo & isDark)
				{
					i1.Image = darkVideo;
					i1.Image.Size = new CoreGraphics.CGSize(16, 16);
				}
				else if (i1.Image == lightAudio & isDark)
				{
					i1.Image = darkAudio;
					i1.Image.Size = new CoreGraphics.CGSize(16, 16);
				}

				// This recurses into submenus, which reach the "All" list of original formats.
				if (i1.Submenu != null)
					RedrawOnThemeChange(i1);
			}
		}

		private void SelectOutputProfile(string identity)
		{
			// search for the exact identity
			var count = ItemCount;
		
			for (var i = 0; i < count; ++i)
			{
				var item = ItemAtIndex(i);

				// Headers, separators and untagged items can never match an identity.
				if	(!item.Enabled || item.IsSeparatorItem || item.RepresentedObject == null)
					continue;

				// The cast assumes every represented object is an NSString.
				var repObj = (string)(NSString)item.RepresentedObject;

				// start appropriate item option if possible
				if	(item.RepresentedObject != null)
				{
					// Profile items are compared by bare id. Original-format items are compared by
					// their full URL.
					if	(repObj.StartsWith("profile_", StringComparison.Ordinal))
						repObj = Regex.Split(repObj, "_")[1];

					if	(repObj == identity)
					{
						SelectItem(i);
						return;
					}
				}
			}

			// we didn't find a match in the Original Formats, so now we're going to hope that this is a conversion profile and add it to the menu
			var newProfile = ConversionProfileManager.Instance.FindById(identity);

			if	(newProfile == null)
				return; // it's not a real conversion profile either, just leave it be

			// Audio or video is decided only by whether the identity contains "Audio".
			var isAudioProfile = newProfile.Identity.Contains("Audio");
			// The new item goes just after the matching header. If no header is found, the index
			// is 0 and the item goes to the top.
			var insertIndex = isAudioProfile ? FindFirstProfileIndex(LocExtension.GetString("Audio")) : FindFirstProfileIndex(LocExtension.GetString("Video"));


			// Icons are picked for the current theme. RedrawOnThemeChange swaps them later if the
			// theme changes.
			var isInDarkMode = Helper.IsViewInDarkMode(Superview);

			var video = isInDarkMode ? NSImage.ImageNamed("video_dark") : NSImage.ImageNamed("video_light");
			video.Size = new CoreGraphics.CGSize(16, 16);
			var audio = isInDarkMode ? NSImage.ImageNamed("audio_dark") : NSImage.ImageNamed("audio_light");
			audio.Size = new CoreGraphics.CGSize(16, 16);

			var vItem = new NSMenuItem();
			Helper.SetMenuNormalStyle(vItem, newProfile.Name, Font);
			vItem.Image = isAudioProfile ? audio : video;
			vItem.RepresentedObject = (NSString)("profile_" + newProfile.Identity);
			Menu.InsertItem(vItem, insertIndex);
			SelectItem(insertIndex);
		}

		/// <summary>
		/// A header is a disabled item whose title is the localized text. The index just after it
		/// is returned, or 0 when there is none.
		/// </summary>
		private int FindFirstProfileIndex(string headerText)
		{
			for	(var i = 0; i < ItemCount; i++)
				if	(!ItemAtIndex(i).Enabled && ItemAtIndex(i).Title == headerText)
					return i+1;

			return 0;
		}

		private void LoadOriginalFormats()
		{
			var isInDarkMode = Helper.IsViewInDarkMode(Superview);

			var font = Font;

			// Without this, AppKit would re-enable the disabled header rows.
			AutoEnablesItems = false;

			var result = new System.Collections.Generic.List<ProfileGroup>();
			var image = isInDarkMode ? NSImage.ImageNamed("video_dark") : NSImage.ImageNamed("video_light");
			image.Size = new CoreGraphics.CGSize(16, 16);

			var audio = isInDarkMode ? NSImage.ImageNamed("audio_dark") : NSImage.ImageNamed("audio_light");
			audio.Size = new CoreGraphics.CGSize(16, 16);

			// add specific mirrors
			if	(ResourceInfo != null && ResourceInfo.Mirrors != null && GetMirrors(out result))
			{
				var currentHeader = new NSMenuItem();
				Helper.SetMenuHeaderStyle(currentHeader, LocExtension.GetString("OriginalFormats"), font);
				// The header goes at 0 and "All" at 1. OnOriginalFormatSelected relies on this and
				// inserts at 2.
				Menu.InsertItem(currentHeader, 0);				

				currentHeader = new NSMenuItem();
				Helper.SetMenuNormalStyle(currentHeader, LocExtension.GetString("All"), font);
				Menu.InsertItem(currentHeader, 1);

				var vidItem = currentHeader;
				var menu = new NSMenu();
				vidItem.Submenu = menu;

				var vidStuff = result.Where(m => !m.AudioOnly);
				var audioStuff = result.Where(m => m.AudioOnly);

				// add everything to their respective sub-menus
				if	(vidStuff != null && vidStuff.Any())
				{
					var videoHeader = new NSMenuItem();
					Helper.SetMenuHeaderStyle(videoHeader, LocExtension.GetString("Video"), font);
					menu.AddItem(videoHeader);

					foreach (var m in vidStuff)
					{
						var vItem = new NSMenuItem();
						Helper.SetMenuNormalStyle(vItem, m.Caption, font);
						vItem.Image = image;

						vItem.RepresentedObject = (NSString)m.CaptionId;

						// Picking a format first copies it into the top-level menu so the pop-up
						// can show it as selected, then stores its URL and raises the event.
						vItem.Activated += (sender, e) => {
							OnOriginalFormatSelected(vItem);
							SelectedMirrorUrl = vItem.RepresentedObject.ToString();
							OnMirrorSelect?.Invoke(this, new EventArgs());
						};

						menu.AddItem(vItem);
					}
				}

				if	(audioStuff != null && audioStuff.Any())
				{
					menu.AddItem(NSMenuItem.SeparatorItem);

					var audHeader = new NSMenuItem();
					Helper.SetMenuHeaderStyle(audHeader, LocExtension.GetString("Audio"), font);
					menu.AddItem(audHeader);

					foreach (var m in audioStuff)
					{
						var vItem = new NSMenuItem();
						Helper.SetMenuNormalStyle(vItem, m.Caption, font);
						vItem.Image = audio;
						vItem.RepresentedObject = (NSString)m.CaptionId;

						vItem.Activated += (sender, e) => {
							OnOriginalFormatSelected(vItem);
							SelectedMirrorUrl = vItem.RepresentedObject.ToString();
							OnMirrorSelect?.Invoke(this, new EventArgs());
						};

						menu.AddItem(vItem);
					}
				}
			}

			// This separator is added even when no original formats were inserted.
			Menu.AddItem(NSMenuItem.SeparatorItem);
		}

		private void OnOriginalFormatSelected(NSMenuItem item)
		{
			NSMenuItem menuItem = null;
			var id = item.RepresentedObject.ToString();
			
			// A match is looked for among top-level items only, by URL, so repeat picks reuse the
			// copy made earlier.
			menuItem = Menu.Items.ToList().FirstOrDefault(i => i.RepresentedObject != null && i.RepresentedObject.ToString() == id);

			if	(menuItem == null) // shouldn't be
			{
				menuItem = new NSMenuItem();
				Helper.SetMenuNormalStyle(menuItem, item.Title, Font);
				menuItem.Image = item.Image;
				menuItem.RepresentedObject = item.RepresentedObject;
				// The copy is placed just after the "Original formats" header and the "All" item.
				Menu.InsertItem(menuItem, 2);
			}

			SelectItem(menuItem);
		}

		private bool GetMirrors(out System.Collections.Generic.List<ProfileGroup> result)
		{
			result = new System.Collections.Generic.List<ProfileGroup>();

			if	(ResourceInfo == null ||
			     ResourceInfo.Mirrors == null ||
			     !ResourceInfo.Mirrors.Any())
				return false;

			var result1 = new System.Collections.Generic.List<ProfileGroup>();
			var result2 = new System.Collections.Generic.List<ProfileGroup>();
			// Video mirrors come first, tallest first, followed by audio-only mirrors with the
			// highest bitrate first.
			var sortedMirrors = ResourceInfo.Mirrors.Where(m => !m.AudioOnly).OrderByDescending(m => m.VideoHeight).ToList();

			// Sort non-video, audio-only mirrors by bitrate	
			var nonVideoMirrors = ResourceInfo.Mirrors.Where(m => m.AudioOnly).OrderByDescending(m => m.Bitrate).ToList();
			sortedMirrors.AddRange(nonVideoMirrors);

			foreach (var mirror in sortedMirrors)
			{
				if	(mirror is RTMPResourceLocation)
					continue; // currently don't deal with rtmp

				// we have to have video height or aspect ratio (resolution) info to display the mirror
				if	((mirror.VideoHeight == 0 &&
				     string.IsNullOrEmpty(mirror.Resolution)) &&
				    !mirror.AudioOnly)
					continue;

				if	(mirror.AudioOnly &&
					 string.IsNullOrEmpty(mirror.RawStreamType))
					continue;

				if	(mirror.RawStreamType == "unknown")
					continue;

				var res = string.Empty;

				if	(mirror.VideoHeight > 0)
				{
					res = mirror.VideoHeight+"p";
				}
				else
				{
					// "1280x720" gives "720p".
					var rX = mirror.Resolution.JustAfter("x");
					res = rX+"p";
				}

				var kind = string.Empty;

				if	(mirror.StreamType == VideoStreamTypes.Unknown)
				{
					if	(mirror.Bitrate > 0)
					{
						// show unknown resolution with bitrate if known
						kind = mirror.RawStreamType.ToUpper()+" "+(mirror.Bitrate / 1000)+" Kbps";
					}
					else
					{
						kind = mirror.RawStreamType.ToUpper()+" "+"Unknown"+" Kbps";
					}
				}
				else
				{
					switch (mirror.StreamType)
					{
					case VideoStreamTypes.MP4:
						kind = "MP4 "+res;
						break;

					case VideoStreamTypes.FLV:
						kind = "FLV "+res;
						break;

					case VideoStreamTypes.ThreeGP:
						kind = "3GP "+res;
						break;

					case VideoStreamTypes.WebM:
						kind = "WebM "+res;
						break;
					}
				}

				// "mov" is matched case-insensitively here, but "wmv" only in lowercase.
				if	((!string.IsNullOrEmpty(mirror.RawStreamType) && mirror.RawStreamType.ToLower() == "mov") || (mirror.RawStreamType == "wmv"))
					kind = mirror.RawStreamType.ToUpper()+" "+res;

				// adaptive streams can't formatted for now, so just combine them with other stream types
				var isAdaptive = false;

				if	(!string.IsNullOrEmpty(mirror.RawStreamType))
				{
					// HLS and f4m streams are labelled as MP4 but are kept in a separate list from
					// the others.
					if	(mirror.RawStreamType == "x-mpegURL" || mirror.RawStreamType == "f4m")
					{
						kind = "MP4 "+res;
						isAdaptive = true;
					}
				}

				// add a new ProfileGroup
				var pGroup = new ProfileGroup() {
					Tag = mirror,
					Icon = mirror.AudioOnly ? ProfileGroupIcons.Audio : ProfileGroupIcons.Video, // will substitute area of code below
					Caption = kind,
					CaptionId = mirror.URL,
					IsSelectable = true
				};

				pGroup.VideoOnly = mirror.VideoOnly;
				pGroup.AudioOnly = mirror.AudioOnly;

				// substiture icons
				if	(!mirror.AudioOnly)
				{
					switch (mirror.StreamType)
					{
					case VideoStreamTypes.MP4:
						pGroup.Icon = ProfileGroupIcons.VideoMp4;
						break;

					case VideoStreamTypes.FLV:
						pGroup.Icon = ProfileGroupIcons.VideoFlv;
						break;

					case VideoStreamTypes.ThreeGP:
						pGroup.Icon = ProfileGroupIcons.Video3gp;
						break;

					case VideoStreamTypes.WebM:
						pGroup.Icon = ProfileGroupIcons.VideoWebm;
						break;
					}

					if	(!string.IsNullOrEmpty(mirror.RawStreamType) && mirror.RawStreamType == "mov")
						pGroup.Icon = ProfileGroupIcons.VideoMov;

					if	(!string.IsNullOrEmpty(mirror.RawStreamType) && mirror.RawStreamType == "wmv")
						pGroup.Icon = ProfileGroupIcons.VideoWmv;

					if	(!string.IsNullOrEmpty(mirror.RawStreamType))
					{
						if	(mirror.RawStreamType == "x-mpegURL" || mirror.RawStreamType == "f4m")
							pGroup.Icon = ProfileGroupIcons.VideoAdaptive;
					}
				}

				// if it's a video only mirror add that to the caption
				if	(mirror.VideoOnly)
					pGroup.Caption += " (video only)";

				// if there is not already a profile for this, add in order
				if	(!isAdaptive ? result1.FirstOrDefault(m => m.Caption == pGroup.Caption && m.Icon == pGroup.Icon) == null :
					result2.FirstOrDefault(m => m.Caption == pGroup.Caption && m.Icon == pGroup.Icon) == null)
				{
					if	(isAdaptive)
				    	result2.Add(pGroup);
				    else
				    	result1.Add(pGroup);
				}
			}

			// Two entries are needed in at least one list before the section is shown.
			if	(result1.Count < 2 && result2.Count < 2)
				return false;

			// display Adaptive profiles if there is no other media
			if	(result1.Count == 0)
				result1 = result2;

			result = result1;
			return true;
		}

		void ReleaseDesignerOutlets()
		{
		}
	}
}
