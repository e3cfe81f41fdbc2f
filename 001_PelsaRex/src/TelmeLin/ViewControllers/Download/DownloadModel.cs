/*
 * Holds the display state of one download entry for Cocoa bindings. It wraps whichever task
 * objects it was given (download, conversion, merge or completed) and derives status, target file
 * and flags from them in fixed priority orders. Settable properties raise key-value change
 * notifications, often for dependent keys as well, so bound views re-read them. Thumbnails and
 * site icons are loaded from URLs on first read and cached. InExpandedList switches Title, Status
 * and PercentageReady to per-item values. A child array of models serves an array controller
 * through indirect add, insert, remove and set methods.
 */
using System;
using AppKit;
using Foundation;
using VD.Core.Enums;
using VD.Core.Localization;
using VD.Core.Tasks;
using VD.Mac.CollectionViews.Download;
using VD.Mac.TableViews.Download;
using TelmeLin.Common;

namespace TelmeLin.ViewControllers.Download
{
    [Register("DownloadModel")]
    public class DownloadModel : NSObject
    {
        #region Variables

        /// <summary>
        /// The getters below check these four references in different orders. When several are set,
        /// OriginalTask usually decides, but SpecifiedTargetFile prefers the merge task and
        /// IsTaskCompleted prefers the completed task.
        /// </summary>
        public DownloadTask OriginalTask { get; set; }
        public ConversionTask OriginalConversionTask { get; set; }
        public DownloadsMergeTask OriginalMergeTask { get; set; }
        public CompletedTask OriginalCompletedTask { get; set; }

        /// <summary>
        /// Raised by the IsLive setter each time it is set to true, even when it was already true.
        /// </summary>
        public event EventHandler OnLive;
        public DownloadItemController Controller { get; set; }
        public DownloadItemTableController TableController { get; set; }
        public SimpleDownloadItemController SimpleController { get; set; }

        public bool ThumbnailResolvedForConversion { get; set; }

        public string GroupTitle { get; set; }

        /// <summary>
        /// Its setter sends no change notification, so views bound to Title, Status or
        /// PercentageReady pick up the switch only when one of those keys is notified.
        /// </summary>
        public bool InExpandedList { get; set; }

        /// <summary>
        /// These defaults stay in place until the setters replace them; the tooltip strings come
        /// from the localization helper when the model is constructed.
        /// </summary>
        NSImage pauseResumeImage = NSImage.ImageNamed("d_pause_blue");
        string pauseResumeTooltip = LocExtension.GetString("Pause");

        string cancelRemoveTooltip = LocExtension.GetString("Cancel");

        /// <summary>
        /// Notifies Title rather than PlaylistName, because Title returns the playlist name outside
        /// the expanded list.
        /// </summary>
        public string PlaylistName {
            get {
                return playlistName;
            }

            set {
                WillChangeValue("Title");
                playlistName = value;
                DidChangeValue("Title");
            }
        }

        /// <summary>
        /// Priority is merge task, then an empty string when no task is set, then the download or
        /// conversion task, then the completed task's FileName. For example, a model holding only a
        /// completed task returns its FileName, while one holding both a download task and a
        /// completed task also returns the completed task's FileName.
        /// </summary>
        public string SpecifiedTargetFile {
            get {
            
                if (OriginalMergeTask != null)
                    return OriginalMergeTask.SpecifiedTargetFile;
                else if (OriginalTask == null && OriginalConversionTask == null && OriginalCompletedTask == null)
                    return string.Empty;
                else if (OriginalCompletedTask == null)
                    return OriginalTask == null ? OriginalConversionTask.SpecifiedTargetFile : OriginalTask.SpecifiedTargetFile;
                else
                    return OriginalCompletedTask.FileName;
            }
        }

        /// <summary>
        /// Only the first non-null of the download, conversion and merge tasks is checked; a model
        /// holding only a completed task reports false.
        /// </summary>
        public bool IsTaskFailed {
            get {
                if (OriginalTask != null)
                    return OriginalTask.Status == TaskStatus.Failed;
                else if (OriginalConversionTask != null)
                    return OriginalConversionTask.Status == TaskStatus.Failed;
                else
                    return OriginalMergeTask != null && OriginalMergeTask.Status == TaskStatus.Failed;
            }
        }

        /// <summary>
        /// True when there is no download task, so models holding only a conversion, merge or
        /// completed task count as finished.
        /// </summary>
        public bool OnEndingFinished {
            get {
                return this.OriginalTask == null || this.OriginalTask.OnEndingWasRun;
            }
        }

