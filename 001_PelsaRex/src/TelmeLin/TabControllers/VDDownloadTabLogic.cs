/*
 * Runs the downloads tab of a macOS window. It turns core tasks (downloads, conversions, merges)
 * and saved completed entries into DownloadModel rows, and feeds them to four collection views
 * through two data sources. Every top-level row is kept in unfilteredData; FilterDownloads passes
 * a copy through the type filter and Sort into the visible source. ExpandGroup switches to a
 * second source that pages a group's child tasks in twenty at a time as the user scrolls.
 * Task-manager events add and remove rows, and per-task handlers keep each row's status, size and
 * progress current. A polling clipboard check resolves copied links into a readable title in the
 * URL box, keeps the real address in shadow fields for the download and play buttons, and routes
 * menu actions through AllDownloadsSelected.
 */
using System;
using AppKit;
using Foundation;
using System.Collections.Generic;
using System.Linq;
using VD.Core.Localization;
using System.Collections.ObjectModel;
using VD.Core.Tasks;
using System.Threading.Tasks;
using VD.Core.Video;
using VD.Core.TalviNia;
using VD.Core.Common;
using VD.Core.Enums;
using TelmeLin.ViewControllers.Download;
using System.Collections.Specialized;
using VD.Core.ErrorManagement;
using VD.Mac.TableViews.Download;
using VD.Mac.CollectionViews.Download;
using VD.Core.Clipboard;
using VD.Core.Settings;
using VD.Core.Video.Resolvers;
using VD.Core.Models;
using CoreGraphics;
using AVFoundation;
using System.IO;
using System.Net;
using System.Diagnostics;
using ObjCRuntime;
using TelmeLin.Common;
using VD.Core.Helpers;
using Task = System.Threading.Tasks.Task;

namespace TelmeLin.TabControllers
{
	/// <summary>
	/// Owns the rows, filters, selection and clipboard state of the downloads tab. It is built once
	/// per main controller and subscribes to the task manager and the completed-operations loader
	/// for the life of the object.
	/// </summary>
	public class VDDownloadTabLogic
	{
		#region Private fields
		/// <summary>
		/// Every top-level row, whatever the current filter: live tasks, conversion and merge
		/// tasks, and completed entries loaded from history. Child tasks of a group never enter
		/// this list; FilterDownloads always starts from it when the tab is not expanded.
		/// </summary>
		List<DownloadModel> unfilteredData = new List<DownloadModel>();
		/// <summary>
		/// Rows loaded so far for the expanded group, the group row included. It grows page by page
		/// and is the filter source while the tab is expanded.
		/// </summary>
		List<DownloadModel> unfilteredDataExpanded = new List<DownloadModel>();
		/// <summary>
		/// The filter that was active when a group was expanded, so GoBack can restore it.
		/// </summary>
		DownloadFilter currentMainFilter;
		/// <summary>
		/// Pasteboard change count seen at the last check; the timer procedure returns early while
		/// the pasteboard still reports this value.
		/// </summary>
		nint clipboardChangeCount = 0;
		/// <summary>
		/// shadowUrl holds the real address behind the readable title shown in the URL box, and
		/// shadowTitle holds that title, so a button press can tell whether the box still shows it.
		/// The playlist pair is filled only for links that are both a video and a playlist.
		/// </summary>
		string shadowUrl = string.Empty, shadowTitle = string.Empty, shadowPlaylistUrl = string.Empty, shadowPlaylistTitle = string.Empty;
		VDMainController mainController;
		/// <summary>
		/// Index of the next child of ExpandedGroup to page in; reset to zero by ExpandGroup and
		/// advanced once per loaded child.
		/// </summary>
		int currentIndex;
		PclTimer clipboardTimer;
		NSTextField DownloadUrl;
		/// <summary>
		/// Last vertical scroller position of the expanded tiles and table views, used to load a
		/// new page only when the scroller first crosses the bottom threshold.
		/// </summary>
		float lastExpandedScrollPosition;
		float lastExpandedScrollPositionTable;
		#endregion

		#region Public properties

		/// <summary>
		/// Feeds the main tiles and table views; its Data list is replaced, not edited in place,
		/// each time Sort runs.
		/// </summary>
		public DownloadDataSource DownloadDatasource { get; set; }
		/// <summary>
		/// Feeds the expanded-group tiles and table views.
		/// </summary>
		public DownloadDataSource SimpleDownloadDatasource { get; set; }
		/// <summary>
		/// The group whose children are shown in the expanded views, or null when the tab is
		/// showing the main list.
		/// </summary>
		public DownloadModel ExpandedGroup { get; private set; }
		/// <summary>
		/// The group that was open before GoBack, kept so GoForward can show it again without the
		/// user picking it.
		/// </summary>
		DownloadModel PreviousExpandedGroup { get; set; }
		/// <summary>
		/// Single item that per-item actions such as play, share and menu validation read.
		/// </summary>
		public DownloadModel DownloadSelected;
		/// <summary>
		/// Every selected row. Its CollectionChanged handler pushes the selection onto the visible
		/// item controllers, and the menu actions loop over it.
		/// </summary>
		public ObservableCollection<DownloadModel> AllDownloadsSelected {get;set;} = new ObservableCollection<DownloadModel>();
		public NSCollectionView DownloadList { get; private set; }
		public NSCollectionView DownloadListTable { get; private set; }
		public NSCollectionView SimpleDownloadList { get; private set; }
		public NSCollectionView SimpleDownloadTable { get; private set; }
		#endregion

		/// <summary>
		/// The order here matters: the views are configured before the data sources are built on
		/// them, and the data sources must exist before ClipboardTimerProcedure reads
		/// DownloadDatasource.Data. SetStatusBar runs first with no data source yet, so it reports
		/// zero items.
		/// </summary>
		public VDDownloadTabLogic(VDMainController controller, NSTextField urlTextBox, NSCollectionView tilesList, NSCollectionView tableList, NSCollectionView simpleList, NSCollectionView simpleTable)
		{
			mainController = controller;
			DownloadUrl = urlTextBox;
			DownloadList = tilesList;
			DownloadListTable = tableList;
			SimpleDownloadList = simpleList;
			SimpleDownloadTable = simpleTable;
			SetStatusBar();

			ConfigureCollectionView(DownloadList);
			ConfigureCollectionViewTable(DownloadListTable);
			ConfigureCollectionView(SimpleDownloadList);
			ConfigureCollectionViewTable(SimpleDownloadTable);

			DownloadDatasource = new DownloadDataSource(DownloadList, DownloadListTable, null, null);
			SimpleDownloadDatasource = new DownloadDataSource(null, null, SimpleDownloadList, SimpleDownloadTable);

			TaskManager.Instance.TaskListChanged += OnTaskListChanged;

			// Checks the current clipboard at once, ignoring the change count; InitClipboardTimer
			// then records the current count, so the timer reacts only to later copies.
			ClipboardTimerProcedure(true);
			InitClipboardTimer();

			// History is loaded only when finished downloads are kept across restarts. The handler
			// is attached before the load starts, so it runs even if the load finishes right away.
			if (!ApplicationSettings.Instance.ClearFinishedDownloadsOnRestart)
			{
				CompletedOperationsManager.Instance.OnLoadCompleted += delegate {
					LoadCompletedOperations();
					mainController.EmptyMessage.Hidden = (unfilteredData.Count > 0);
					mainController.NotifyDownloadItems(unfilteredData.Count);
				};
				CompletedOperationsManager.Instance.LoadCompletedOperations();

			}
			// Sets the empty message and item count at once; when history loads later, the handler
			// above sets them again.
			mainController.EmptyMessage.Hidden = (unfilteredData.Count > 0);
			mainController.NotifyDownloadItems(unfilteredData.Count);
			AllDownloadsSelected.CollectionChanged += AllDownloadsSelected_CollectionChanged;
		}
		#region Methods


