/*
 * Shows the application's log as a selectable list and reacts to new log entries with sounds and
 * system notifications. When the view loads, the controller builds a LogDataSource over the
 * MessageList collection view, configures its layout and delegate, and subscribes to
 * LogManager.Instance.CollectionChanged. Each added LogItem is appended to the data source as a
 * LogModel. Depending on its type, its status and the ApplicationSettings flags, it may also play
 * a sound or post a notification, and that work is dispatched to the main thread. ShowItem
 * displays a stored model as an alert.
 */
using System;
using Foundation;
using AppKit;
using VD.Core.Helpers;
using VD.Core.ErrorManagement;
using System.Collections.Specialized;
using VD.Mac.CollectionViews.LogMessages;
using CoreGraphics;
using TelmeLin.Common;
using TelmeLin.ViewControllers.LogMessages;
using VD.Core.Localization;
using VD.Core.Settings;

namespace TelmeLin
{
    [Register("LogList")]
    public partial class LogList : NSViewController
    {
        /// <summary>
        /// Holds the LogModel rows; it is created in ViewDidLoad, so it is null until the view has
        /// loaded.
        /// </summary>
        public LogDataSource LogItemsDataSource { get; set; }
        public NSCollectionView LogItems => MessageList;
        public LogList(IntPtr handle) : base(handle) { }

        [Outlet]
        NSView MainView { get; set; }

        [Outlet]
        NSCollectionView MessageList { get; set; }

        public override void ViewWillLayout()
        {
            base.ViewWillLayout();
            // Recomputed on every layout pass so the background follows a switch between dark and
            // light appearance; writing MainView.Layer relies on WantsLayer having been set in
            // ViewDidLoad.
            MainView.Layer.BackgroundColor = Helper.IsViewInDarkMode(View) ? NSColor.FromRgb(39, 36, 35).CGColor : NSColor.White.CGColor;
		}
			
		public override void ViewDidLoad()
		{
            base.ViewDidLoad();
            MainView.WantsLayer = true;
            // The data source must exist before the subscription below, because AddLogItemToList
            // reads and appends to LogItemsDataSource.Data.
            LogItemsDataSource = new LogDataSource(MessageList);
			ConfigureCollectionView();
            // Work that touches views or plays sounds is dispatched with InvokeOnMainThread, so
            // this handler itself need not run on the main thread; only Add notifications with at
            // least one new item are handled, and removals or resets leave the list unchanged.
            LogManager.Instance.CollectionChanged += (sender, e) => {
                if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null && e.NewItems.Count > 0) {
                    foreach (VD.Core.ErrorManagement.LogItem log in e.NewItems) {
						// Every entry is listed whatever its type; the switch below only decides
						// on sounds and notifications.
						AddLogItemToList(log);
                        switch (log.Type) {
							case LogItemType.ERROR:
                                InvokeOnMainThread(() => {
									if (ApplicationSettings.Instance.IsErrorOccurredSoundOn) {
                                        var errorSound = NSSound.FromName(ApplicationSettings.Instance.ErrorSound);
                                        errorSound.Play();
									}

                                    if (ApplicationSettings.Instance.ShowNotificationError) {
                                        // The match is case-insensitive, so "Insufficient" or
                                        // "INSUFFICIENT" also suppresses the notification; the
                                        // return leaves only this lambda, after the sound has
                                        // already played.
                                        if (log.Description.ToLower().Contains("insufficient"))
                                            return;
                                        Helper.PostNotification(LocExtension.GetString("VideoItemStatusError"), log.Description, null);
									}
								});
								break;
                            case LogItemType.INFO:
                                InvokeOnMainThread(() => {
                                    // Only download-task events produce feedback; Completed,
                                    // Converted and Stopped are each checked separately, and any
                                    // other status does nothing.
                                    if (log.TaskEventType == TaskEventType.DownloadEvent) {
                                        if (log.LogItemStatus == LogItemStatus.Completed) {
                                            if (ApplicationSettings.Instance.IsDownloadCompletedSoundOn) {
                                                var downloadSound = NSSound.FromName(ApplicationSettings.Instance.DownloadCompleteSound);
                                downloadSound.Play();
                                            }
                                            if (ApplicationSettings.Instance.ShowNotificationDownloadCompletion)
                                                Helper.PostNotification("Video downloaded", log.Description, log);
                                        }
                                        if (log.LogItemStatus == LogItemStatus.Converted) {
                                            if (ApplicationSettings.Instance.IsConversionCompletedSoundOn) {
                                                var convertSound = NSSound.FromName(ApplicationSettings.Instance.ConversionCompleteSound);
                                                convertSound.Play();
                                            }
                                            if (ApplicationSettings.Instance.ShowNotificationConversionCompletion)
                                                Helper.PostNotification("Video converted", log.Description, log);
                                        }

                                        // Stopped always posts a notification, with no settings
                                        // flag consulted.
                                        if (log.LogItemStatus == LogItemStatus.Stopped) {
                                            Helper.PostNotification("TelmeLin", log.Description, log);
                                        }
                                    }
								});
								break;
                            default:
								break;
						}
                    }
                }
            };
		}