        /// <summary>
        /// Falls back to Completed when none of the three live tasks is set, which covers both a
        /// completed-task model and an empty one.
        /// </summary>
        public TaskStatus OriginalTaskStatus {
            get {
                if (OriginalTask != null)
                {
                    return OriginalTask.Status;
                }
                else if (OriginalConversionTask != null)
                {
                    return OriginalConversionTask.Status;
                }
                else if (OriginalMergeTask != null)
                {
                    return OriginalMergeTask.Status;
                }


                return TaskStatus.Completed;
            }
        }

        NSImage blurredThumbnail;
        /// <summary>
        /// Built from Thumbnail on first request and stored in blurredThumbnail; returns null while
        /// no thumbnail is available.
        /// </summary>
        public NSImage BlurredThumbnail {
            get {
                if (Thumbnail == null)
                    return null;

                if (blurredThumbnail != null)
                    return blurredThumbnail;

                blurredThumbnail = Helper.GetImageBlurred(Thumbnail);

                return blurredThumbnail;
            }
        }

        /// <summary>
        /// A task in the Removed state counts as canceled too.
        /// </summary>
        public bool IsTaskCanceled {
            get {
                if (OriginalTask != null)
                    return OriginalTask.Status == TaskStatus.Canceled || OriginalTask.Status == TaskStatus.Removed;
                else if (OriginalConversionTask != null)
                    return OriginalConversionTask.Status == TaskStatus.Canceled || OriginalConversionTask.Status == TaskStatus.Removed;
                else if (OriginalMergeTask != null)
                    return OriginalMergeTask.Status == TaskStatus.Canceled || OriginalMergeTask.Status == TaskStatus.Removed;
                else
                    return false;
            }
        }

        /// <summary>
        /// A completed-task record makes this true outright; otherwise the first non-null live task
        /// decides.
        /// </summary>
        public bool IsTaskCompleted {
            get {
                if (OriginalCompletedTask != null)
                    return true;

                if (OriginalTask != null)
                    return OriginalTask.Status == TaskStatus.Completed;
                else if (OriginalConversionTask != null)
                    return OriginalConversionTask.Status == TaskStatus.Completed;
                else if (OriginalMergeTask != null)
                    return OriginalMergeTask.Status == TaskStatus.Completed;
                else
                    return false;
            }
        }

        /// <summary>
        /// Download and merge tasks count eight states as active. A conversion task counts only
        /// Downloading, Seeding, Ready and Active, so a conversion that is Processing or Verifying
        /// reports false.
        /// </summary>
        public bool IsTaskActive {
            get {
                if (OriginalTask != null)
                    return OriginalTask.Status == TaskStatus.Ready
                        || OriginalTask.Status == TaskStatus.Downloading
                        || OriginalTask.Status == TaskStatus.Seeding
                        || OriginalTask.Status == TaskStatus.Processing
                        || OriginalTask.Status == TaskStatus.Active
                        || OriginalTask.Status == TaskStatus.WaitingForConnection
                        || OriginalTask.Status == TaskStatus.WaitingOthers
                        || OriginalTask.Status == TaskStatus.Verifying;
                else if (OriginalConversionTask != null)
                    return OriginalConversionTask.Status == TaskStatus.Downloading
                        || OriginalConversionTask.Status == TaskStatus.Seeding
                        || OriginalConversionTask.Status == TaskStatus.Ready
                        || OriginalConversionTask.Status == TaskStatus.Active;
                else if (OriginalMergeTask != null)
                    return OriginalMergeTask.Status == TaskStatus.Ready
                        || OriginalMergeTask.Status == TaskStatus.Downloading
                        || OriginalMergeTask.Status == TaskStatus.Seeding
                        || OriginalMergeTask.Status == TaskStatus.Processing
                        || OriginalMergeTask.Status == TaskStatus.Active
                        || OriginalMergeTask.Status == TaskStatus.WaitingForConnection
                        || OriginalMergeTask.Status == TaskStatus.WaitingOthers
                        || OriginalMergeTask.Status == TaskStatus.Verifying;
                else
                    return false;
            }
        }

