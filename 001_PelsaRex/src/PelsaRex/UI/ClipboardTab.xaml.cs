/*
 * Code-behind for a WPF control that shows MovieInfo items in two list views, boxVideoItems and
 * boxVideoList, plus a sorted log list, and forwards user actions to a ClipboardTabViewModel taken
 * from DataContext. The constructor binds the log list, hooks Loaded and DataContextChanged, and
 * each time a view model is attached it subscribes to its scroll-to-top and expanded-toggle
 * events. Reaching the bottom of a list's vertical scrollbar asks the view model to continue the
 * search. Selection changes in either list are copied into the view model's SelectedItems and
 * mirrored to the other list, guarded by the static UIHelper.LVSelectionSyncing flag. Context-menu
 * entries, flashing action buttons and mouse back/forward buttons are also handled here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using VD.Core.Models;
using PelsaRex.ViewModel;
using VD.Core.ErrorManagement;
using PelsaRex.Instrumentation;
using PelsaRex.UI.Helpers;
using PelsaRex.UI.Enums;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace PelsaRex.UI
{
    /// <summary>
    /// Interaction logic for ClipboardTab.xaml
    /// </summary>
    public partial class ClipboardTab : UserControl
    {
        /// <summary>
        /// Makes the initial search target get set only on the first Loaded that finds a
        /// ClipboardTabViewModel, even if Loaded fires again after the control is unloaded and
        /// reloaded.
        /// </summary>
        private bool _defaultValueSpecified = false;
        public ClipboardTab()
        {
            InitializeComponent();
            InitLogList();
            this.Loaded += Tab_Loaded;
            // Covers a DataContext that is already present when the control is built; later
            // replacements arrive through DataContextChanged, which runs the same subscription
            // step.
            HandleDataContext();
            DataContextChanged += ClipboardTab_DataContextChanged;
        }

        private void ClipboardTab_ExpandedToggle(object sender, EventArgs e)
        {
            var displayPlaylist = ((ClipboardTabViewModel)DataContext).DisplayPlaylistButtons;
        }

        private void ClipboardTab_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            HandleDataContext();
        }



        private void InitLogList()
        {
            LogManager logManager = LogManager.Instance;

            //Sorting by descending
            messagesList.Items.SortDescriptions.Add(new SortDescription("Occured", ListSortDirection.Descending));
            // The LogManager singleton itself is the items source, so entries come from that one
            // shared instance; the sort description added above orders them by their Occured
            // property, newest first.
            messagesList.ItemsSource = logManager;
        }

        private void HandleDataContext()
        {
            if (DataContext != null)
            {
                ((ClipboardTabViewModel)DataContext).OnScrollTopRequest += new EventHandler(SearchTab_OnScrollTopRequest);
                ((ClipboardTabViewModel)DataContext).ExpandedToggle += ClipboardTab_ExpandedToggle;
                // Calls the toggle handler once right after subscribing, so the newly attached
                // view model's state is read without waiting for its first ExpandedToggle event.
                ClipboardTab_ExpandedToggle(this, new EventArgs());
            }
        }

        void SearchTab_OnScrollTopRequest(object sender, EventArgs e)
        {
            ScrollToTop();
        }

        public void ScrollToTop()
        {
            // Both lists are scrolled because either one may be the visible one.
            ScrollToTop(boxVideoItems);
            ScrollToTop(boxVideoList);
        }

        public void ScrollToTop(ListBox list)
        {
            // An empty or missing item collection is skipped; otherwise the first item is brought
            // into view, which moves the list back to its top.
            if (list.Items != null && list.Items.Count > 0)
            {
                list.ScrollIntoView(list.Items[0]);
            }
        }

        private void TileVideoItems_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            //http://stackoverflow.com/questions/5713660/how-do-i-handle-the-scroll-event-of-a-wpf-scrollviewer

            var scrollViewer = e.OriginalSource as ScrollViewer;
            if (scrollViewer == null)
                return;
            // ApplyTemplate makes sure the template's parts exist before FindName looks for the
            // standard PART_VerticalScrollBar part; a template without that part ends the handler.
            scrollViewer.ApplyTemplate(); // Ensure we have a template
            var scrollBar = scrollViewer.Template.FindName("PART_VerticalScrollBar", scrollViewer) as ScrollBar;
            if (scrollBar == null)
                return;

            this.OnLazyScroll(scrollBar);
        }

        private void OnLazyScroll(ScrollBar sb)
        {
            if (sb.Orientation == Orientation.Vertical)
            {
                // Only an exact hit on the bottom counts: with Value 840 and Maximum 840 more
                // results are requested, while a Maximum of 0, as happens when everything fits,
                // never triggers loading.
                if (sb.Value == sb.Maximum
                    && sb.Value > 0
                    && sb.Maximum > 0)
                {
                    var vm = this.DataContext as ClipboardTabViewModel;
                    // Nothing is continued when there is no view model or it holds no items yet.
                    if (vm == null || vm.Items.Count == 0)
                    {
                        return;
                    }
                    vm.ContinueSearch();
                }
            }
        }

        private void messagesList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var listView = sender as ListView;
            var gView = listView.View as GridView;
            var workingWidth = listView.ActualWidth;
            // With a single column the loop is skipped and that column gets the list's whole
            // ActualWidth.
            if (gView.Columns.Count > 1)
            {
                for (var i = 0; i < gView.Columns.Count - 1; i++)
                {
                    if (gView.Columns[i] is Controls.FixedWidthColumn)
                    {
                        workingWidth -= ((Controls.FixedWidthColumn)gView.Columns[i]).FixedWidth;
                    }
                    else
                    {
                        workingWidth -= gView.Columns[i].ActualWidth;
                    }
                    
                }
            }
            // The last column takes the width left over after all others; fixed-width columns
            // count by their FixedWidth, not their ActualWidth. With a 600 wide list and columns
            // of 120 and 180, the last one gets 300, or 0 when the other columns are wider than the
            // list.
            gView.Columns[gView.Columns.Count - 1].Width = Math.Max(0, workingWidth);
        }

        private void Tab_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_defaultValueSpecified && DataContext != null && DataContext is ClipboardTabViewModel)
            {
                // The flag is set before the calls, and both calls run in this order, leaving All
                // as the last target given.
                _defaultValueSpecified = true;
                ((ClipboardTabViewModel)DataContext).SetInitialSearchTarget(SearchTargets.Videos);
                ((ClipboardTabViewModel)DataContext).SetInitialSearchTarget(SearchTargets.All);

            }
        }

        private void boxVideoItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Syncing the other list changes its selection, which raises this handler again; the
            // static flag makes that nested call return at once, and every exit below resets it.
            if (UIHelper.LVSelectionSyncing)
            {
                //Block multiple calls when two listViews are getting synced
                return;
            }

            // Set before the null check below; a null DataContext clears this flag again before
            // returning early.
            UIHelper.LVSelectionSyncing = true;
            var searchTab = (ClipboardTabViewModel)DataContext;
            if (searchTab == null)
            {
                UIHelper.LVSelectionSyncing = false;
                return;
            }
            // Items that are not MovieInfo become null here; removals only touch entries already
            // present.
            foreach (object item in e.RemovedItems)
            {
                var movieInfo = item as MovieInfo;
                if (searchTab.SelectedItems.Contains(movieInfo))
                {
                    searchTab.SelectedItems.Remove(movieInfo);
                }
            }
            foreach (object item in e.AddedItems)
            {
                var movieInfo = item as MovieInfo;
                // The Contains check keeps SelectedItems free of duplicates when both lists report
                // the same item.
                if (!searchTab.SelectedItems.Contains(movieInfo))
                {
                    searchTab.SelectedItems.Add(movieInfo);
                }
            }
            // Only a ListView can be synced by name; any other sender clears the sync flag and
            // returns.
            if (!(sender is ListView))
            {
                UIHelper.LVSelectionSyncing = false;
                return;
            }
            var senderListView = ((ListView)sender).Name;
            // The sender's name picks the direction: the list that changed is the source and the
            // other list is updated to match.
            switch (senderListView)
            {
                case "boxVideoItems":
                    if (!boxVideoItems.SelectedItems.Equals(boxVideoList.SelectedItems))
                    {
                        UIHelper.SyncListviewSelection(boxVideoItems, boxVideoList);
                    }
                    break;

                case "boxVideoList":
                    if (!boxVideoList.SelectedItems.Equals(boxVideoItems.SelectedItems))
                    {
                        UIHelper.SyncListviewSelection(boxVideoList, boxVideoItems);
                    }
                    break;
            }
            UIHelper.LVSelectionSyncing = false;
        }


        /// <summary>
        /// Needed to preserve multi-selection of playlist contents
        /// Unable to set the styrle to multi simple because when setting a single item in ListView it deselecets an element
        /// </summary>
        private void listView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Hit-tests the click point; when the closest Control found above the hit element is
            // the ListView itself, the sender's selection is cleared.
            var r = VisualTreeHelper.HitTest(this, e.GetPosition(this));
            var parentListView = r.VisualHit.GetParentOfType<Control>();
            if (parentListView is ListView)
            {
                ((ListView)sender).SelectedItem = null;
            }
        }

        /// <summary>
        /// This is needed to prevent showing Context menu while clicking on the Scrollbar
        /// </summary>
        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The menu entries are reached by position, so index 2 (play) and index 4 (follow)
            // must keep matching the order of items in the clipboardContextMenu resource.
            var conMenu = FindResource("clipboardContextMenu") as ContextMenu;

            if (conMenu != null)
            {
                var searchTab = DataContext as ClipboardTabViewModel;

                (conMenu.Items[4] as MenuItem).Visibility = searchTab.CanMenuFollow() ? Visibility.Visible : Visibility.Collapsed;
                (conMenu.Items[2] as MenuItem).Visibility = searchTab.CanMenuPlay() ? Visibility.Visible : Visibility.Collapsed;

                // The header toggles between the Unsubscribe and FollowButton strings, judged only
                // by the first selected item's LinkUrl.
                if (searchTab.CanMenuFollow())
                {
                    (conMenu.Items[4] as MenuItem).Header = searchTab.IsUrlFollowed(searchTab.SelectedItems[0].LinkUrl) ? VD.Core.Localization.LocExtension.GetString("Unsubscribe") : VD.Core.Localization.LocExtension.GetString("FollowButton");
                }
            }

            var test = new Point(e.CursorLeft, e.CursorTop);
            // The cursor point is tested against boxVideoItems first and against boxVideoList only
            // if that misses; when the element hit is a ScrollViewer, the event is marked handled
            // so the menu does not open.
            var sourceHitTest = VisualTreeHelper.HitTest(boxVideoItems, test);
            if (sourceHitTest == null)
                sourceHitTest = VisualTreeHelper.HitTest(boxVideoList, test);

            var flag = sourceHitTest != null && sourceHitTest.VisualHit != null && sourceHitTest.VisualHit is ScrollViewer;
            if (flag)
            {
                e.Handled = true;
                return;
            }

        }


        private void MoreButton_Click(object sender, RoutedEventArgs e)
        {

            Visual t = sender as Visual;
            // Climbs the visual tree with GetParentOfType until a ListViewItem is found or the
            // walk runs out.
            while (t != null && !(t is ListViewItem))
            {
                t = t.GetParentOfType<Visual>();
            }
            
            if (t is ListViewItem)
            {
                // Both lists are cleared first so that only the clicked row stays selected; the
                // selection change then runs the syncing handler.
                boxVideoItems.UnselectAll();
                boxVideoList.UnselectAll();

                (t as ListViewItem).IsSelected = true;

                // The menu opens on whichever list is visible, boxVideoItems taking precedence,
                // and is placed relative to that list.
                if (boxVideoItems.Visibility == Visibility.Visible)
                {
                    boxVideoItems.ContextMenu.PlacementTarget = boxVideoItems;
                    boxVideoItems.ContextMenu.IsOpen = true;
                }
                else if (boxVideoList.Visibility == Visibility.Visible)
                {
                    boxVideoList.ContextMenu.PlacementTarget = boxVideoList;
                    boxVideoList.ContextMenu.IsOpen = true;
                }
            }
        }

        private void ListBoxItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // Dragging over items with the left button held selects each item as the pointer
            // enters it.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                ListBoxItem lvItem = sender as ListBoxItem;
                lvItem.IsSelected = true;
            }
        }

        /// <summary>
        /// Flashes a Border from transparent to the accent color and back. Each pass lasts 300 ms,
        /// runs twice that with AutoReverse, and returns to the transparent base because of
        /// FillBehavior.Stop.
        /// </summary>
        private void AnimateBorderBackGround(Border sp, int counter, ListViewItem lvItem, bool selected)
        {
            var colorAnim = new ColorAnimation()
            {
                Duration = new Duration(TimeSpan.FromMilliseconds(300)),
                To = (Color)ColorConverter.ConvertFromString("#0d7ddd"),
                From = Colors.Transparent
            };

            //Set the backgorund to some brush - instead of null or none or whatever
            sp.Background = new SolidColorBrush(Colors.Transparent);


            // Starting from 0, the first pass raises counter to 1 and chains a second pass; that
            // pass raises it to 2 and on completion restores the item's earlier IsSelected, giving
            // two flashes of about 1.2 s in all.
            counter++;
            if (counter < 2)
            {
                colorAnim.Completed += (sender, e) => AnimateBorderBackGround(sp, counter, lvItem, selected);
            }
            else
            {
                colorAnim.Completed += (sender, e) => lvItem.IsSelected = selected;
            }
            colorAnim.AutoReverse = true;

            colorAnim.FillBehavior = FillBehavior.Stop;

            //Begin the Animation
            sp.Background.BeginAnimation(SolidColorBrush.ColorProperty, colorAnim);
        }

        /// <summary>
        /// Same two-pass flash as the Border version, applied to a StackPanel's background, with
        /// the same counter handling and restored selection.
        /// </summary>
        private void AnimateGridBackGround(StackPanel sp, int counter, ListViewItem lvItem, bool selected)
        {
            var colorAnim = new ColorAnimation()
            {
                Duration = new Duration(TimeSpan.FromMilliseconds(300)),
                To = (Color)ColorConverter.ConvertFromString("#0d7ddd"),
                From = Colors.Transparent
            };

            //Set the backgorund to some brush - instead of null or none or whatever
            sp.Background = new SolidColorBrush(Colors.Transparent);


            counter++;
            if (counter < 2)
            {
                colorAnim.Completed += (sender, e) => AnimateGridBackGround(sp, counter, lvItem, selected);
            }
            else
            {
                colorAnim.Completed += (sender, e) => lvItem.IsSelected = selected;
            }
            colorAnim.AutoReverse = true;

            colorAnim.FillBehavior = FillBehavior.Stop;

            //Begin the Animation
            sp.Background.BeginAnimation(SolidColorBrush.ColorProperty, colorAnim);
        }

        private void ChannelActionButtons_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Walks up from the button looking for the nearest StackPanel, giving up after 101
                // steps; a null result means none was found and no animation runs.
                DependencyObject sourceControl = sender as Button;
                uint counter = 0;
                while (sourceControl != null)
                {
                    if (counter > 100)
                    {
                        sourceControl = null;
                        break;
                    }
                    sourceControl = VisualTreeHelper.GetParent(sourceControl);
                    if (sourceControl is StackPanel)
                    {
                        break;
                    }
                    counter++;
                }

                StackPanel sp = sourceControl as StackPanel;
                if (sp != null)
                {
                    ListViewItem lvItem = GetListViewItem(sender as Button);

                    // Selection is cleared while the flash runs, and the earlier value is handed
                    // to the animation, which puts it back when the second pass ends.
                    bool selected = lvItem.IsSelected;
                    lvItem.IsSelected = false;

                    AnimateGridBackGround(sp, 0, lvItem, selected);

                }
            }
            catch (Exception)
            {
            }
        }

        private void ChannelDetailsActionButtons_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same search as the channel handler but for the nearest Border, which is then
                // animated with the Border version of the flash.
                DependencyObject sourceControl = sender as Button;
                uint counter = 0;
                while (sourceControl != null)
                {
                    if (counter > 100)
                    {
                        sourceControl = null;
                        break;
                    }
                    sourceControl = VisualTreeHelper.GetParent(sourceControl);
                    if (sourceControl is Border)
                    {
                        break;
                    }
                    counter++;
                }

                Border border = sourceControl as Border;
                if (border != null)
                {
                    ListViewItem lvItem = GetListViewItem(sender as Button);

                    bool selected = lvItem.IsSelected;
                    lvItem.IsSelected = false;

                    AnimateBorderBackGround(border, 0, lvItem, selected);

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the nearest ListViewItem above source, or null. Checking starts with source's
        /// parent, so source itself is never returned, and at most 101 parents are checked.
        /// </summary>
        private ListViewItem GetListViewItem(DependencyObject source)
        {
            DependencyObject sourceControl = source;
            uint counter = 0;
            while (sourceControl != null)
            {
                if (counter > 100)
                {
                    sourceControl = null;
                    break;
                }
                sourceControl = VisualTreeHelper.GetParent(sourceControl);
                if (sourceControl is ListViewItem)
                {
                    break;
                }
                counter++;
            }
            return sourceControl as ListViewItem;
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var clVm = DataContext as ClipboardTabViewModel;
            if (clVm == null) return;
            // XButton1 and XButton2 are the mouse's side buttons, mapped to the view model's back
            // and forward commands.
            if (e.ChangedButton == MouseButton.XButton1)
            {
                clVm.GoBackCommand.Execute(null);
            }else if(e.ChangedButton == MouseButton.XButton2)
            {
                clVm.GoForwardCommand.Execute(null);
            }
        }
    }
}
