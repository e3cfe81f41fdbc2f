/*
 * Hosts the settings window. VDSettingsWindow creates each pane controller from its storyboard on
 * first request and caches it. WindowDidLoad styles the window, forces every pane to be created,
 * and on close saves pending download changes and ends the modal session. VDSettingsWnd resizes
 * the window whenever its content controller is replaced: the width is fixed, the height depends
 * on the pane type, and the vertical position comes from WindowPosition. Panes must set
 * WindowPosition before swapping content, as the General pane's back action does.
 */
namespace VD.Mac{
	using System;
	using System.Linq;

	using AppKit;
	using CoreGraphics;
	using Foundation;
	
	using VD.Core;
	using VD.Core.Localization;

	[Register ("VDSettingsWindow")]
	public partial class VDSettingsWindow : NSWindowController
	{
		/// <summary>
		/// Must be set before any pane getter is used. Without it, every getter returns null and
		/// caches nothing.
		/// </summary>
		public NSStoryboard StoryBoard { get; set; }
		public TelmeLin.VDMainController MainWindowController { get; set; }
		public bool ForCustomProfile { get; set; }
		/// <summary>
		/// Vertical anchor read by VDSettingsWnd on each content swap. For panes other than the
		/// main one, its Y is treated as the top edge.
		/// </summary>
		public CGPoint WindowPosition { get; set; }

		private SettingsMainController mainController;
		/// <summary>
		/// Each pane getter follows one pattern: return the cached instance, otherwise instantiate
		/// it by storyboard identifier once. The `as` cast gives null if the identifier yields
		/// another type.
		/// </summary>
		public SettingsMainController MainController{
			get{
				if (this.mainController != null){
					return this.mainController;
				}

				if (this.StoryBoard == null){
					return null;
				}

				this.mainController = this.StoryBoard.InstantiateControllerWithIdentifier("SettingsMain") as SettingsMainController;
				return this.mainController;
			}
		}

		private VDSettingsGeneralController generalController;
		public VDSettingsGeneralController GeneralController{
			get{
				if (this.generalController != null){
					return this.generalController;
				}

				if (this.StoryBoard == null){
					return null;
				}

				this.generalController = this.StoryBoard.InstantiateControllerWithIdentifier("SettingsGeneral") as VDSettingsGeneralController;
				return this.generalController;
			}
		}

		private SettingsDownloadsController downloadsController;
		public SettingsDownloadsController DownloadsController{
			get{
				if (this.downloadsController != null){
					return this.downloadsController;
				}

				if (this.StoryBoard == null){
					return null;
				}

				this.downloadsController = this.StoryBoard.InstantiateControllerWithIdentifier("SettingsDownloads") as SettingsDownloadsController;
				return this.downloadsController;
			}
		}

		private SettingsIntegrationController integrationController;
		public SettingsIntegrationController IntegrationController{
			get{
				if (this.integrationController != null){
					return this.integrationController;
				}

				if (this.StoryBoard == null){
					return null;
				}

				this.integrationController = this.StoryBoard.InstantiateControllerWithIdentifier("SettingsIntegration") as SettingsIntegrationController;
				return this.integrationController;
			}
		}

		private SettingsSchedulerController schedulerController;
		public SettingsSchedulerController SchedulerController{
			get{
				if (this.schedulerController != null){
					return this.schedulerController;
				}

				if (this.StoryBoard == null){
					return null;
				}

				this.schedulerController = this.StoryBoard.InstantiateControllerWithIdentifier("SettingsScheduler") as SettingsSchedulerController;
				// The scheduler pane receives the storyboard, so it can create further controllers
				// of its own.
				this.schedulerController.MainStoryBoard = this.StoryBoard;
				return this.schedulerController;
			}
		}

		private SettingsNotificationsController notificationsController;
		public SettingsNotificationsController NotificationsController{
			get{
				if (this.notificationsController != null){
					return this.notificationsController;
				}

				if (this.StoryBoard == null){
					return null;
				}

				this.notificationsController = this.StoryBoard.InstantiateControllerWithIdentifier("SettingsNotifications") as SettingsNotificationsController;
				return this.notificationsController;
			}
		}

		private SettingsSubtitlesController subtitlesController;
		public SettingsSubtitlesController SubtitlesController{
			get{
				if (this.subtitlesController != null){
					return this.subtitlesController;
				}

				if (this.StoryBoard == null){
					return null;
				}

				this.subtitlesController = this.StoryBoard.InstantiateControllerWithIdentifier("SettingsSubtitles") as SettingsSubtitlesController;
				return this.subtitlesController;
			}
		}