        /// <summary>
        /// Counts the children plus the master itself: 3 children give 4, while a task with no
        /// children gives 0, not 1. The setter ignores its value and only fires notifications so
        /// bindings re-read the computed count.
        /// </summary>
        [Export ("DownloadChildrenCount")]
        public int DownloadChildrenCount {
            get {
                return OriginalTask != null && OriginalTask.Children != null && OriginalTask.Children.Count > 0 ? OriginalTask.Children.Count + 1 : 0;
            }

            set {
                WillChangeValue("DownloadChildrenCount");
                DidChangeValue("DownloadChildrenCount");
            }
        }

        /// <summary>
        /// A download task with at least one child is treated as a group master.
        /// </summary>
        [Export ("IsMasterDownloadTask")]
        public bool IsMasterDownloadTask {
			get {
                return OriginalTask != null && OriginalTask.Children != null && OriginalTask.Children.Count > 0;
			}
		}

        /// <summary>
        /// The group cover is visible only for a master shown in the collapsed list.
        /// </summary>
        [Export ("HideGroupCover")]
        public bool HideGroupCover {
			get {
                return !IsMasterDownloadTask || InExpandedList;
			}
		}

        /// <summary>
        /// Hidden for a master in the collapsed list; this also decides whether the Duration and
        /// DurationFormatted setters ask the controller to resize.
        /// </summary>
        [Export ("HideDuration")]
        public bool HideDuration {
            get {
                return IsMasterDownloadTask && !InExpandedList;
            }
        }

        /// <summary>
        /// Call this after a task's children change. Both keys are computed, so observers learn of
        /// the change only from these notifications. HideDuration and DownloadChildrenCount are not
        /// notified here.
        /// </summary>
        public void UpdateMasterTask()
        {
            WillChangeValue("IsMasterDownloadTask");
            DidChangeValue("IsMasterDownloadTask");

            WillChangeValue("HideGroupCover");
            DidChangeValue("HideGroupCover");
        }

        [Export("PauseResumeImage")]
        public NSImage PauseResumeImage {
            get {
                return pauseResumeImage;
            }

            set {
                WillChangeValue("PauseResumeImage");
                pauseResumeImage = value;
                DidChangeValue("PauseResumeImage");
            }
        }

        [Export("PauseResumeTooltip")]
        public string PauseResumeTooltip {
            get {
                return pauseResumeTooltip;
            }

            set {
                WillChangeValue("PauseResumeTooltip");
                pauseResumeTooltip = value;
                DidChangeValue("PauseResumeTooltip");
            }
        }

        [Export("CancelRemoveTooltip")]
        public string CancelRemoveTooltip {
            get {
                return cancelRemoveTooltip;
            }

            set {
                WillChangeValue("CancelRemoveTooltip");
                cancelRemoveTooltip = value;
                DidChangeValue("CancelRemoveTooltip");
            }
        }

        /// <summary>
        /// Used by the IsLive getter only when there is no download task, but the setter always
        /// writes it. NotIsLive always negates this field, even when IsLive reads the download
        /// task's flag.
        /// </summary>
        bool isLive;
        [Export("IsLive")]
        public bool IsLive {
            get {
                if (OriginalTask != null)
                    return OriginalTask.IsLive;

                return isLive;
            }

            // NotIsLive is notified together with IsLive because both come from the same field.
            set {
                WillChangeValue("IsLive");
                WillChangeValue("NotIsLive");
                isLive = value;
                DidChangeValue("IsLive");
                DidChangeValue("NotIsLive");

                if (isLive)
                    OnLive?.Invoke(this, new EventArgs());
            }
        }

        [Export("NotIsLive")]
        public bool NotIsLive {
            get {
                return !isLive;
            }
        }

        /// <summary>
        /// Fetched from siteIconUrl on first read and cached; a null or empty URL returns null and
        /// caches nothing.
        /// </summary>
        NSImage siteIcon;
        [Export ("Icon")]
        public NSImage Icon {
            get {
                if (siteIcon != null)
                    return siteIcon;

                if (string.IsNullOrEmpty(siteIconUrl))
                    return null;

                siteIcon = Helper.GetImageFromUrl(siteIconUrl);

                return siteIcon;
            }
        }	

        string siteIconUrl;
        [Export("SiteIconUrl")]
        public string SiteIconUrl {
            get {
                return siteIconUrl;
            }

            // Icon is notified too because it is derived from this URL.
            set {
                WillChangeValue("SiteIconUrl");
                WillChangeValue("Icon");
                siteIconUrl = value;
                DidChangeValue("SiteIconUrl");
                DidChangeValue("Icon");
            }
        }