		#region Toolbar
		/// <summary>
		/// Cancels whatever is still downloading or converting, then wipes the visible list, the
		/// row list and the saved history. Cancel failures are swallowed one task at a time, so a
		/// failing task does not stop the loop. The lists are cleared only while the main list is
		/// showing.
		/// </summary>
		public void ClearDownloads()
		{
			foreach (DownloadModel download in unfilteredData)
			{
				if (download.OriginalTask != null)
				{
					try
					{
						if (download.OriginalTask.Status == VD.Core.Enums.TaskStatus.Downloading)
                            download.OriginalTask.Cancel();

						// A group's children are cancelled one by one, each in its own try, so one
						// failing child does not stop the rest.
						if (download.IsMasterDownloadTask && download.DownloadChildrenCount > 0)
						{
							foreach (VD.Core.Tasks.DownloadTask t in download.OriginalTask.Children)
							{
								try
								{
									if (t.Status == VD.Core.Enums.TaskStatus.Downloading)
										t.Cancel();
								}
								catch (Exception)
								{ }
							}
						}
					}
					catch (Exception)
					{ }	
				}
				else if (download.OriginalConversionTask != null)
				{
					try
					{
						if (download.OriginalConversionTask.Status == VD.Core.Enums.TaskStatus.Converting)
							download.OriginalConversionTask.Cancel();
					}
					catch (Exception)
					{ }
				}
			}
			if (!mainController.DownloadExpanded)
			{
				DownloadDatasource.Data.Clear();
				unfilteredData.Clear();
				DownloadList.ReloadData();
				DownloadListTable.ReloadData();
			}
			CompletedOperationsManager.Instance.CompletedOperations.Clear();
			CompletedOperationsManager.Instance.Save();
			mainController.EmptyMessage.Hidden = false;
			mainController.NotifyDownloadItems(0);
			SetStatusBar();
		}
		/// <summary>
		/// Leaves the expanded view for the main list, the reverse of ExpandGroup.
		/// </summary>
		public void GoBack()
		{
			AllDownloadsSelected.Clear();
			DownloadSelected = null;
			mainController.ToggleDownloadSimpleView(false);
			mainController.ToggleDownloadBackButton(false);
			mainController.ToggleDownloadForwardButton(true);
			// Resets the child count on the group being left, or on the remembered one if no group
			// is open, so the row counts its children again.
			if (ExpandedGroup != null)
				ExpandedGroup.DownloadChildrenCount = 0;
			else if (PreviousExpandedGroup != null)
				PreviousExpandedGroup.DownloadChildrenCount = 0;
			
			// Remembers the group for GoForward before ExpandedGroup is cleared.
			PreviousExpandedGroup = ExpandedGroup;
			DownloadModel original = DownloadDatasource.Data.FirstOrDefault(t => t == ExpandedGroup);
			if (original != null)
				original.InExpandedList = false;
			
			ExpandedGroup = null;

			// Restores the filter that was recorded when the group was expanded; with no matching
			// case, nothing is set.
			switch (currentMainFilter)
			{
				case DownloadFilter.All:
					mainController.SetDownloadsFilterToAll();
					break;
				case DownloadFilter.Active:
					mainController.SetDownloadsFilterToActive();
					break;
				case DownloadFilter.Failed:
					mainController.SetDownloadsFilterToFailed();
					break;
				case DownloadFilter.Canceled:
					mainController.SetDownloadsFilterToCanceled();
					break;
				case DownloadFilter.Completed:
					mainController.SetDownloadsFilterToCompleted();
					break;
			}
		}
		/// <summary>
		/// Returns to the last expanded group. It reuses the rows already in the simple data source
		/// rather than paging them in again, and always shows them unfiltered.
		/// </summary>
		public void GoForward()
		{
			AllDownloadsSelected.Clear();
			DownloadSelected = null;
			mainController.ToggleDownloadSimpleView(true);
			mainController.ToggleDownloadBackButton(true);
			mainController.ToggleDownloadForwardButton(false);
			if (PreviousExpandedGroup != null)
				ExpandedGroup = PreviousExpandedGroup;
			DownloadModel original = DownloadDatasource.Data.FirstOrDefault(t => t == ExpandedGroup);
			if (original != null)
				original.InExpandedList = true;
			mainController.SetDownloadsFilterToAll();
		}
		/// <summary>
		/// Opens a group download in the expanded view. Rows that are not a master task are
		/// ignored. The header is filled on the calling thread, the rows are built on a worker
		/// thread, and the views reload on the main thread.
		/// </summary>
		public void ExpandGroup(DownloadModel group)
		{
			if (!group.IsMasterDownloadTask)
				return;

			// Records the current main filter for GoBack, with Active taking precedence, then
			// Failed, Canceled and Completed. When none of the four flags is set, the field keeps
			// its previous value, which starts as All.
			if (mainController.IncludeActiveInDownloads)
				currentMainFilter = DownloadFilter.Active;
			else if (mainController.IncludeFailedInDownloads)
				currentMainFilter = DownloadFilter.Failed;
			else if (mainController.IncludeCanceledInDownloads)
				currentMainFilter = DownloadFilter.Canceled;
			else if (mainController.IncludeCompletedInDownloads)
				currentMainFilter = DownloadFilter.Completed;

			mainController.ExpandedDownloadTitle.StringValue = group.Title;
			mainController.ExpandedDownloadThumbnail.Image = group.Thumbnail;
			// The size label counts the group's own task plus its children: a group with 9
			// children shows 10.
			mainController.ExpandedDownloadSize.StringValue = (group.OriginalTask.Children.Count + 1).ToString();
			mainController.ExpandedDownloadProgress.DoubleValue = group.PercentageReady;
			mainController.ExpandedDownloadStatus.StringValue = group.Status;
			mainController.ToggleDownloadSimpleView(true);
			AllDownloadsSelected.Clear();
			DownloadSelected = null;
			ExpandedGroup = group;
			// Restarting at zero makes LoadDownloadsInExpandedView page from the first child.
			currentIndex = 0;
			mainController.SetStatusActivity(0, true);
			Task.Run(() => 
			{ 
				try
				{
					// The group row goes first in the simple list, followed by the first page of
					// children.
					SimpleDownloadDatasource.Data.Clear();
					group.InExpandedList = true;
					SimpleDownloadDatasource.Data.Add(group);
					group.Status = group.Status;
					unfilteredDataExpanded.Clear();

					LoadDownloadsInExpandedView();
					mainController.BeginInvokeOnMainThread(() => 
					{
						mainController.ToggleDownloadBackButton(true);
						mainController.ToggleDownloadForwardButton(false);
						mainController.SetDownloadsFilterToAll();
						SimpleDownloadList.ReloadData();
						SimpleDownloadTable.ReloadData();
						mainController.SetStatusActivity(0, false);
					});
				}
				catch  {}
			});
		}

		/// <summary>
		/// Appends the next page of at most 20 children of the expanded group to the simple data
		/// source. With 45 children, the calls load 0 to 19, 20 to 39, then 40 to 44; a fourth call
		/// returns at once because currentIndex equals the count. It does nothing when no group or
		/// child list is present.
		/// </summary>
		void LoadDownloadsInExpandedView()
		{
			if (ExpandedGroup == null || ExpandedGroup.OriginalTask == null || ExpandedGroup.OriginalTask.Children == null)
				return;
			int currentLowerBound = currentIndex;
			if (currentLowerBound >= ExpandedGroup.OriginalTask.Children.Count)
				return;
			
			int currentUpperBound = currentLowerBound + 20;
			for (int i= currentLowerBound; i< currentUpperBound; i++)
			{
				if (i >= ExpandedGroup.OriginalTask.Children.Count)
					break;
				VD.Core.Tasks.DownloadTask dt = ExpandedGroup.OriginalTask.Children[i];
				// Each child gets a new model with its own event handlers; InExpandedList marks it
				// as a row of the expanded view.
				DownloadModel download = GetDownloadModelFromCoreTask(dt);
				download.InExpandedList = true;
				SimpleDownloadDatasource.Data.Add(download);
				currentIndex++;
			}
			// This appends the rows of the simple data list that unfilteredDataExpanded does not
			// hold yet, including the group row itself, so a later page adds only its new rows.
			unfilteredDataExpanded.AddRange(SimpleDownloadDatasource.Data.Except(unfilteredDataExpanded).ToList());
		}

		/// <summary>
		/// Syncs the Selected flag of each realized item controller with AllDownloadsSelected,
		/// using reference equality. Only the main view of the current mode (tiles or table) is
		/// updated; the expanded views are left untouched. Items that are not realized come back as
		/// null, fail the cast and are skipped.
		/// </summary>
		void AllDownloadsSelected_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			nint qty = 0;
			if (ApplicationSettings.Instance.ViewModeDownload == VD.Core.Enums.ExplorerMode.Tiles)
			{
				qty = DownloadList.GetNumberOfItems(0);
				for (int i = 0; i < qty; i++)
				{
					NSCollectionViewItem item = DownloadList.ItemAtIndex(i);
					DownloadItemController ctrl = item as DownloadItemController;
					if (ctrl != null)
					{
						DownloadModel model = AllDownloadsSelected.FirstOrDefault(r => r == ctrl.Download);
						ctrl.Selected = (model != null);
					}
				}
			}
			else 
			{
				qty = DownloadListTable.GetNumberOfItems(0);
				for (int i = 0; i < qty; i++)
				{
					NSCollectionViewItem item = DownloadListTable.ItemAtIndex(i);
					DownloadItemTableController ctrl = item as DownloadItemTableController;
					if (ctrl != null)
					{
						DownloadModel mdl = AllDownloadsSelected.FirstOrDefault(r => r == ctrl.Download);
						ctrl.Selected = (mdl != null);
					}
				}
			}
		}

		/// <summary>
		/// Resizes every realized table item to the given width minus 20; for a width of 800 each
		/// item gets 780.
		/// </summary>
		public void ResizeTableLayout(nfloat w)
		{
			nint qty = DownloadListTable.GetNumberOfItems(0);
			for (int i = 0; i < qty; i++)
			{
				NSCollectionViewItem item = DownloadListTable.ItemAtIndex(i);
				DownloadItemTableController ctrl = item as DownloadItemTableController;
				if (ctrl != null)
					ctrl.Resize(w - 20);
			}
		}

		/// <summary>
		/// Same resize for the expanded tiles view, also 20 less than the given width.
		/// </summary>
		public void ResizeSimpleLayout(nfloat w)
		{
			nint qty = SimpleDownloadList.GetNumberOfItems(0);
			for (int i = 0; i < qty; i++)
			{
				NSCollectionViewItem item = SimpleDownloadList.ItemAtIndex(i);
				SimpleDownloadItemController ctrl = item as SimpleDownloadItemController;
				if (ctrl != null)
					ctrl.Resize(w - 20);
			}
		}
		#endregion
		#region Filtering
		/// <summary>
		/// Installs a filtered list into the data source of the current view, unless it is already
		/// that exact list object. Selection is cleared first because the rows it pointed at may no
		/// longer be shown. Sort then replaces the installed list with an ordered copy and reloads.
		/// </summary>
		void ReloadListDatasource(List<DownloadModel> data)
		{
			if (mainController.DownloadExpanded)
			{
				if (SimpleDownloadDatasource.Data == data)
					return;
				AllDownloadsSelected.Clear();
				DownloadSelected = null;
				SimpleDownloadDatasource.Data.Clear();
				SimpleDownloadDatasource.Data = data;
				Sort(ApplicationSettings.Instance.DownloadSortOption.ToSortOption());
			}
			else
			{
				if (DownloadDatasource.Data == data)
					return;
				AllDownloadsSelected.Clear();
				DownloadSelected = null;
				DownloadDatasource.Data.Clear();
				DownloadDatasource.Data = data;
				Sort(ApplicationSettings.Instance.DownloadSortOption.ToSortOption());
			}
		}
		/// <summary>
		/// Rebuilds the visible list from the unfiltered rows of the current view. The source is a
		/// fresh copy, so ReloadListDatasource always sees a new list and never takes its early
		/// return from this path.
		/// </summary>
		public void FilterDownloads()
		{
			List<DownloadModel> source = new List<DownloadModel>();
			if (mainController.DownloadExpanded)
				source.AddRange(unfilteredDataExpanded);
			else
				source.AddRange(unfilteredData);
			
			List<DownloadModel> filteredByType = GetListFilteredByType(source);

			ReloadListDatasource(filteredByType);
		}
		/// <summary>
		/// Applies one status filter, checked in the order Active, Completed, Canceled, Failed.
		/// With no flag set, the input is returned unchanged, which shows all rows.
		/// </summary>
		List<DownloadModel> GetListFilteredByType(List<DownloadModel> inputList)
		{
			List<DownloadModel> list = inputList;
			if (mainController.IncludeActiveInDownloads)
				list = list.Where (t => t.IsTaskActive).ToList();
			else if (mainController.IncludeCompletedInDownloads)
				list = list.Where (t => t.IsTaskCompleted).ToList();
			else if (mainController.IncludeCanceledInDownloads)
				list = list.Where (t => t.IsTaskCanceled).ToList();
			else if (mainController.IncludeFailedInDownloads)
				list = list.Where (t => t.IsTaskFailed).ToList();
			
			return list;
		}
		/// <summary>
		/// Sorts copies of both data sources by title or task date and reloads all four views. Both
		/// lists are sorted even though only one is showing, so switching views keeps the order. An
		/// option not matched by the switch keeps the current order but still reloads.
		/// </summary>
		public void Sort(VD.Core.Enums.SortOption option)
		{
			List<DownloadModel> list = new List<DownloadModel>(DownloadDatasource.Data);
			List<DownloadModel> simpleList = new List<DownloadModel>(SimpleDownloadDatasource.Data);
			switch (option)
			{
				case VD.Core.Enums.SortOption.TitleAscendant:
					list = list.OrderBy(s => s.Title).ToList();
					simpleList = simpleList.OrderBy(s => s.Title).ToList();
					break;
				case VD.Core.Enums.SortOption.TitleDescendant:
					list = list.OrderByDescending(s => s.Title).ToList();
					simpleList = simpleList.OrderByDescending(s => s.Title).ToList();
					break;
				case VD.Core.Enums.SortOption.DateAscendant:
					list = list.OrderBy(s => s.TaskDateTime).ToList();
					simpleList = simpleList.OrderBy(s => s.TaskDateTime).ToList();
					break;
				case VD.Core.Enums.SortOption.DateDescendant:
					list = list.OrderByDescending(s => s.TaskDateTime).ToList();
					simpleList = simpleList.OrderByDescending(s => s.TaskDateTime).ToList();
					break;
			}

			DownloadDatasource.Data = list;

			DownloadList.ReloadData();
			DownloadListTable.ReloadData();

			SimpleDownloadDatasource.Data = simpleList;

			SimpleDownloadList.ReloadData();
			SimpleDownloadTable.ReloadData();
			SetStatusBar();
		}