		private SettingsConnectionsController connectionsController;
		public SettingsConnectionsController ConnectionsController{
			get{
				if (this.connectionsController != null){
					return this.connectionsController;
				}

				if (this.StoryBoard == null){
					return null;
				}

				this.connectionsController = this.StoryBoard.InstantiateControllerWithIdentifier("SettingsConnections") as SettingsConnectionsController;
				return this.connectionsController;
			}
		}

		private SettingsProfilesController profilesController;
		public SettingsProfilesController ProfilesController{
			get{
				if (this.profilesController != null){
					return this.profilesController;
				}

				if (this.StoryBoard == null){
					return null;
				}

				this.profilesController = this.StoryBoard.InstantiateControllerWithIdentifier("SettingsProfiles") as SettingsProfilesController;
				this.profilesController.MainStoryBoard = this.Storyboard;
				return this.profilesController;
			}
		}

		public override void WindowDidLoad()
		{
			base.WindowDidLoad();
			this.Window.IsOpaque = false;
			this.Window.Title = LocExtension.GetString("SettingsMac");
			this.Window.TitleVisibility = NSWindowTitleVisibility.Hidden;
			this.Window.TitlebarAppearsTransparent = true;
			this.Window.StyleMask |= NSWindowStyle.FullSizeContentView;

			// Closing the window saves pending downloads-pane changes and ends the modal run loop,
			// so a modal caller resumes.
			this.Window.WillClose += (sender, e) => {
				this.DownloadsController.SaveImplicitChanges();
				NSApplication.SharedApplication.StopModal();
			};

			// Each assignment calls the getter to create and cache its pane up front. Storing the
			// result back into the same field changes nothing else.
			this.mainController = this.MainController;
			this.generalController = this.GeneralController;
			this.downloadsController = this.DownloadsController;
			this.integrationController = this.IntegrationController;
			this.schedulerController = this.SchedulerController;
			this.notificationsController = this.NotificationsController;
			this.subtitlesController = this.SubtitlesController;
			this.connectionsController = this.ConnectionsController;
			this.profilesController = this.ProfilesController;
		}

		public override void Close()
		{
			try{
				// Any exception from StopModal is swallowed, so closing proceeds even if no modal
				// session can be stopped.
				NSApplication.SharedApplication.StopModal();
			}catch{}
			base.Close();
		}

		public VDSettingsWindow (IntPtr handle) : base (handle)
		{
		}
	}

	[Register("VDSettingsWnd")]
	public partial class VDSettingsWnd : NSWindow
	{
		public override NSViewController ContentViewController{
			get {
				return base.ContentViewController;
			}
			set {
				// The first assignment only installs the controller. No resizing is done.
				var firstField = this.ContentViewController == null;
				var oldRect = this.Frame;
				if (!firstField){
					// Collapses the incoming view before it is installed, so it is laid out at the
					// final size set at the end.
					value.View.SetFrameSize(new CGSize(0, 0));
				}
				// Copied before the swap, so the new frame keeps the current X position.
				var newRect = this.Frame;

				base.ContentViewController = value;

				if(firstField){
					return;
				}

				// Every pane gets width 563. A pane type not listed below keeps the window's
				// current height.
				newRect.Width = 563;

				if (value is SettingsMainController){
					newRect.Height = 245;
				}else if (value is VDSettingsGeneralController || value is SettingsDownloadsController || value is SettingsSchedulerController || value is SettingsProfilesController){
					newRect.Height = 398;
				}else if (value is SettingsNotificationsController){
					newRect.Height = 334;
				}else if (value is SettingsSubtitlesController){
					newRect.Height = 231;
				}else if (value is SettingsConnectionsController){
					newRect.Height = 286;
				}else if (value is SettingsIntegrationController){
					newRect.Height = 281;
				}
				var newPoint = (WindowController as VDSettingsWindow).WindowPosition;
				// Other panes hang below the anchor: an anchor Y of 500 with the 398-high General
				// pane gives Y 102. The main pane uses the anchor minus 11, matching the offset in
				// the General pane's back action.
				newRect.Y = value is SettingsMainController ? newPoint.Y - 11 : newPoint.Y - newRect.Height ;

				// Restores the old frame without animation, then animates to the new frame, so the
				// resize visibly starts from where the window was.
				this.SetFrame(oldRect, true, false);
				this.SetFrame (newRect, true, true);
				// Sizes the content view to the final frame, undoing the zero size set before the
				// swap.
				value.View.SetFrameSize(newRect.Size);
			}
		}

        // Called when created from unmanaged code
		public VDSettingsWnd (IntPtr handle) : base (handle)
		{
		}
	}
}