        /// <summary>
        /// Group-level progress, which PercentageReady returns outside the expanded list.
        /// </summary>
        int percentageReady;
        /// <summary>
        /// Always formats the group value, even in the expanded list; 42 gives "42%".
        /// </summary>
        [Export("PercentageReadyFormatted")]
        public string PercentageReadyFormatted {
            get {
                return percentageReady + "%";
            }
        }

        int duration;
        [Export("Duration")]
        public int Duration {
            get {
                return duration;
            }

            // DurationFormatted is notified as well because, without a preset string, it is
            // computed from this value. The controller resizes the duration field only when the
            // duration is visible.
            set {
                WillChangeValue("Duration");
                WillChangeValue("DurationFormatted");
                duration = value;
                DidChangeValue("Duration");
                DidChangeValue("DurationFormatted");

                if (!HideDuration && Controller != null)
                {
                    Controller.SetDurationSize();
                }
			}
		}

        string durationFormatted;
        [Export("DurationFormatted")]
        public string DurationFormatted {
			// A non-empty preset string takes precedence; otherwise the Duration value goes
			// through the shared converter.
			get {
                if (!string.IsNullOrEmpty(durationFormatted))
                    return durationFormatted;

                return VD.Core.Common.Converters.ConvertDuration(duration);
            }

            set {
                WillChangeValue("DurationFormatted");
                durationFormatted = value;
                DidChangeValue("DurationFormatted");

                if (!HideDuration && Controller != null)
                    Controller.SetDurationSize();
            }
        }

        /// <summary>
        /// Per-item progress, which PercentageReady returns in the expanded list, so its setter
        /// also notifies PercentageReady.
        /// </summary>
        int personalPercentageReady;
        [Export("PersonalPercentageReady")]
        public int PersonalPercentageReady {
            get {
                return personalPercentageReady;
            }

            set {
                WillChangeValue("PersonalPercentageReady");
                WillChangeValue("PersonalPercentageReadyFormatted");
                WillChangeValue("PercentageReady");
                personalPercentageReady = value;
                DidChangeValue("PersonalPercentageReady");
                DidChangeValue("PersonalPercentageReadyFormatted");
                DidChangeValue("PercentageReady");
            }
        }

        [Export("PersonalPercentageReadyFormatted")]
        public string PersonalPercentageReadyFormatted {
            get {
                return PersonalPercentageReady + "%";
            }
        }

        [Export("PercentageReady")]
        public int PercentageReady {
            get {
                return InExpandedList ? personalPercentageReady : percentageReady;
            }

            // Always writes the group value, even while the getter returns the per-item value
            // because InExpandedList is set.
            set {
                WillChangeValue("PercentageReady");
                WillChangeValue("PercentageReadyFormatted");
                percentageReady = value;
                DidChangeValue("PercentageReady");
                DidChangeValue("PercentageReadyFormatted");
            }
        }

        long expectedFileSize;
        [Export("FileSize")]
        public long FileSize {
            get {
                return expectedFileSize;
            }

            set {
                WillChangeValue("FileSize");
                WillChangeValue("FileSizeFormatted");
                expectedFileSize = value;
                DidChangeValue("FileSize");
                DidChangeValue("FileSizeFormatted");
            }
        }

        /// <summary>
        /// Formatted again from the stored size on every read, so FileSize's setter notifies this
        /// key too.
        /// </summary>
        [Export("FileSizeFormatted")]
        public string FileSizeFormatted {
            get {
                return VD.Core.Common.Converters.ConvertFileSize(expectedFileSize);
            }
        }

        string title;
        [Export("Title")]
        public string Title {
            // In the collapsed list a non-empty playlist name replaces the title: PlaylistName
            // "Mix" with title "Song" shows "Mix", and the expanded list shows "Song".
            get {
                if (!string.IsNullOrEmpty(PlaylistName) && !InExpandedList)
                    return PlaylistName;

                return title;
            }

            set {
                WillChangeValue("Title");
                title = value;
                DidChangeValue("Title");
            }
        }

        string thumbnailUrl;
        [Export("ThumbnailUrl")]
        public string ThumbnailUrl {
            get {
                return thumbnailUrl;
            }

            // Thumbnail is notified too; its getter fetches from this URL only when no image is
            // stored yet.
            set {
                WillChangeValue("ThumbnailUrl");
                WillChangeValue("Thumbnail");
                thumbnailUrl = value;
                DidChangeValue("ThumbnailUrl");
                DidChangeValue("Thumbnail");
            }
        }

