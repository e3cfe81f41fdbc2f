/*
 * Picks the icon for one sidebar folder row from the default folder type of its TreeFolder model.
 * It uses the white image variant when Helper.IsViewInDarkMode reports true for this view. The
 * work happens in UpdateLayer, so the icon is refreshed on each layer update. Both
 * IconRepresentationView and DataItem must be assigned before any image is set.
 */
using System;

using Foundation;
using AppKit;
using TelmeLin.Common;
using TelmeLin.ViewControllers.Convert;
using CoreGraphics;

namespace VD.Mac
{
    [Register("SidebarFolderView")]
    public class SidebarFolderView : NSView
    {
        /// <summary>
        /// Gets or sets the icon representation view.
        /// </summary>
        /// <value>The icon representation view.</value>
        public NSImageView IconRepresentationView { get; set; }

        /// <summary>
        /// The model behind this view
        /// </summary>
        /// <value>The data item.</value>
        public TreeFolder DataItem { get; set; }

        #region Constructors

        public SidebarFolderView() { }

        // Called when created from unmanaged code
        public SidebarFolderView(IntPtr handle) : base(handle)
        { }

        #endregion

        /// <summary>
        /// Choosing the icon here lets the image follow appearance changes without the caller
        /// resetting it.
        /// </summary>
        public override void UpdateLayer()
        {
            base.UpdateLayer();

            // Until both the icon view and the model are set, the update changes nothing, and the
            // icon keeps whatever image it already had.
            if (IconRepresentationView == null || DataItem == null)
                return;

            //dark mode when selected
            var isDarkMode = Helper.IsViewInDarkMode(this);
            // Only Videos, AirDrop and Disk get an image. Any other folder type leaves the current
            // image untouched, even one chosen for an earlier DataItem.
            switch (DataItem.DefaultFolderType)
            {
                case SidebarDefaultFolders.Videos:
                    IconRepresentationView.Image = isDarkMode ? NSImage.ImageNamed("sidebar_folder_white") : NSImage.ImageNamed("sidebar_folder");
                    break;
                case SidebarDefaultFolders.AirDrop:
                    IconRepresentationView.Image = isDarkMode ? NSImage.ImageNamed("sidebar_airdrop_white") : NSImage.ImageNamed("sidebar_airdrop");
                    break;
                case SidebarDefaultFolders.Disk:
                    IconRepresentationView.Image = isDarkMode ? NSImage.ImageNamed("sidebar_disk_white") : NSImage.ImageNamed("sidebar_disk");
                    break;
                default:
                    break;
            }
        }

        void ReleaseDesignerOutlets()
        {
        }
    }
}