		/// <summary>
		/// Shows the model's message in an alert with its stored style, then clears the selection
		/// so no row stays highlighted.
		/// </summary>
		public void ShowItem(LogModel model) {
			Helper.ShowAlert(model.Message, model.AlertStyle, false);
			MessageList.DeselectAll(this);
		}

		/// <summary>
		/// Appends a log entry to the list on the main thread. Rows alternate their background,
		/// and an error or warning opens with the matching alert style.
		/// </summary>
		void AddLogItemToList(VD.Core.ErrorManagement.LogItem log) {
			InvokeOnMainThread(() => {
				// Only Critical and Warning keep their own alert styles; every other type,
				// including ERROR, maps to Informational. AlternatingBackground uses the count
				// before the add: the first row (count 0) is false, the second (count 1) true, the
				// third false again.
				var model = new LogModel {
					Message = log.Description,
					LogDate = log.Occured.ToString("g"),
					AlertStyle = log.Type == LogItemType.Critical ? NSAlertStyle.Critical : log.Type == LogItemType.Warning ? NSAlertStyle.Warning : NSAlertStyle.Informational,
					AlternatingBackground = LogItemsDataSource.Data.Count % 2 == 1
				};
				LogItemsDataSource.Data.Add(model);
				// The whole collection is reloaded on each append rather than one item being
				// inserted.
				MessageList.ReloadData();
			});
		}

        void ConfigureCollectionView() {
			// Items for this view are created as LogItemController under the "LogItem" identifier.
			MessageList.RegisterClassForItem(typeof(LogItemController), "LogItem");
            // Items are 2050 points wide and 33 tall, and the horizontal scroller is hidden below,
            // so long messages run past the visible edge with no horizontal scroller.
            var flowLayout = new LeftFlowLayout(false) {
                ItemSize = new CGSize(2050, 33),
                SectionInset = new NSEdgeInsets(3, 3, 3, 3),
                MinimumInteritemSpacing = 5,
                MinimumLineSpacing = 2
            };

			MessageList.CollectionViewLayout = flowLayout;
			MessageList.EnclosingScrollView.HasHorizontalScroller = false;
            MessageList.WantsLayer = true;

			MessageList.Selectable = true;
			// Single selection only, so at most one row is selected when ShowItem clears it.
			MessageList.AllowsMultipleSelection = false;
			MessageList.Delegate = new LogItemViewDelegate(this);
        }

        /// <summary>
        /// Disposes each outlet that is still set and nulls it, so a second call does nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (MainView != null) {
                MainView.Dispose();
                MainView = null;
            }

            if (MessageList != null) {
                MessageList.Dispose();
                MessageList = null;
            }
        }

    }
}