        NSImage thumbnail;
        [Export("Thumbnail")]
        public NSImage Thumbnail {
            // An image assigned through the setter takes precedence; otherwise the image is loaded
            // from thumbnailUrl on first read and cached.
            get {
                if (thumbnail != null)
                    return thumbnail;

                if (string.IsNullOrEmpty(thumbnailUrl))
                    return null;

                thumbnail = Helper.GetImageFromUrl(thumbnailUrl);

                return thumbnail;
            }

            set {
                WillChangeValue("Thumbnail");
                thumbnail = value;
                DidChangeValue("Thumbnail");
            }
        }

        string status;
        [Export("Status")]
        public string Status {
            get {
                // In the expanded list this returns personalStatus, which is why the
                // PersonalStatus setter also notifies Status.
                return InExpandedList ? personalStatus : status;
            }

            set {
                WillChangeValue("Status");
                status = value;
                DidChangeValue("Status");
            }
        }

        string personalStatus;
        [Export("PersonalStatus")]
        public string PersonalStatus {
            get {
                return personalStatus;
            }

            set {
                WillChangeValue("PersonalStatus");
                WillChangeValue("Status");
                personalStatus = value;
                DidChangeValue("PersonalStatus");
                DidChangeValue("Status");
            }
        }

        string playlistName;

        /// <summary>
        /// TaskOngoing is its negation, so the setter notifies both keys together.
        /// </summary>
        bool taskEnded;
        [Export("TaskEnded")]
        public bool TaskEnded {
			get {
                return taskEnded;
			}

			set {
				WillChangeValue("TaskEnded");
                WillChangeValue("TaskOngoing");
                taskEnded = value;
                DidChangeValue("TaskEnded");
                DidChangeValue("TaskOngoing");
            }
		}

        [Export("TaskOngoing")]
        public bool TaskOngoing {
			get {
                return !TaskEnded;
			}
		}

        /// <summary>
        /// Takes the local time at the moment the model is created.
        /// </summary>
        public DateTime TaskDateTime { get; set; } = DateTime.Now;
        #endregion

        #region Child Models

        /// <summary>
        /// Child models shown through the downloadModelArray key; SetDownloads can replace this
        /// instance entirely.
        /// </summary>
        NSMutableArray tasks = new NSMutableArray();

        [Export("downloadModelArray")]
        public NSArray Tasks {
            get {
                return tasks;
            }
        }

        /// <summary>
        /// Not notified on its own; the mutators below announce changes only under
        /// downloadModelArray.
        /// </summary>
        [Export("NumberOfTasks")]
        public nint NumberOfTasks {
            get {
                return (nint)tasks.Count;
            }
        }

        /// <summary>
        /// Array controller indirect insert
        /// </summary>
        /// <param name="download">Download.</param>
        [Export("addObject:")]
        public void AddDownload(DownloadModel download)
        {
            // Bracketing the change with notifications on the array key makes the bound array
            // controller refresh.
            WillChangeValue("downloadModelArray");
            tasks.Add(download);
            DidChangeValue("downloadModelArray");
        }

        /// <summary>
        /// Array controller indirect insert
        /// </summary>
        /// <param name="download">Download.</param>
        [Export ("insertObject:inDownloadModelArrayAtIndex:")]
        public void InsertDownload(DownloadModel download, nint index)
        {
            // The index must lie between 0 and the current count for the native insert to succeed.
            WillChangeValue("downloadModelArray");
            tasks.Insert(download, index);
            DidChangeValue("downloadModelArray");
        }

        /// <summary>
        /// Array controller indirect remove
        /// </summary>
        [Export ("removeObjectFromDownloadModelArrayAtIndex:")]
        public void RemoveDownload(nint index)
        {
            WillChangeValue("downloadModelArray");
            // Removes the child at the given position, not a matching object.
            tasks.RemoveObject(index);
            DidChangeValue("downloadModelArray");
        }

        /// <summary>
        /// Array controller indirect set.
        /// </summary>
        /// <param name="array">Collection.</param>
        [Export("setDownloadModelArray:")]
        public void SetDownloads(NSMutableArray array)
        {
            WillChangeValue("downloadModelArray");
            // Keeps the passed array itself, so later changes the caller makes to it appear here
            // as well.
            tasks = array;
            DidChangeValue("downloadModelArray");
        }

        #endregion
    }
}
