/*
 * Hosts ProfileChooserController as its window content and passes the two parent references down
 * to it. The parents may be assigned before or after the window loads. The setters forward only
 * once the content controller is known, and WindowDidLoad forwards any values stored earlier. The
 * window loses its minimize, resize and close controls and shows no title.
 */
using System;

using Foundation;
using AppKit;

namespace VD.Mac
{
	public partial class ProfileChooserWindowController : NSWindowController
	{
		public TelmeLin.VDMainController MainController
		{
			get { return mainController; }
			set
			{
				mainController = value;
				if (controller != null)
				{
					controller.MainController = mainController;
				}
			}
		}

		public VDSaveAsController SaveAsController
		{
			get { return saveAsController; }
			set
			{
				saveAsController = value;
				if (controller != null)
				{
					controller.SaveAsController = saveAsController;
				}
			}
		}

		/// <summary>
		/// Null until WindowDidLoad, and stays null if the content view controller is not a
		/// ProfileChooserController.
		/// </summary>
		ProfileChooserController controller;
		TelmeLin.VDMainController mainController;
		VDSaveAsController saveAsController;

		#region Constructors

		public override void WindowDidLoad()
		{
			controller = ContentViewController as ProfileChooserController;
			Window.StyleMask = Window.StyleMask & (~(NSWindowStyle.Miniaturizable | NSWindowStyle.Resizable | NSWindowStyle.Closable));
			// Values stored before load are forwarded to the content controller here.
			if (MainController != null)
			{
				controller.MainController = MainController;
			}
			if (SaveAsController != null)
			{
				controller.SaveAsController = SaveAsController;
			}

			Window.Title = string.Empty;
			Window.TitleVisibility = NSWindowTitleVisibility.Hidden;
			Window.TitlebarAppearsTransparent = true;

			base.WindowDidLoad();
		}

		public ProfileChooserWindowController(IntPtr handle) : base(handle)
		{
		}

		#endregion
	}
}
