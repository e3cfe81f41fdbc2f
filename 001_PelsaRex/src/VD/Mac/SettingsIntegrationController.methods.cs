/*
 * Sets up the integration page: its layout and account switching, its localized text, the account
 * popup entries, and LoadSettings, which turns stored token presence into label text, enabled
 * states and checkbox states. The import button's state follows ImportEnabled through checkbox
 * handlers attached in LoadSettings.
 */
using System;
using CoreGraphics;
using Foundation;
using AppKit;
using TelmeLin.Common;
using VD.Core.Enums;
using VD.Core.Localization;
using VD.Core.Settings;
using VD.Core.Helpers;

namespace VD.Mac
{
	public partial class SettingsIntegrationController
	{
		/// <summary>
		/// True when at least one of the four YouTube lists is checked.
		/// </summary>
		private bool ImportEnabled {
			get {				
				return chkYouTubeLikes.State == NSCellStateValue.On ||			
				chkYouTubeUploads.State == NSCellStateValue.On ||
				chkYouTubeFavorites.State == NSCellStateValue.On ||
				chkYouTubeSubscriptions.State == NSCellStateValue.On;
			}
		}

		private void Localize()
		{
			lblHeader.StringValue = LocExtension.GetString ("IntegrationSettings");
			lblHeader.Font = NSFont.TitleBarFontOfSize (13);
			lblAccountType.StringValue = LocExtension.GetString ("AccountType");
			lblYouTubeInfo.StringValue = LocExtension.GetString ("IntegrationCommon");
			lblFacebookInfo.StringValue = LocExtension.GetString ("IntegrationFacebook");
			lblTwitterInfo.StringValue = LocExtension.GetString ("IntegrationTwitter");
			// Initial status text; LoadSettings replaces it from the stored tokens.
			lblYouTubeConnected.StringValue = string.Format(LocExtension.GetString ("Disconnected"),"YouTube");
			lblFacebookConnected.StringValue = string.Format(LocExtension.GetString ("Disconnected"),"Facebook");
			lblTwitterConnected.StringValue = string.Format(LocExtension.GetString ("Disconnected"),"Twitter");
			btnYouTubeConnect.Title = btnFacebookConnect.Title = btnTwitterConnect.Title = LocExtension.GetString ("Connect");
			btnYouTubeDisconnect.Title = btnFacebookDisconnect.Title = btnTwitterDisconnect.Title = LocExtension.GetString ("Disconnect");
			btnYouTubeImport.Title = LocExtension.GetString ("ImportButton");
			lblYouTubeImport.StringValue = LocExtension.GetString ("ImportAsFeed");
			chkYouTubeSubscriptions.Title = LocExtension.GetString ("YTSubscriptions");
			chkYouTubeUploads.Title = LocExtension.GetString ("YTUploads");
			chkYouTubeFavorites.Title = LocExtension.GetString ("YTFavorites");
			chkYouTubeLikes.Title = LocExtension.GetString ("YTLikes");
			chkFacebookPublish.Title = LocExtension.GetString ("PublishToFacebook");
			chkTwitterPublish.Title = LocExtension.GetString ("PublishToTwitter");
		}

