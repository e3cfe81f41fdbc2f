/*
 * Sets up the save-as window without minimize, resize or close controls and with an empty,
 * transparent title bar, then hands conversion data to its content controller. WindowDidLoad
 * captures the VDSaveAsController that both setters forward to. A setter called before that point
 * only stores the profile and URL in fields; nothing reaches the content controller.
 */
using Foundation;
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using VD.Core.Common;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Mac.Common;
using VD.Mac.SubclassedControls;
using TelmeLin;
using TelmeLin.Common;

namespace VD.Mac
{
	[Register ("VDSaveAsWindowController")]
	public class VDSaveAsWindowController : NSWindowController
	{
		/// <summary>
		/// Null before WindowDidLoad, or when the content controller is not a VDSaveAsController.
		/// </summary>
		VDSaveAsController controller;
		VideoConversionProfile conversionProfile;
		public VDSaveAsWindowController (IntPtr handle) : base (handle)
		{
        }

		public override void WindowDidLoad ()
		{
			this.controller = this.ContentViewController as VDSaveAsController;

            // Clearing each flag with "&= ~" leaves the other style bits unchanged.
            Window.StyleMask &= ~NSWindowStyle.Miniaturizable;
			Window.StyleMask &= ~NSWindowStyle.Resizable;
            Window.StyleMask &= ~NSWindowStyle.Closable;
            Window.Title = string.Empty;
            Window.TitleVisibility = NSWindowTitleVisibility.Hidden;
            Window.TitlebarAppearsTransparent = true;

			base.WindowDidLoad();
        }

		string pageUrl;
        /// <summary>
        /// A local file path is stored as pageUrl and passed through SetConversionData in one call,
        /// while SetData sets each property separately.
        /// </summary>
        public void SetDataForLocalFile (VideoConversionProfile profile, string filePath, VDMainController mainController)
		{
			this.conversionProfile = profile;
            this.pageUrl = filePath;
            if (this.controller != null) {
				this.controller.SetConversionData (mainController, profile, filePath);
            }
        }

        /// <summary>
        /// Without a playlist, PlaylistVideos is null and PlaylistName is empty.
        /// </summary>
        public void SetData(VideoConversionProfile profile, string url, VDMainController mainController, List<MovieInfo> playlistVideos = null, string playlistName = "")
        {
            this.conversionProfile = profile;
            this.pageUrl = url;
            if (this.controller != null) {
				this.controller.MainController = mainController;
				this.controller.PageUrl = this.pageUrl;
				this.controller.PlaylistVideos = playlistVideos;
				this.controller.PlaylistName = playlistName;
				this.controller.ConversionProfile = conversionProfile;
            }
        }



        #region Releasing resources

        void ReleaseDesignerOutlets ()
		{
		}
        #endregion
    }
}