		/// <summary>
		/// Clears the Selected flag on every realized item of the main tiles view without touching
		/// AllDownloadsSelected.
		/// </summary>
		public void DeselectAllInTiles()
		{
			nint qty = DownloadList.GetNumberOfItems(0);
			for (int i = 0; i < qty; i++)
			{
				NSCollectionViewItem item = DownloadList.ItemAtIndex(i);
				DownloadItemController ctrl = item as DownloadItemController;
				if (ctrl != null)
					ctrl.Selected = false;
			}
		}

		public void DeselectAllInTable()
		{
			nint qty = DownloadListTable.GetNumberOfItems(0);
			for (int i = 0; i < qty; i++)
			{
				NSCollectionViewItem item = DownloadListTable.ItemAtIndex(i);
				DownloadItemTableController ctrl = item as DownloadItemTableController;
				if (ctrl != null)
					ctrl.Selected = false;
			}
		}

		public void DeselectAllInSimple()
		{
			nint qty = SimpleDownloadList.GetNumberOfItems(0);
			for (int i = 0; i < qty; i++)
			{
				NSCollectionViewItem item = SimpleDownloadList.ItemAtIndex(i);
				SimpleDownloadItemController ctrl = item as SimpleDownloadItemController;
				if (ctrl != null)
					ctrl.Selected = false;
			}
		}
		#endregion
		#region Download items
		/// <summary>
		/// Adds a row for each saved completed task whose file name matches no existing row's
		/// target file, so calling it again adds no duplicates. The size is read from disk when the
		/// file still exists; otherwise the saved size is used.
		/// </summary>
		void LoadCompletedOperations()
		{
			foreach (CompletedTask task in CompletedOperationsManager.Instance.CompletedOperations)
			{
				if (unfilteredData.FirstOrDefault(d => d.SpecifiedTargetFile == task.FileName) == null)
				{
					DownloadModel completed = new DownloadModel() { OriginalCompletedTask = task, Title = task.Caption, ThumbnailUrl = task.Thumbnail, DurationFormatted = task.VideoLength, TaskDateTime = task.CompletionTime, FileSize = task.Size };
					if (File.Exists(task.FileName))
						completed.FileSize = new FileInfo(task.FileName).Length;
					unfilteredData.Add(completed);
					// The row joins the visible list only when the Completed or All filter is
					// showing; it is always kept in unfilteredData so a later filter change can
					// show it.
					if (mainController.IncludeCompletedInDownloads || mainController.IncludeAllDownloads)
						DownloadDatasource.Data.Add(completed);				
				}
			}
			Sort(ApplicationSettings.Instance.DownloadSortOption.ToSortOption());
		}
		/// <summary>
		/// Keeps rows in step with the task manager's list. New top-level tasks become rows, but
		/// child tasks are skipped because they appear only in a group's expanded view. Removed
		/// tasks lose their row from both the visible and the unfiltered lists. Additions are
		/// checked before removals, so an event carrying both only adds.
		/// </summary>
		void OnTaskListChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null && e.NewItems.Count > 0)
			{
				foreach (object task in e.NewItems)
				{
					//is new ConversionTask
					if (task is ConversionTask)
						ProcessNewConversionTask(task as ConversionTask);
					else if (task is DownloadTask)
					{
						try
						{
							if ((task as DownloadTask).MasterTask != null) //if is a child task
								continue;
							DownloadModel download = GetDownloadModelFromCoreTask(task as DownloadTask);
							if (download != null)
							{
								unfilteredData.Add(download);
								// A new download joins the visible list only while the main list
								// is showing and the Active or All filter is on.
								if (ExpandedGroup == null)
								{
									if (mainController.IncludeActiveInDownloads || mainController.IncludeAllDownloads)
									{
										DownloadDatasource.Data.Add(download);
									}
								}
							}
						}
						catch
						{ }
					}
					else if (task is VD.Core.Tasks.DownloadsMergeTask)
						ProcessNewMergeTask(task as VD.Core.Tasks.DownloadsMergeTask);
				}	
				// Sorting reloads the view, so the selection indexes are saved and put back. They
				// are positions, so after a re-sort the same positions stay selected even if other
				// rows now sit there.
				mainController.BeginInvokeOnMainThread(() =>
				{
					NSIndexSet indexes = DownloadList.SelectionIndexes;
					Sort(mainController.DownloadsSortOption);
					DownloadList.SelectionIndexes = indexes;
				});
			}
			else if (e.OldItems != null && e.OldItems.Count > 0)
			{
				foreach (object task in e.OldItems)
				{
					if (task is DownloadTask)
					{
						var dt = task as DownloadTask;
						// The visible row is removed on the main thread, but the unfiltered row is
						// removed at once from this thread.
						DownloadModel existing = DownloadDatasource.Data.FirstOrDefault (d => d.OriginalTask == dt);
						if (existing != null)
						{
							mainController.BeginInvokeOnMainThread(() =>
							{
								DownloadDatasource.Data.Remove (existing);
								DownloadList.ReloadData ();
								DownloadListTable.ReloadData ();
							});
						}
						existing = unfilteredData.FirstOrDefault (d => d.OriginalTask == dt);
						if (existing != null)
							unfilteredData.Remove (existing);
						
					}
					else if (task is ConversionTask)
					{
						//remove conversion task
						var dt = task as ConversionTask;
						DownloadModel existing = DownloadDatasource.Data.FirstOrDefault (d => d.OriginalConversionTask == dt);
						if (existing != null)
						{
							mainController.BeginInvokeOnMainThread(() =>
							{
								DownloadDatasource.Data.Remove (existing);
								DownloadList.ReloadData ();
								DownloadListTable.ReloadData ();
							});
						}
						existing = unfilteredData.FirstOrDefault (d => d.OriginalConversionTask == dt);
						if (existing != null)
							unfilteredData.Remove (existing);
						
					}
				}
			}
			// Runs after both branches so the empty message and item count follow every change.
			mainController.BeginInvokeOnMainThread(() =>
			{
				mainController.EmptyMessage.Hidden = (unfilteredData.Count > 0);
				mainController.NotifyDownloadItems(unfilteredData.Count); 
			}
			);
		}
		/// <summary>
		/// Adds a row for a new conversion task and reloads both main views. The selection indexes
		/// of each view are saved before the reload and restored after it. Any exception leaves the
		/// lists as they were at that point.
		/// </summary>
		void ProcessNewConversionTask(ConversionTask task)
		{
			try
			{
				DownloadModel download = GetDownloadModelForConversionTask(task);
				if (download != null)
				{
					unfilteredData.Add(download);
					if (mainController.IncludeActiveInDownloads || mainController.IncludeAllDownloads)
					{
						DownloadDatasource.Data.Add(download);
					}

					NSIndexSet collectionIndexes = DownloadList.SelectionIndexes;
					NSIndexSet tableIndexes = DownloadListTable.SelectionIndexes;
					DownloadList.ReloadData();
					DownloadListTable.ReloadData();
					DownloadList.SelectionIndexes = collectionIndexes;
					DownloadListTable.SelectionIndexes = tableIndexes;
					SetStatusBar();
				}
			}
			catch(Exception) 
			{}
		}

		/// <summary>
		/// Builds a row for a conversion task and wires the task's events to keep it current. The
		/// initial status is replaced by the branch below: "PleaseWait" while in progress,
		/// "Scheduled " plus the scheduler's text for a scheduled task, otherwise the task's own
		/// formatted status.
		/// </summary>
		DownloadModel GetDownloadModelForConversionTask(ConversionTask task)
		{
			DownloadModel download = new DownloadModel() { OriginalConversionTask = task, Title = task.Caption, Thumbnail = NSWorkspace.SharedWorkspace.IconForFile(task.OriginalFile), Status = task.StatusFormatted, FileSize = task.OriginalFileSize, PercentageReady = 0, DurationFormatted = task.DurationFormatted };
			if (task.Status == VD.Core.Enums.TaskStatus.InProgress)
				download.Status = LocExtension.GetString("PleaseWait");
			else if (task.Status == VD.Core.Enums.TaskStatus.Scheduled)
			{
				string sinceString = string.Empty;
				bool isScheduled = TaskManager.Instance.IsTaskScheduled(task, out sinceString);

				download.Status = (isScheduled) ? "Scheduled " + sinceString : LocExtension.GetString("PleaseWait");
			}
			else
				download.Status = task.StatusFormatted;
			
			// Tries a Quick Look thumbnail of the source file at 304 by 144; when one is made, it
			// replaces the file icon and the row is flagged as having a conversion thumbnail.
			NSUrl fileUrl = NSUrl.FromFilename(task.OriginalFile);
			if (fileUrl != null)
			{
				NSImage customThumb = QLThumbnailImage.Create(fileUrl, new CGSize(304, 144));
				if (customThumb != null)
				{
					download.Thumbnail = customThumb;
					download.ThumbnailResolvedForConversion = true;
				}
				AVAsset avAsset = AVAsset.FromUrl(fileUrl);
				// The duration is the asset's time value divided by its time scale: 90000 over 600
				// gives 150 seconds, which is passed on to ConvertDuration. A non-positive result
				// keeps the task's own duration text.
				float inSeconds = (float)avAsset.Duration.Value / (float)avAsset.Duration.TimeScale;
				if (inSeconds > 0)
				{
					download.DurationFormatted = Converters.ConvertDuration((int)inSeconds);
				}
			}

			// Runs on whatever thread raises the event; TaskEnded becomes true once the task is
			// cancelled, failed or completed. On completion, tags are written only when the target
			// file exists and tags are present.
			task.StatusChanged += delegate 
			{
				download.Status = task.StatusFormatted;
				download.TaskEnded = task.Status == VD.Core.Enums.TaskStatus.Cancelled || task.Status == VD.Core.Enums.TaskStatus.Error || task.Status == VD.Core.Enums.TaskStatus.Completed;
				if (task.Status == VD.Core.Enums.TaskStatus.Completed)
				{
					if (File.Exists(task.SpecifiedTargetFile) && task.FileTags != null)
					{
						Helper.WriteFileTags(task.SpecifiedTargetFile, task.FileTags);
					}
				}			
					download.UpdateMasterTask();
					SetStatusBar();
			};
			// Progress updates are marshalled to the main thread. The size prefers the converted
			// file on disk and falls back to the source file's size while no target exists yet.
			task.Converted += delegate(object sender1, EventArgs e1)
			{
				mainController.InvokeOnMainThread(()=>
				{
					download.FileSize = File.Exists(((ConversionTask)sender1).SpecifiedTargetFile) ? Helper.GetFileSize(((ConversionTask)sender1).SpecifiedTargetFile) : ((ConversionTask)sender1).OriginalFileSize;
					download.PercentageReady = (int)((ConversionTask)sender1).PercentOfCompletion;
					download.Status = (sender1 as VD.Core.Tasks.Task).StatusFormatted;
					download.TaskEnded = task.Status == VD.Core.Enums.TaskStatus.Cancelled || task.Status == VD.Core.Enums.TaskStatus.Error || task.Status == VD.Core.Enums.TaskStatus.Completed;
					SetStatusBar();

				});
			};
			return download;
		}

		/// <summary>
		/// Adds a row for a new merge task. It works like ProcessNewConversionTask: the row goes
		/// into both lists, and the selection is saved and restored around the reload.
		/// </summary>
		void ProcessNewMergeTask(DownloadsMergeTask task)
		{
			try
			{
				DownloadModel download = GetDownloadModelForMergedTask(task);
				if (download != null)
				{
					unfilteredData.Add(download);
					if (mainController.IncludeActiveInDownloads || mainController.IncludeAllDownloads)
					{
						DownloadDatasource.Data.Add(download);
					}

					NSIndexSet collectionIndexes = DownloadList.SelectionIndexes;
					NSIndexSet tableIndexes = DownloadListTable.SelectionIndexes;
					DownloadList.ReloadData();
					DownloadListTable.ReloadData();
					DownloadList.SelectionIndexes = collectionIndexes;
					DownloadListTable.SelectionIndexes = tableIndexes;

					SetStatusBar();
				}
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Builds a row for a merge task. StatusChanged updates status and the ended flag and
		/// writes file tags on completion; Updated refreshes thumbnail, size, progress and duration
		/// on the main thread.
		/// </summary>
		DownloadModel GetDownloadModelForMergedTask(DownloadsMergeTask task)
		{
			DownloadModel model = new DownloadModel() { OriginalMergeTask = task, Title = task.Caption, Status = task.StatusFormatted, FileSize = task.OriginalFileSize, PercentageReady = 0, DurationFormatted = task.DurationFormatted };
			task.StatusChanged += delegate(object sender, EventArgs e)
			{
				model.Status = task.StatusFormatted;
				model.TaskEnded = task.Status == VD.Core.Enums.TaskStatus.Cancelled || task.Status == VD.Core.Enums.TaskStatus.Error || task.Status == VD.Core.Enums.TaskStatus.Completed;
				VD.Core.Tasks.Task t = sender as DownloadsMergeTask;
				if (t.Status == VD.Core.Enums.TaskStatus.Completed)
				{
					if (File.Exists(t.SpecifiedTargetFile) && t.FileTags != null)
					{
						Helper.WriteFileTags(t.SpecifiedTargetFile, t.FileTags);
					}
				}			
					SetStatusBar();
			};
			task.Updated += delegate(object sender1, EventArgs e)
			{

				mainController.InvokeOnMainThread(()=>
				{
					DownloadsMergeTask t = sender1 as DownloadsMergeTask;
					model.ThumbnailUrl = t.ThumbnailUrl;
					if (File.Exists(t.SpecifiedTargetFile))
						model.FileSize = Helper.GetFileSize(t.SpecifiedTargetFile);
					else
					{
						model.FileSize = t.OriginalFileSize;
					}
					model.PercentageReady = (int)t.PercentOfCompletion;
					model.Status = t.StatusFormatted;
					model.DurationFormatted = t.DurationFormatted;
					model.TaskEnded = task.Status == VD.Core.Enums.TaskStatus.Cancelled || task.Status == VD.Core.Enums.TaskStatus.Error || task.Status == VD.Core.Enums.TaskStatus.Completed;
					SetStatusBar();
				});
			};
			return model;
		}

		/// <summary>
		/// Builds a row for a download task and attaches handlers that keep it current for the
		/// task's whole life. Each call attaches a new set of handlers, so a task paged into the
		/// expanded view gets a second model with its own handlers.
		/// </summary>
		DownloadModel GetDownloadModelFromCoreTask(VD.Core.Tasks.DownloadTask dt)
		{
			DownloadModel download = new DownloadModel() { OriginalTask = dt };
			download.IsLive = download.OriginalTask.IsLive;
			// An empty caption shows the localized "ScheduledForAction" text until the task's info
			// arrives.
			download.Title = string.IsNullOrEmpty(dt.Caption) ? LocExtension.GetString("ScheduledForAction") : dt.Caption;
			download.PlaylistName = dt.PlaylistTitle;
			download.ThumbnailUrl = dt.ThumbnailUrl;
			if (dt.Status == VD.Core.Enums.TaskStatus.InProgress)
				download.Status = LocExtension.GetString("PleaseWait");
			else if (dt.Status == VD.Core.Enums.TaskStatus.Scheduled)
			{
				string sinceString = string.Empty;
				bool isScheduled = TaskManager.Instance.IsTaskScheduled(dt, out sinceString);
				download.Status = (isScheduled) ? "Scheduled " + sinceString : LocExtension.GetString("PleaseWait");
			}
			else
			{
				// PersonalStatus is set only in this branch; in the waiting states it stays unset
				// until the first status change.
				download.Status = dt.StatusFormatted;
				download.PersonalStatus = dt.StatusFormatted;
			}
			download.FileSize = dt.OriginalFileSize;
			download.PercentageReady = (int)dt.PercentOfCompletion;
			download.DurationFormatted = dt.DurationFormatted;
			// Only a standalone top-level task gets a site icon: group masters and child tasks
			// have none.
			if (dt.MasterTask == null)
			{
				if (dt.Children == null || dt.Children.Count == 0)
				{
					TalviNiaAPI api = new TalviNiaAPI();
					string logoUrl = api.GetWebsiteIconUrl(dt.VideoPageUrl, LogoSize.Size256);
					download.SiteIconUrl = logoUrl;
				}
			}
			dt.StatusChanged += delegate(object sender, EventArgs e)
			{
				mainController.InvokeOnMainThread(()=>
				{					
					VD.Core.Tasks.DownloadTask t = sender as VD.Core.Tasks.DownloadTask;
					// A completed task whose ending step has not yet run shows a merging message
					// instead of its own status, until the task reports OnEndingWasRun.
					if (t.Status != VD.Core.Enums.TaskStatus.Completed || t.OnEndingWasRun)
						download.Status = download.PersonalStatus = (sender as DownloadTask).StatusFormatted;
					else if (t.Status == VD.Core.Enums.TaskStatus.Completed && !t.OnEndingWasRun)
						download.Status = download.PersonalStatus = "Downloaded. Merging files...";
					// The pause/resume icon takes the white variant when the row's item is
					// selected and the blue one otherwise, checking the tiles controller before
					// the table controller. A downloading task offers Pause and Cancel. Any other
					// state offers Resume only when paused or stopped, otherwise Download Again,
					// together with Delete.
					if (t.Status == VD.Core.Enums.TaskStatus.Downloading)
					{
						if (download.Controller != null)
							download.PauseResumeImage = (download.Controller.Selected) ? NSImage.ImageNamed("d_pause_white") : NSImage.ImageNamed("d_pause_blue");
						else if (download.TableController != null)
							download.PauseResumeImage = (download.TableController.Selected) ? NSImage.ImageNamed("d_pause_white") : NSImage.ImageNamed("d_pause_blue");
						download.PauseResumeTooltip = LocExtension.GetString("Pause");
						download.CancelRemoveTooltip = LocExtension.GetString("Cancel");
					}
					else
					{
						if (download.Controller != null)
							download.PauseResumeImage = (download.Controller.Selected) ? NSImage.ImageNamed("d_play_white") : NSImage.ImageNamed("d_play_blue");
						else if (download.TableController != null)
							download.PauseResumeImage = (download.TableController.Selected) ? NSImage.ImageNamed("d_play_white") : NSImage.ImageNamed("d_play_blue");
						download.PauseResumeTooltip = LocExtension.GetString("Resume");
						if (t.Status != VD.Core.Enums.TaskStatus.Paused && t.Status != VD.Core.Enums.TaskStatus.Stopped)
							download.PauseResumeTooltip = LocExtension.GetString("DownloadAgain");
						download.CancelRemoveTooltip = LocExtension.GetString("Delete");
					}
					download.FileSize = t.OriginalFileSize;
					if (t.Status == VD.Core.Enums.TaskStatus.Completed)
					{
						if (File.Exists(t.SpecifiedTargetFile) && t.FileTags != null)
						{
							Helper.WriteFileTags(t.SpecifiedTargetFile, t.FileTags);
						}
					}

					SetStatusBar();
				});
			};
			dt.Downloaded += delegate(object sender1, EventArgs e1)
			{
				mainController.InvokeOnMainThread(()=>
				{					
					VD.Core.Tasks.DownloadTask t = sender1 as VD.Core.Tasks.DownloadTask;
					UpdateDownloadItemUI(download, t);
				});
			};
			// New task info replaces the title, thumbnail, size and duration. The title comes from
			// the captured task, which is the same object as the sender.
			dt.InfoRenewed += delegate(object sender2, EventArgs e2)
			{
				mainController.InvokeOnMainThread(()=>
				{
					VD.Core.Tasks.DownloadTask t = sender2 as VD.Core.Tasks.DownloadTask;
					download.Title = dt.Caption;
					download.ThumbnailUrl = t.ThumbnailUrl;
					download.FileSize = t.OriginalFileSize;
					download.DurationFormatted = t.DurationFormatted;
					download.UpdateMasterTask();
				});
			};

			return download;
		}
		/// <summary>
		/// Looks up the page's title, thumbnail and duration again with the resolver that matches
		/// the page address, on a worker thread. Rows without a download task, and addresses with
		/// no handler, are left alone; resolver errors are swallowed.
		/// </summary>
		void ResolveDownloadInfoUI(DownloadModel download)
		{
			if (download.OriginalTask == null)
				return;
			Task.Run(() =>
				{
					DownloadTask t = download.OriginalTask;
					VideoDownloadHandler handler = t.VideoPageUrl.GetHandlerByURL();
					if (handler == null)
						return;
					BaseResolver resolver = (BaseResolver)Activator.CreateInstance(handler.Type);
					try
					{
						InitialResourceInfo resInfo = resolver.GetInitialResourceInfo(new ResourceLocation(t.VideoPageUrl), false, false);
						if (resInfo != null)
						{
							mainController.BeginInvokeOnMainThread(() =>
							{
								download.ThumbnailUrl = resInfo.Thumbnail;
								download.Title = resInfo.Title;
								string duration = resInfo.Duration;
								// A duration of three colon-separated parts drops the first:
								// "00:04:35" becomes "04:35". Any other shape is kept as it is.
								if (!string.IsNullOrEmpty(duration) && duration.Contains(":"))
								{
									var splittedStr = duration.Split(Convert.ToChar(":"), StringSplitOptions.None);
									if (splittedStr != null && splittedStr.Length == 3)
										duration = splittedStr[1] + ":" + splittedStr[2];
								}
								download.DurationFormatted = duration;
							});
						}
					}
					catch
					{ }	
				});
		}
		/// <summary>
		/// Refreshes a row from its task's progress. A single task reports its own size, progress
		/// and status. A group sums the sizes of its children and itself, skipping cancelled or
		/// stopped ones, and builds a count-of-completed status. Both percentages are clamped to 0
		/// to 100, and live rows keep their percentages untouched.
		/// </summary>
		void UpdateDownloadItemUI(DownloadModel download, DownloadTask task)
		{
			int qty = 0; 
			int tp = 0;
			download.DurationFormatted = task.DurationFormatted;
			download.Title = task.Caption;
			tp = (int)task.PercentOfCompletion;
			if (task.Children == null || task.Children.Count == 0)
			{
				download.FileSize = task.OriginalFileSize;
				qty = (int)task.PercentOfCompletion;
				if (task.Status != VD.Core.Enums.TaskStatus.Completed || task.OnEndingWasRun)
					download.Status = download.PersonalStatus = (task).StatusFormatted;
				else if (task.Status == VD.Core.Enums.TaskStatus.Completed && !task.OnEndingWasRun)
					download.Status = download.PersonalStatus = "Downloaded. Merging files...";
			}
			else
			{
				List<DownloadTask> tasks = new List<DownloadTask>();
				// Cancelled and stopped tasks are left out of the size sum and the completed
				// count. The master counts like any child unless it is cancelled or stopped
				// itself.
				tasks.AddRange(task.Children.Where(t => t.Status != VD.Core.Enums.TaskStatus.Cancelled && t.Status != VD.Core.Enums.TaskStatus.Stopped).ToList());
				if (task.Status != VD.Core.Enums.TaskStatus.Cancelled && task.Status != VD.Core.Enums.TaskStatus.Stopped)
					tasks.Add(task);
				
				List<DownloadTask> completedTasks = new List<DownloadTask>();
				try { completedTasks = tasks.Where(t => t.Status == VD.Core.Enums.TaskStatus.Completed && t.OnEndingWasRun).ToList(); }
				catch {}
				
				download.FileSize = 0;
				qty = 0;
				try
				{
					download.FileSize = tasks.Sum(t => t.OriginalFileSize);
					qty = (int)task.TotalPercentOfCompletion;
				}
				catch
				{
				}
				// The denominator counts every child plus the master, cancelled ones included:
				// with 3 children and 2 finished tasks the text reads "2 of 4 successfully
				// completed".
				string status = completedTasks.Count.ToString() + " of " + (task.Children.Count + 1).ToString() + " successfully completed";
				// A row in the expanded view shows the task's own status; the main-list row shows
				// the group summary. The summary is assigned only when it changed.
				if (download.InExpandedList)
				{
					download.PersonalStatus = task.StatusFormatted;
				}
				else
				{
					if (download.Status != status )
						download.Status = status;
				}

				// The expanded header always takes the latest group summary and progress,
				// whichever group raised the event.
				if (mainController.ExpandedDownloadStatus.StringValue != status)
					mainController.ExpandedDownloadStatus.StringValue = status;
				
				mainController.ExpandedDownloadProgress.DoubleValue = qty;
			}

			// The overall percentage always comes from TotalPercentOfCompletion, replacing the
			// group value set above. For example, 130 is clamped to 100 and -5 to 0.
			qty = (int)task.TotalPercentOfCompletion;
			if (tp < 0)
				tp = 0;
			else if (tp > 100)
				tp = 100;
			if (qty < 0)
				qty = 0;
			else if (qty > 100)
				qty = 100;

			if (!download.IsLive)
			{
				download.PersonalPercentageReady = tp;
				download.PercentageReady = qty;
			}

			download.UpdateMasterTask();
			SetStatusBar();

		}

		/// <summary>
		/// Shows how many rows are visible and how many tasks in the task manager are downloading
		/// or converting. A null data source, as during construction, counts as zero items.
		/// </summary>
		void SetStatusBar()
		{
				int items = DownloadDatasource == null ? 0 : DownloadDatasource.Data.Count;
				int activeTasks = TaskManager.Instance.Tasks.Where(t => t.Status == VD.Core.Enums.TaskStatus.Downloading || t.Status == VD.Core.Enums.TaskStatus.Converting).ToList().Count;
				mainController.StatusDownload = string.Format(LocExtension.GetString("TasksInList"), items.ToString()) + " " + string.Format(LocExtension.GetString("TasksActive"), activeTasks.ToString());	
		}

		#endregion

		#region Menu Items Actions
		/// <summary>
		/// Pauses each selected download that allows it. Unlike MenuPause, the children of a group
		/// are not touched.
		/// </summary>
		public void PauseCommand()
		{
			foreach (DownloadModel item in AllDownloadsSelected)
			{
				if (item.OriginalTask != null)
				{
					if (item.OriginalTask.CanBePaused)
						item.OriginalTask.Pause();
				}
			}
		}
		/// <summary>
		/// Resumes each selected download through the task manager, skipping failures one at a
		/// time. Unlike MenuResume, the children of a group are not touched.
		/// </summary>
		public void ResumeCommand()
		{
			foreach (DownloadModel item in AllDownloadsSelected)
			{
				if (item.OriginalTask != null)
				{
					if (item.OriginalTask.CanBeResumed)
					{
						try
						{
							TaskManager.Instance.ResumeTask(item.OriginalTask);
						}
						catch (Exception)
						{ }
					}
				}
			}
		}

		/// <summary>
		/// Asks whether a link that is both a video and a playlist should download the video,
		/// download the playlist or open the playlist. The first, second and third buttons return
		/// 1000, 1001 and 1002. Closing the alert in any other way does nothing.
		/// </summary>
		void DownloadAmbiguousUrl(bool flash)
		{
			List<string> buttons = new List<string>();
			buttons.Add(LocExtension.GetString("DownloadVideo"));
			buttons.Add(LocExtension.GetString("DownloadPlaylist"));
			buttons.Add(LocExtension.GetString("ViewPlaylist"));
			nint response = Helper.ShowConfirmationAlert(LocExtension.GetString("PlaylistVideoUrl"), NSAlertStyle.Informational, false, buttons);
			if (response == 1000)
			{
				// A normal download opens the save dialog first; a flash download starts at once
				// with the default settings.
				if (!flash)
					Helper.LaunchSaveAsDialog (mainController.Storyboard, shadowUrl, mainController, false);
				else
					Helper.FlashDownloadSingleItem(shadowUrl);
			}
			else if (response == 1001)
			{
				mainController.DownloadPlaylist(shadowPlaylistUrl, shadowPlaylistTitle, flash);
			}
			else if (response == 1002)
			{
				mainController.ViewPlaylist(shadowPlaylistUrl);
			}
		}

		/// <summary>
		/// Starts a download from the URL box. The real address is used when the box still shows
		/// the title that ProcessStringForUrl wrote; otherwise the typed text is used. Text that is
		/// not an absolute URI, such as "cat videos", is sent to the search tab instead.
		/// </summary>
		public void DownloadButtonClicked(bool flash)
		{
			if (NetworkManager.Instance.ConnectionState == VD.Core.Common.ConnectionStates.Unavailable)
			{
				Helper.ShowAlert(LocExtension.GetString("NoInternetActionMessage"), NSAlertStyle.Informational, false);
				return;
			}
			string url = (DownloadUrl.StringValue == shadowTitle) ? shadowUrl : DownloadUrl.StringValue;
			if (string.IsNullOrEmpty(url))
			{
				Helper.ShowAlert(LocExtension.GetString("UnableToObtainInitialInfo"), NSAlertStyle.Warning, false);
				return;
			}
			else if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
			{
				//consider it's a search				
				mainController.SearchTabKeywords = url;
				// Index 2 is the search tab selected before the search starts.
				mainController.SelectTab(2);
				mainController.StartSearchInSearchTab();
				return;
			}
			// A non-empty shadowPlaylistUrl means the last processed link was both a video and a
			// playlist, so the user must choose which one before anything starts, as long as the
			// text box still shows that link's title.
			if (!string.IsNullOrEmpty(shadowPlaylistUrl) && DownloadUrl.StringValue == shadowTitle)
			{
				DownloadAmbiguousUrl(flash);
				return;
			}

			// The clipboard manager decides whether the address is a playlist; anything else goes
			// down the single-video path.
			ClipboardItem playlist = null;
			bool isClipboardUrlFormat = ClipboardManager.Instance.IsClipboardUrl(url, out playlist);
			if (!flash)
			{
				if (isClipboardUrlFormat && playlist != null && playlist.ItemType == ClipboardItemType.Playlist)
					mainController.DownloadPlaylist (playlist.ItemURL, playlist.ItemTitle);
				else
					Helper.LaunchSaveAsDialog (mainController.Storyboard, url, mainController, false);
			}
			else
			{
				if (isClipboardUrlFormat && playlist != null && playlist.ItemType == ClipboardItemType.Playlist)
					mainController.DownloadPlaylist (playlist.ItemURL, playlist.ItemTitle, true);
				else
					Helper.FlashDownloadSingleItem(url);
			}
		}

		/// <summary>
		/// Cancels each selected download, together with every child of a group, or the conversion
		/// task of a conversion row. Unlike RemoveTask, it calls Cancel without checking
		/// CanBeCanceled.
		/// </summary>
		public void MenuCancel()
		{
			foreach (DownloadModel item in AllDownloadsSelected)
			{
				if (item.OriginalTask != null)
				{
					item.OriginalTask.Cancel();
					if (item.IsMasterDownloadTask && item.DownloadChildrenCount > 0)
					{
						foreach (DownloadTask t in item.OriginalTask.Children)
						{
							t.Cancel();
						}
					}
				}
				else if (item.OriginalConversionTask != null)
				{
					item.OriginalConversionTask.Cancel();
				}
			}

		}
		/// <summary>
		/// Resumes each selected download and then each resumable child of a group. The children
		/// are tried only when the master itself can be resumed. All the calls for one row share
		/// one try, so an exception skips that row's remaining children.
		/// </summary>
		public void MenuResume()
		{
			foreach (DownloadModel item in AllDownloadsSelected)
			{
				if (item.OriginalTask != null)
				{
					if (item.OriginalTask.CanBeResumed)
					{
						try
						{
							TaskManager.Instance.ResumeTask(item.OriginalTask);
							if (item.IsMasterDownloadTask && item.DownloadChildrenCount > 0)
							{
								foreach (DownloadTask t in item.OriginalTask.Children)
								{
									if (t.CanBeResumed)
										TaskManager.Instance.ResumeTask(t);
								}
							}
						}
						catch (Exception) {}
					}
				}
			}
		}

		/// <summary>
		/// Reveals each selected row's file in Finder; rows without a target file are skipped.
		/// </summary>
		public void MenuOpenFolder()
		{
			foreach (DownloadModel item in AllDownloadsSelected)
			{
                if (!string.IsNullOrEmpty (item.SpecifiedTargetFile)) {
                    NSWorkspace.SharedWorkspace.SelectFile (item.SpecifiedTargetFile, string.Empty);
                }
			}

		}

		/// <summary>
		/// Copies the page address of each selected download or history entry as a separate
		/// pasteboard object, each ending in a newline. With no such rows, the pasteboard is left
		/// untouched.
		/// </summary>
		public void MenuCopyURL()
		{
			List<NSString> urls = new List<NSString>();
			foreach (DownloadModel item in AllDownloadsSelected)
			{
				if (item.OriginalTask != null || item.OriginalCompletedTask != null)
				{
					string s = PageUrlOf(item);
					
					urls.Add(new NSString(s + "\n"));
				}
			}
			if (urls.Count == 0)
				return;
			
			NSPasteboard.GeneralPasteboard.ClearContents();
			NSPasteboard.GeneralPasteboard.WriteObjects(urls.ToArray());
			
		}
		public void MenuStopRecording()
		{
			MenuCancel();
		}
		/// <summary>
		/// Pauses each selected download that allows it, and each pausable child of a group,
		/// whether or not the master could be paused.
		/// </summary>
		public void MenuPause()
		{
			foreach (DownloadModel item in AllDownloadsSelected)
			{
				if (item.OriginalTask != null)
				{
					if (item.OriginalTask.CanBePaused)
						item.OriginalTask.Pause();
					if (item.IsMasterDownloadTask && item.DownloadChildrenCount > 0)
					{
						foreach (DownloadTask t in item.OriginalTask.Children)
						{
							if (t.CanBePaused)
								t.Pause();
						}
					}
				}
			}
		}
		/// <summary>
		/// Removes one row for good. It cancels the task and its children, or unlinks a child from
		/// its master, drops the row from the current view's list and from unfilteredData, removes
		/// the tasks from the task manager, and optionally deletes the files. Each removal from the
		/// task manager is wrapped separately, so one failure does not stop the others.
		/// </summary>
		public void RemoveTask(DownloadModel download, bool deleteFile = false)
		{
			if (download.OriginalTask != null)
			{
				if (download.IsMasterDownloadTask && download.DownloadChildrenCount > 0)
				{
					foreach (DownloadTask t in download.OriginalTask.Children)
					{
						if (t.CanBeCanceled)
							t.Cancel ();
					}
				}
				else if (download.OriginalTask.MasterTask != null)
				{
					// A child removed from an expanded view is taken out of its master's children,
					// so the group no longer counts it.
					try { download.OriginalTask.MasterTask.Children.Remove (download.OriginalTask); }
					catch { }
				}
				if (download.OriginalTask.CanBeCanceled)
					download.OriginalTask.Cancel();
			}
			else if (download.OriginalConversionTask != null)
			{
				download.OriginalConversionTask.Cancel();
			}
			if (!mainController.DownloadExpanded)
				DownloadDatasource.Data.Remove(download);
			else
				SimpleDownloadDatasource.Data.Remove(download);
			
			DownloadModel model = unfilteredData.FirstOrDefault(i => i == download);
			if (model != null)
				unfilteredData.Remove(model);
			
			if (download.OriginalTask != null)
			{
				if (download.IsMasterDownloadTask && download.DownloadChildrenCount > 0)
				{
					foreach (DownloadTask t in download.OriginalTask.Children)
					{
						try
						{ TaskManager.Instance.Tasks.Remove(t); }
						catch
						{ }
					}
				}
				try
				{ TaskManager.Instance.Tasks.Remove(download.OriginalTask); }
				catch
				{ }
			}
			else if (download.OriginalConversionTask != null)
			{
				try
				{ TaskManager.Instance.Tasks.Remove(download.OriginalConversionTask); }
				catch
				{ }
			}

			// The main file and the children's files are deleted in one try, so the first
			// exception stops the remaining deletes.
			if (deleteFile)
			{
				try
				{
					if (File.Exists(download.SpecifiedTargetFile))
						File.Delete(download.SpecifiedTargetFile);
					
					if (download.OriginalTask != null && download.IsMasterDownloadTask && download.DownloadChildrenCount > 0)
					{
						foreach (DownloadTask t in download.OriginalTask.Children)
						{
							 File.Delete(t.SpecifiedTargetFile);
						}
					}
				}
				catch
				{ }
			}

			if (!mainController.DownloadExpanded)
			{
				DownloadList.ReloadData();
				DownloadListTable.ReloadData();
			}
			else
			{
				SimpleDownloadList.ReloadData();
				SimpleDownloadTable.ReloadData();
				// Resetting the child count makes the group row recount its children, and the
				// header shows the new total plus one for the master.
				if (ExpandedGroup != null && ExpandedGroup.OriginalTask != null)
				{
					ExpandedGroup.DownloadChildrenCount = 0;
					this.mainController.ExpandedDownloadSize.StringValue = (ExpandedGroup.OriginalTask.Children.Count + 1).ToString();
				}
			}
			mainController.NotifyDownloadItems(unfilteredData.Count); 
			SetStatusBar(); 
		}

		/// <summary>
		/// Returns false only for the second button ("OptionNo"), which is 1001; any other response
		/// counts as confirmation.
		/// </summary>
		public bool ConfirmRemoval()
		{
			List<string> buttons = new List<string>();
			buttons.Add(LocExtension.GetString("Delete"));
			buttons.Add(LocExtension.GetString("OptionNo"));
			nint response = Helper.ShowConfirmationAlert(LocExtension.GetString("DeleteTasksConfirmation"), NSAlertStyle.Informational, false, buttons);
			return (response != 1001);
		}

		/// <summary>
		/// Removes each selected row but keeps the files, without asking.
		/// </summary>
		public void MenuRemove()
		{
			foreach (DownloadModel item in AllDownloadsSelected)
			{
				RemoveTask(item);
			}

		}
		/// <summary>
		/// Asks once, then removes each selected row and deletes its files. With nothing selected,
		/// no dialog is shown.
		/// </summary>
		public void MenuRemoveDelete()
		{
			if (AllDownloadsSelected.Count == 0 || !ConfirmRemoval())
				return;
			foreach (DownloadModel item in AllDownloadsSelected)
			{
				RemoveTask(item, true);
			}

		}
		/// <summary>
		/// Opens the file of DownloadSelected with its default application, or shows an alert when
		/// the file does not exist yet.
		/// </summary>
		public void MenuPlay()
		{
			if (AllDownloadsSelected.Count == 0)
				return;
			if (!File.Exists(DownloadSelected.SpecifiedTargetFile))
			{
				Helper.ShowAlert(LocExtension.GetString("FileNotReady"), NSAlertStyle.Critical, false);
				return;
			}
			Helper.OpenWithDefaultApplication(DownloadSelected.SpecifiedTargetFile);
		}
		/// <summary>
		/// Puts each re-downloadable selected task, and each re-downloadable child of a group, back
		/// into the Scheduled state. Children are checked on their own, whatever the master's
		/// state.
		/// </summary>
		public void MenuRestart()
		{
			foreach (DownloadModel item in AllDownloadsSelected)
			{
				if (item.OriginalTask != null)
				{
					if (item.OriginalTask.CanBeReDownloaded)
						item.OriginalTask.Status = VD.Core.Enums.TaskStatus.Scheduled;
					if (item.IsMasterDownloadTask && item.DownloadChildrenCount > 0)
					{
						foreach (DownloadTask t in item.OriginalTask.Children)
						{
							if (t.CanBeReDownloaded)
								t.Status = VD.Core.Enums.TaskStatus.Scheduled;
						}
					}
				}

			}

		}

		/// <summary>
		/// Gets an access token through the sign-in window when none is stored, then posts the
		/// selected item's page. An empty token from the window is logged as an error and stops the
		/// action.
		/// </summary>
		public void MenuFacebook()
		{
			if (string.IsNullOrEmpty (ApplicationSettings.Instance.FacebookAccessToken)) {
				string token = Helper.LaunchAuthWindow(mainController.Storyboard, WebAuthenticationType.Facebook, null);
				if (string.IsNullOrEmpty (token)) {
					LogManager.Instance.Add (new LogItem () { Description = "Authorization error. The video could not be shared on Facebook.", Occured = DateTime.Now, Type = LogItemType.Error, TaskEventType = TaskEventType.None });
					return;
				}
				FacebookIntegrationHelper.ProcessToken (token);
			}

			// Checked again after processing, so posting happens only when a token is actually
			// stored.
			if (string.IsNullOrEmpty (ApplicationSettings.Instance.FacebookAccessToken))
				return;

			PostToFacebook ();
		}

		/// <summary>
		/// Same flow for the other network: the token from the sign-in window is exchanged for an
		/// access token and secret, which are saved to the settings before posting.
		/// </summary>
		public void MenuTwitter()
		{
			if (string.IsNullOrEmpty (ApplicationSettings.Instance.TwitterAccessToken)) {
				string oauth_token = Helper.LaunchAuthWindow(mainController.Storyboard, WebAuthenticationType.Twitter, null);
				if (string.IsNullOrEmpty (oauth_token)) {
					LogManager.Instance.Add (new LogItem () { Description = "Authorization error. The video could not be shared on Twitter.", Occured = DateTime.Now, Type = LogItemType.Error, TaskEventType = TaskEventType.None }); 
					return;
				}
				TwitterIntegrationHelper handler = new TwitterIntegrationHelper (new HMACryptor ());
				string tokenSecret = string.Empty;
				string userAccessToken = handler.GetAccessToken (oauth_token, out tokenSecret);
				ApplicationSettings.Instance.TwitterAccessToken = userAccessToken;
				ApplicationSettings.Instance.TwitterTokenSecret = tokenSecret;
				ApplicationSettings.Instance.Save ();
			}

			if (string.IsNullOrEmpty (ApplicationSettings.Instance.TwitterAccessToken))
				return;

			PostToTwitter ();
		}

		/// <summary>
		/// Enables or disables a download menu item for the current selection and shows either item
		/// 4 or item 5 of the menu. A live download shows item 5 and hides item 4; everything else
		/// shows item 4. With nothing selected, every item is disabled. The per-item checks read
		/// DownloadSelected, which must be set whenever the selection is not empty.
		/// </summary>
		public bool ValidateMenuItem(NSMenuItem item)
		{
			if (AllDownloadsSelected.Count == 0)
			{
				item.Menu.ItemAt (4).Hidden = false;
				item.Menu.ItemAt (5).Hidden = true;
				return false;
			}
			if (DownloadSelected.OriginalTask != null)
			{
				item.Menu.ItemAt (4).Hidden = DownloadSelected.OriginalTask.IsLive;
				item.Menu.ItemAt (5).Hidden = !DownloadSelected.OriginalTask.IsLive;
			}
			else
			{
				item.Menu.ItemAt (4).Hidden = false;
				item.Menu.ItemAt (5).Hidden = true;
			}
			switch (item.Identifier)
			{
				case "mnuDownloadOpenFolder":
					{
						// Enabled when any of the row's task kinds, tried in turn, points at a
						// file that exists.
						bool b = DownloadSelected.OriginalTask != null && !string.IsNullOrEmpty(DownloadSelected.OriginalTask.SpecifiedTargetFile) && File.Exists (DownloadSelected.OriginalTask.SpecifiedTargetFile);
						if (!b)
							b = DownloadSelected.OriginalCompletedTask != null && File.Exists (DownloadSelected.OriginalCompletedTask.FileName);
						if (!b)
							b = DownloadSelected.OriginalConversionTask != null && File.Exists (DownloadSelected.OriginalConversionTask.SpecifiedTargetFile);
						if (!b)
							b = DownloadSelected.OriginalMergeTask != null && File.Exists (DownloadSelected.OriginalMergeTask.SpecifiedTargetFile);
						return b;
					}
				case "mnuDownloadPlay":
					{
						if (DownloadSelected.OriginalTask != null)
							return DownloadSelected.OriginalTask.CanBePlayed;
						else
							return File.Exists (DownloadSelected.SpecifiedTargetFile);
					}
				case "mnuDownloadCopyURL":
					return (AllDownloadsSelected.Where (d => d.OriginalTask != null || d.OriginalCompletedTask != null).ToList ().Count > 0);
				case "mnuDownloadRestart":
					// Restart, Pause and Resume need every selected row to qualify, and Pause and
					// Resume exclude live downloads; Cancel and Stop Recording need only one.
					return AllDownloadsSelected.Count(t => t.OriginalTask != null && t.OriginalTask.CanBeReDownloaded) == AllDownloadsSelected.Count;
				case "mnuDownloadPause":
					return AllDownloadsSelected.Count(t => t.OriginalTask != null && t.OriginalTask.CanBePaused && !t.OriginalTask.IsLive) == AllDownloadsSelected.Count;
				case "mnuDownloadResume":
					return AllDownloadsSelected.Count(t => t.OriginalTask != null && t.OriginalTask.CanBeResumed && !t.OriginalTask.IsLive) == AllDownloadsSelected.Count;
				case "mnuDownloadCancel":
					// The && binds tighter than ||, so a row qualifies either as a cancelable
					// download or as any row with a conversion task.
					return AllDownloadsSelected.Any(t => t.OriginalTask != null && t.OriginalTask.CanBeCanceled || t.OriginalConversionTask != null);
				case "mnuDownloadStopRecording":
					return AllDownloadsSelected.Any(t => t.OriginalTask != null && t.OriginalTask.CanBeCanceled);
				case "mnuDownloadRemove":
					// Inside an expanded group, removal needs at least one selected child row,
					// because the group's own row cannot be removed from there.
					if (ExpandedGroup == null)
						return true;
					else
						return (AllDownloadsSelected.Any(t => !t.IsMasterDownloadTask));
				case "mnuDownloadDelete":
					if (ExpandedGroup == null)
						return true;
					else
						return (AllDownloadsSelected.Any(t => !t.IsMasterDownloadTask));
				default: return true;
			}
		}

		/// <summary>
		/// The page address of a download, or of a completed entry loaded from history, which has no
		/// download task.
		/// </summary>
		static string PageUrlOf(DownloadModel download)
		{
			return download.OriginalTask != null ? download.OriginalTask.VideoPageUrl : download.OriginalCompletedTask?.RefererURL;
		}

		/// <summary>
		/// Opens the share window for the selected row's page address and logs a notice when the
		/// post goes through. Rows without an address are ignored.
		/// </summary>
		void PostToTwitter()
		{
			string url = PageUrlOf(DownloadSelected);
			if (string.IsNullOrEmpty(url))
				return;
			if (Helper.LaunchPostToTwitterWindow (mainController.Storyboard, url, false))
				LogManager.Instance.Add (new LogItem () { Description = LocExtension.GetString("TwitterMessagePostedNotification"), Occured = DateTime.Now, Type = LogItemType.Log, TaskEventType = TaskEventType.None });
		}

		/// <summary>
		/// Same as the other share action, but a failed or cancelled post is also logged, as an
		/// error.
		/// </summary>
		void PostToFacebook()
		{
			string url = PageUrlOf(DownloadSelected);
			if (string.IsNullOrEmpty(url))
				return;
			if (Helper.LaunchPostToFacebookWindow(mainController.Storyboard, url))
			{
				LogManager.Instance.Add (new LogItem () { Description = LocExtension.GetString("FacebookMessagePostedNotification"), Occured = DateTime.Now, Type = LogItemType.Log, TaskEventType = TaskEventType.None });
			}
			else
				LogManager.Instance.Add (new LogItem () { Description = "Item was not posted on Facebook.", Occured = DateTime.Now, Type = LogItemType.Error, TaskEventType = TaskEventType.None }); 
		}
		#endregion
		#region Clipboard monitoring

		/// <summary>
		/// Resolves a link into a video, a playlist or both, and replaces the URL box text with a
		/// readable title while keeping the real address in the shadow fields. Anything whose
		/// address does not start with "http" (https included) clears the shadow fields and returns
		/// false. The box and buttons are disabled while resolving and enabled again on every path.
		/// The method returns true when a video or playlist was found.
		/// </summary>
		bool ProcessStringForUrl(string url)
		{
			
			NSUrl nsurl = Helper.NSUrlFromUrlString(url);
			if (nsurl == null || !nsurl.ToString().ToLower().StartsWith("http", StringComparison.InvariantCulture))
			{
				shadowUrl = string.Empty;
				shadowPlaylistUrl = string.Empty;
				shadowPlaylistTitle = string.Empty;
				shadowTitle = string.Empty;
				return false;
			}
				
			mainController.InvokeOnMainThread(() =>
				{
					DownloadUrl.Enabled = false;
					mainController.ToggleDownloadButtons(false);
				});
			mainController.SetStatusActivity(0, true);
			try
			{
				ClipboardItem playlist;
				ClipboardItem video;
				// The playlist fields are cleared before each check, so only an ambiguous link
				// leaves them set; DownloadButtonClicked relies on that to decide whether to ask.
				shadowPlaylistUrl = string.Empty;
				shadowPlaylistTitle = string.Empty;
				if (ClipboardManager.Instance.IsAmbiguousUrl(url, out video, out playlist))
				{
					mainController.InvokeOnMainThread(() =>
						{
							shadowUrl = url;
							shadowPlaylistUrl = playlist.ItemURL;
							shadowPlaylistTitle = playlist.ItemTitle;
							// Both titles go into the box; shadowTitle stores the HTML-decoded
							// text as the box holds it, so later string comparisons with the box
							// match.
							string s = "PLAYLIST :" + playlist.ItemTitle + " / Video: " + video.ItemTitle;
							DownloadUrl.StringValue = WebUtility.HtmlDecode(s);
							shadowTitle = DownloadUrl.StringValue;
							DownloadUrl.Enabled = true;
							mainController.ToggleDownloadButtons(true);
						});
				}
				else if (playlist != null)
				{
					// For a playlist alone the box shows its title, and the download button reads
					// the playlist address back from shadowUrl.
					shadowUrl = playlist.ItemURL;
					mainController.InvokeOnMainThread(() =>
						{
							string s = "PLAYLIST: " + WebUtility.HtmlDecode(playlist.ItemTitle);
							DownloadUrl.StringValue = s;
							shadowTitle = DownloadUrl.StringValue;
							DownloadUrl.Enabled = true;
							mainController.ToggleDownloadButtons(true);
						});
				}
				else if (video != null)
				{
					shadowUrl = url;
					mainController.InvokeOnMainThread(() =>
						{
							// A video length of zero is shown as "(Duration N/A)"; otherwise the
							// formatted length follows the title.
							string description = video.VideoLength == 0?(video.ItemTitle + " (Duration N/A)"):(video.ItemTitle + " (" + video.VideoLengthFormatted + ")");
							DownloadUrl.StringValue = WebUtility.HtmlDecode(description);
							shadowTitle = DownloadUrl.StringValue;
							DownloadUrl.Enabled = true;
							mainController.ToggleDownloadButtons(true);
						});
				}
				mainController.InvokeOnMainThread(() =>
				{
					DownloadUrl.Enabled = true;
					mainController.ToggleDownloadButtons(true);
				});
				return video != null || playlist != null;
			}
			catch
			{
				mainController.InvokeOnMainThread(() =>
					{
						DownloadUrl.Enabled = true;
						mainController.ToggleDownloadButtons(true);
					});
				return false;
			}
			finally
			{
				mainController.SetStatusActivity(0, false);
			}
		}

		void InitClipboardTimer()
		{
			clipboardChangeCount = NSPasteboard.GeneralPasteboard.ChangeCount;
			// The procedure runs every 500 ms; with repeats set to false a tick is skipped while
			// the last one still runs.
			this.clipboardTimer = new PclTimer(TimeSpan.FromMilliseconds(500), delegate  {ClipboardTimerProcedure();}, repeats: false).Start();	
		}

		/// <summary>
		/// Runs on each timer tick and once at startup with the change count ignored. It first
		/// publishes the number of active visible rows, even when monitoring is off. Then it reads
		/// the first string on the pasteboard and, on a worker thread, classifies it, records it in
		/// the clipboard history, resolves it for the URL box, posts a notification and may start a
		/// download at once.
		/// </summary>
		void ClipboardTimerProcedure(bool ignoreClipboardChangeCount = false)
		{

			List<DownloadModel> previousActiveDownloads = DownloadDatasource.Data.Where(t => t.IsTaskActive).ToList();
			mainController.NewDownloadItemsCount = previousActiveDownloads.Count;
			if (!ApplicationSettings.Instance.MonitorClipboard)
				return;
			if (!ignoreClipboardChangeCount && (clipboardChangeCount == NSPasteboard.GeneralPasteboard.ChangeCount))
				return;
			// The count is recorded before the content is read, so the same copy is handled only
			// once even if reading it fails.
			clipboardChangeCount = NSPasteboard.GeneralPasteboard.ChangeCount;
			Class[] classArray = new Class[] { new Class("NSString") };
			if (NSPasteboard.GeneralPasteboard.CanReadObjectForClasses(classArray, (NSDictionary)null))
			{
				NSObject[] Data = NSPasteboard.GeneralPasteboard.ReadObjectsForClasses(classArray, (NSDictionary)null);
				if (Data != null && Data.Length > 0)
				{
					string url = Data[0].ToString();
					// Only the first line of a multi-line string is treated as the link.
					if (url.Contains("\n"))
					{
						url = url.JustBefore("\n");
					}
					Task.Run(() => 
					{
						ClipboardItem playlist = null;
						ClipboardItem returnValue = null;
						if (ClipboardManager.Instance.IsClipboardUrl(url, out playlist))
						{
							// Addresses are compared case-insensitively, so a link that differs
							// only in letter case is not added to the history twice; links in the
							// ignored list are never added.
							ClipboardItem existing = ClipboardManager.Instance.Items.FirstOrDefault(c => c.ItemURL.ToLower () == playlist.ItemURL.ToLower ());
							returnValue = playlist;
							if (!ApplicationSettings.Instance.IgnoredClipboardUrls.Contains(url) && existing == null)
							{
								mainController.InvokeOnMainThread(()=>
									{
										ClipboardManager.Instance.Items.Add(playlist);
										ClipboardManager.Instance.Save ();
									});
							}
						}
						// File-type items are recorded but not resolved or announced.
						if (returnValue != null && (returnValue.ItemType != ClipboardItemType.File))
						{
							Task.Run(() =>  
							{
								bool isValidUrl = ProcessStringForUrl(url);
								mainController.InvokeOnMainThread(() =>
								{
									var item = new LogItem() { UserInfo = url, LogItemStatus = LogItemStatus.IgnoreFlag };
									Helper.PostNotification(LocExtension.GetString("URLCopiedTitle"), LocExtension.GetString("DownloadQuestion"), item);
									// The non-short-circuit & evaluates both sides.
									// ProcessStringForUrl returns true only when a video or
									// playlist was found for the link.
									if (ApplicationSettings.Instance.DownloadURLImmediately & isValidUrl)
									{
										DownloadButtonClicked(true);
									}
									
								});

							});
						}
					});
				}
			}
		}

		#endregion

		/// <summary>
		/// Opens the player on the resolved address when one is stored, otherwise on the box text.
		/// Unlike the download button, it does not check that the box still shows the resolved
		/// title.
		/// </summary>
		public void PlayButtonClicked()
		{
			string url = string.IsNullOrEmpty(shadowUrl)?DownloadUrl.StringValue:shadowUrl;
			if (string.IsNullOrEmpty (url)) {
				Helper.ShowAlert (LocExtension.GetString ("UnableToObtainInitialInfo"), NSAlertStyle.Warning, false);
				return;
			}
			Helper.LaunchPlayerWindow(mainController.Storyboard, url);
		}

		#region Private methods

		/// <summary>
		/// Sets up a table-style view with 40-point rows, multiple selection and a delegate bound
		/// to this object. Only the expanded table, identified as "DownloadSimpleTable", gets a
		/// larger top inset and a scroll observer that pages in more children.
		/// </summary>
		void ConfigureCollectionViewTable(NSCollectionView downloadList)
		{
			downloadList.RegisterClassForItem(typeof(DownloadItemTableController), "DownloadTaskTable");
			if (downloadList.Identifier == "DownloadSimpleTable")
				NSNotificationCenter.DefaultCenter.AddObserver(new NSString("NSViewBoundsDidChangeNotification"), ScrollChangedTable, downloadList.EnclosingScrollView.ContentView);
			nfloat inTop = downloadList.Identifier == "DownloadSimpleTable" ? 122 : 60;
			LeftFlowLayout flowLayout = new LeftFlowLayout(false) { ItemSize = new CGSize(3610, 40), SectionInset = new NSEdgeInsets(inTop, 10, 34, 2), MinimumInteritemSpacing = 5, MinimumLineSpacing = 5 };
			downloadList.WantsLayer = true;
			downloadList.Selectable = true;
			downloadList.AllowsMultipleSelection = true;
			downloadList.CollectionViewLayout = flowLayout;
			downloadList.Delegate = new DownloadViewDelegate(this);
		}

		/// <summary>
		/// Sets up a tile view with 162 by 152 items and 15-point spacing. Only the expanded tiles
		/// view, identified as "DownloadSimpleList", gets a larger top inset and the scroll
		/// observer.
		/// </summary>
		void ConfigureCollectionView(NSCollectionView downloadList)
		{
			downloadList.RegisterClassForItem(typeof(DownloadItemController), "DownloadTask");
			if (downloadList.Identifier == "DownloadSimpleList")
				NSNotificationCenter.DefaultCenter.AddObserver(new NSString("NSViewBoundsDidChangeNotification"), ScrollChanged, downloadList.EnclosingScrollView.ContentView);
			nfloat inTop = downloadList.Identifier == "DownloadSimpleList" ? 122 : 60;
			LeftFlowLayout flowLayout = new LeftFlowLayout(true) { ItemSize = new CGSize(162, 152), SectionInset = new NSEdgeInsets(inTop, 7, 34, 7), MinimumInteritemSpacing = 15, MinimumLineSpacing = 15 };
			downloadList.WantsLayer = true;
			downloadList.Selectable = true;
			downloadList.AllowsMultipleSelection = true;
			downloadList.CollectionViewLayout = flowLayout;
			downloadList.Delegate = new DownloadViewDelegate(this);
		}

		/// <summary>
		/// Loads the next page of children when the expanded tiles view is scrolled to the bottom.
		/// A page loads only when the scroller first passes 0.99 after being below it: moving from
		/// 0.5 to 0.995 loads a page, and further notifications at 0.995 return at once. Scrolling
		/// up and back down loads the next page.
		/// </summary>
		void ScrollChanged(NSNotification notification)
		{
			if (SimpleDownloadList.EnclosingScrollView.VerticalScroller.FloatValue > 0.99)
			{
				if (lastExpandedScrollPosition > .99)
				{
					lastExpandedScrollPosition = SimpleDownloadList.EnclosingScrollView.VerticalScroller.FloatValue;
					return;
				}
				lastExpandedScrollPosition = SimpleDownloadList.EnclosingScrollView.VerticalScroller.FloatValue;

				if (ExpandedGroup != null)
				{
					mainController.SetStatusActivity(0, true);
					// The page is built off the main thread, and both expanded views reload on the
					// main thread afterwards.
					Task.Run(() =>
							 {
						LoadDownloadsInExpandedView();
						mainController.BeginInvokeOnMainThread(() =>
															   {
							SimpleDownloadList.ReloadData();
							SimpleDownloadTable.ReloadData();
							mainController.SetStatusActivity(0, false);
						});
					});
				}
			}
			else
				lastExpandedScrollPosition = SimpleDownloadList.EnclosingScrollView.VerticalScroller.FloatValue;
		}

		/// <summary>
		/// Same paging rule for the expanded table view, tracked with its own last-position field
		/// so the two views do not block each other.
		/// </summary>
		void ScrollChangedTable(NSNotification notification)
		{
			if (SimpleDownloadTable.EnclosingScrollView.VerticalScroller.FloatValue > 0.99)
			{
				if (lastExpandedScrollPositionTable > .99)
				{
					lastExpandedScrollPositionTable = SimpleDownloadTable.EnclosingScrollView.VerticalScroller.FloatValue;
					return;
				}
				lastExpandedScrollPositionTable = SimpleDownloadTable.EnclosingScrollView.VerticalScroller.FloatValue;

				if (ExpandedGroup != null)
				{
					mainController.SetStatusActivity(0, true);
					Task.Run(() =>
						{
							LoadDownloadsInExpandedView();
							mainController.BeginInvokeOnMainThread(() =>
								{
									SimpleDownloadList.ReloadData();
									SimpleDownloadTable.ReloadData();
									mainController.SetStatusActivity(0, false);
								});
						});
				}
			}
			else
				lastExpandedScrollPositionTable = SimpleDownloadTable.EnclosingScrollView.VerticalScroller.FloatValue;
		}

		#endregion

		#endregion

		/// <summary>
		/// Main-list filters that GoBack can restore; All is also the default before any group has
		/// been expanded.
		/// </summary>
		enum DownloadFilter
		{
			All,
			Active,
			Failed,
			Canceled,
			Completed
		}
	}
}