		/// <summary>
		/// A null or empty token counts as disconnected for that service, and each control is set
		/// from that.
		/// </summary>
		private void LoadSettings()
		{
			var googleExists = !string.IsNullOrEmpty(settings.GoogleAccessToken);
			var facebookExists = !string.IsNullOrEmpty(settings.FacebookAccessToken);
			var twitterExists = !string.IsNullOrEmpty(settings.TwitterAccessToken);
			lblYouTubeConnected.StringValue = googleExists ? string.Format(LocExtension.GetString ("Connected"),"YouTube") : string.Format(LocExtension.GetString ("Disconnected"),"YouTube");
			lblFacebookConnected.StringValue = facebookExists ? string.Format(LocExtension.GetString ("Connected"),"Facebook") : string.Format(LocExtension.GetString ("Disconnected"),"Facebook");
			lblTwitterConnected.StringValue = twitterExists ? string.Format(LocExtension.GetString ("Connected"),"Twitter") : string.Format(LocExtension.GetString ("Disconnected"),"Twitter");
			btnYouTubeConnect.Enabled = !googleExists;
			btnYouTubeDisconnect.Enabled = googleExists;
			// Without a Google token, the import button and all four list checkboxes are disabled.
			btnYouTubeImport.Enabled=chkYouTubeUploads.Enabled=chkYouTubeSubscriptions.Enabled=
				chkYouTubeFavorites.Enabled=chkYouTubeLikes.Enabled=googleExists;
			// When connected, all four lists start checked, so import is available at once.
			chkYouTubeUploads.State=chkYouTubeSubscriptions.State=chkYouTubeFavorites.State=chkYouTubeLikes.State=googleExists ? NSCellStateValue.On : NSCellStateValue.Off;			
			btnFacebookConnect.Enabled = !facebookExists;
			btnFacebookDisconnect.Enabled = facebookExists;
			btnTwitterConnect.Enabled = !twitterExists;
			btnTwitterDisconnect.Enabled = twitterExists;
			chkFacebookPublish.Enabled = facebookExists;
			// The box is checked only when the auto-post setting is on and the account is
			// connected.
			chkFacebookPublish.State = settings.AutoPostToFacebook && facebookExists ? NSCellStateValue.On : NSCellStateValue.Off;
			chkTwitterPublish.Enabled = twitterExists;
			chkTwitterPublish.State = settings.AutoPostToTwitter && twitterExists ? NSCellStateValue.On : NSCellStateValue.Off;
			// LoadSettings runs at load and after each connect or disconnect, and each run
			// attaches another handler to each checkbox; every handler sets the same value.
			chkYouTubeLikes.Activated+= (object sender, EventArgs e) => {
				btnYouTubeImport.Enabled = ImportEnabled;
			};			
			chkYouTubeUploads.Activated+= (object sender, EventArgs e) => {
				btnYouTubeImport.Enabled = ImportEnabled;
			};			
			chkYouTubeFavorites.Activated+= (object sender, EventArgs e) => {
				btnYouTubeImport.Enabled = ImportEnabled;
			};			
			chkYouTubeSubscriptions.Activated+= (object sender, EventArgs e) => {
				btnYouTubeImport.Enabled = ImportEnabled;
			};			
		}

		private void SetupLayout()
		{
			// Facebook and Twitter share the origin (29,130) and start hidden, so whichever box is
			// shown sits in the same place.
			boxFacebook.Hidden=boxTwitter.Hidden=true;
			var position = new CGPoint(29,130);
			boxFacebook.SetFrameOrigin(position);
			boxTwitter.SetFrameOrigin(position);
			// The selected title is lowercased before matching; any other title shows the YouTube
			// box.
			cmbAccountType.Activated+= (object sender, EventArgs e) => {
				var text = cmbAccountType.SelectedItem.Title.ToLower();
				switch(text)
				{
				case "youtube":
					boxFacebook.Hidden=boxTwitter.Hidden=true;
					boxYouTube.Hidden=false;
					break;
				case "facebook":
					boxTwitter.Hidden=boxYouTube.Hidden=true;
					boxFacebook.Hidden = false;
					break;
				case "twitter":
					boxYouTube.Hidden=boxFacebook.Hidden=true;
					boxTwitter.Hidden = false;
					break;
				default:
					boxFacebook.Hidden=boxTwitter.Hidden=true;
					boxYouTube.Hidden=false;
					break;
				}				
			};
		}

		private void LoadAccountTypes()
		{
			// The menu is cleared first, so the popup holds only the items added below.
			cmbAccountType.Menu.RemoveAllItems();			
			var image = NSImage.ImageNamed ("icon_youtube_24");
			// Both icons are resized to 18×18 for the popup.
			image.Size = new CGSize (18, 18);
			var item = new NSMenuItem { Title = "YouTube" , Image = image };
			cmbAccountType.Menu.AddItem(item);
			var image2 = NSImage.ImageNamed ("icon_facebook_24");
			image2.Size = new CGSize (18, 18);
			var item2 = new NSMenuItem { Title = "Facebook" , Image = image2 };
			cmbAccountType.Menu.AddItem(item2);
			// The first entry, YouTube, is selected to match the initial layout, where only the
			// YouTube box is visible.
			cmbAccountType.SelectItem(0);
		}
	}
}
