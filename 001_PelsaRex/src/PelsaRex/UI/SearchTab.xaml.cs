/*
 * Code-behind for a WPF search tab that turns mouse, keyboard and scroll gestures into calls on
 * the SearchTabViewModel found in DataContext, plus SiteItem, a change-notifying model for one
 * search-site entry. The same video results appear in two views, TileVideoItems and
 * ListVideoItems, and a selection change in either is copied into the view model's SelectedItems
 * and then mirrored to the other view under the UIHelper.LVSelectionSyncing guard. The view
 * model's OnScrollTopRequest event scrolls both views back to the first item. Reaching the bottom
 * of a results list asks the view model to ContinueSearch. Action buttons inside items flash their
 * container's background twice before restoring the item's earlier selection.
 */
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using VD.Core.Localization;
using VD.Core.Models;
using PelsaRex.Instrumentation;
using PelsaRex.UI.Controls;
using PelsaRex.UI.Helpers;
using PelsaRex.ViewModel;

namespace PelsaRex.UI
{
    public partial class SearchTab : UserControl
    {
        /// <summary>
        /// Set by the first Loaded event that finds a SearchTabViewModel, which forces SearchTarget
        /// to Videos; later Loaded events leave the chosen target alone.
        /// </summary>
        bool _defaultValueSpecified = false;

        public SearchTab()
        {
            InitializeComponent();
            // Runs after InitializeComponent because messagesList only exists once the XAML has
            // been loaded.
            this.InitLogList();
            this.Loaded += Tab_Loaded;
            // Covers a DataContext already present at construction; DataContextChanged covers
            // contexts assigned later.
            HandleDataContext();

            this.DataContextChanged += SearchTab_DataContextChanged;

        }

        private void SearchTab_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            HandleDataContext();
        }

        /// <summary>
        /// Subscribes to the current view model's OnScrollTopRequest each time it is called with a
        /// non-null DataContext.
        /// </summary>
        private void HandleDataContext()
        {
            if (this.DataContext != null)
            {
                (this.DataContext as SearchTabViewModel).OnScrollTopRequest += SearchTab_OnScrollTopRequest;
            }
        }
        /// <summary>
        /// Scrolls the first item into view; an empty list is left untouched.
        /// </summary>
        public void ScrollToTop(ListBox list)
        {
            if (list.Items != null && list.Items.Count > 0) 
            {
                list.ScrollIntoView(list.Items[0]);
            }

        }
        /// <summary>
        /// Both views are scrolled, so whichever one is visible shows its top.
        /// </summary>
        public void ScrollToTop()
        {
            ScrollToTop(this.ListVideoItems);
            ScrollToTop(this.TileVideoItems);
        }
        private void SearchTab_OnScrollTopRequest(object sender, EventArgs e)
        {
            ScrollToTop();
        }

        /// <summary>
        /// Enter in the site combo box runs the search with a null command parameter.
        /// </summary>
        private void cmbSearchSites_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var vm = this.DataContext as SearchTabViewModel;
                if (vm != null)
                {
                    vm.ExecuteSearchCommand(null);
                }
            }
        }

        /// <summary>
        /// A click on the closed combo box focuses it and opens the drop-down; if the drop-down is
        /// already open, the click is left to the list.
        /// </summary>
        private void cmbSearchSites_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (cmbSearchSites.IsDropDownOpen)
            {
                return;
            }
            cmbSearchSites.Focus();
            cmbSearchSites.IsDropDownOpen = true;

        }

        /// <summary>
        /// The drop-down follows focus: it opens on focus and closes on LostFocus below.
        /// </summary>
        private void cmbSearchSites_GotFocus(object sender, RoutedEventArgs e)
        {
            cmbSearchSites.IsDropDownOpen = true;
        }

        private void cmbSearchSites_LostFocus(object sender, RoutedEventArgs e)
        {
            this.cmbSearchSites.IsDropDownOpen = false;
        }

        /// <summary>
        /// Clearing the selection after every change means no entry stays selected; the change back
        /// to null raises this handler once more, where setting null again changes nothing.
        /// </summary>
        private void cmbSearchSites_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.cmbSearchSites.SelectedItem = null;
        }
        private void InitLogList()
        {
            // Newest messages first, ordered by each item's Occured property.
            messagesList.Items.SortDescriptions.Add(new SortDescription("Occured", ListSortDirection.Descending));
        }

        /// <summary>
        /// Hit-tests at the click point and walks up to the nearest Control; when that is a
        /// Selector instead of an item, the click landed on empty list space and the selection is
        /// cleared.
        /// </summary>
        private void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            var result = VisualTreeHelper.HitTest(sender as ListView, e.GetPosition(sender as ListView));
            Control control = result.VisualHit.GetParentOfType<Control>();

            if (control is Selector)
            {
                (sender as ListView).SelectedItem = null;
            }
        }

        /// <summary>
        /// Sizes the last column to fill what is left: FixedWidthColumn entries count their
        /// FixedWidth and other columns their ActualWidth. Example: list width 500, a fixed column
        /// of 100 and a column 150 wide leave 250 for the last column; a negative remainder is
        /// clamped to 0, and a single column takes the whole width.
        /// </summary>
        private void MessagesList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ListView lv = sender as ListView;
            GridView gv = lv.View as GridView;

            double width = lv.ActualWidth;

            if (gv.Columns.Count > 1)
            {
                for (int i = 0; i < gv.Columns.Count - 1; i++)
                {
                    if (gv.Columns[i] is Controls.FixedWidthColumn)
                        width -= (gv.Columns[i] as Controls.FixedWidthColumn).FixedWidth;
                    else
                        width -= gv.Columns[i].ActualWidth;
                }
            }

            gv.Columns[gv.Columns.Count - 1].Width = Math.Max(0, width);
        }

        /// <summary>
        /// Marking the request handled means focusing an item never scrolls the list under the
        /// user.
        /// </summary>
        private void SearchList_OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            //prevent scroll into view while vertical scrolling is smooth
            e.Handled = true;
        }

        private void Tab_Loaded(object sender, RoutedEventArgs e)
        {
            // The type check comes before the cast, so a DataContext of another type is ignored.
            if (!_defaultValueSpecified && this.DataContext != null && this.DataContext is SearchTabViewModel)
            {
                _defaultValueSpecified = true;
                (this.DataContext as SearchTabViewModel).SearchTarget = Enums.SearchTargets.Videos;
            }
        }
        /// <summary>
        /// Relies on the template's first child being a Border whose first child is the
        /// ScrollViewer, and scrolls that viewer to the bottom.
        /// </summary>
        private void UpdateScrollBar(ListBox listBox)
        {
            if (listBox != null)
            {
                Border border = (Border)VisualTreeHelper.GetChild(listBox, 0);
                ScrollViewer scrollviewer = (ScrollViewer)VisualTreeHelper.GetChild(border, 0);
                scrollviewer.ScrollToBottom();
            }

        }

        /// <summary>
        /// The static LVSelectionSyncing flag stops re-entry: SyncListviewSelection changes the
        /// other view's selection, which raises this handler again, and that call returns at once.
        /// Removed items are dropped from vm.SelectedItems and added items are appended only when
        /// absent, so there are no duplicates. Every return path resets the flag.
        /// </summary>
        private void VideoItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (UIHelper.LVSelectionSyncing)
            {
                return;
            }

            UIHelper.LVSelectionSyncing = true;
            SearchTabViewModel vm = (SearchTabViewModel)this.DataContext;
            if (vm == null)
            {
                UIHelper.LVSelectionSyncing = false;
                return;
            }

            foreach (var vi in e.RemovedItems)
            {
                var movieInfo = vi as MovieInfo;

                if (vm.SelectedItems.Contains(movieInfo))
                {
                    vm.SelectedItems.Remove(movieInfo);
                }
            }

            foreach (var vi in e.AddedItems)
            {
                var movieInfo = vi as MovieInfo;

                if (!vm.SelectedItems.Contains(movieInfo))
                {
                    vm.SelectedItems.Add(movieInfo);
                }

            }
            // A sender that is not a ListView only updates the view model; no mirroring happens.
            if (!(sender is ListView)) { UIHelper.LVSelectionSyncing = false; return; }
            {
                // The view is chosen by its XAML Name, and the selection is copied from the sender
                // to the other view.
                switch ((sender as ListView).Name)
                {
                    case "TileVideoItems":
                        // Compares the two SelectedItems collection references, not their
                        // contents.
                        if (TileVideoItems.SelectedItems != ListVideoItems.SelectedItems)
                        {
                            UIHelper.SyncListviewSelection(TileVideoItems, ListVideoItems);
                        }
                        break;
                    case "ListVideoItems":
                        if (ListVideoItems.SelectedItems != TileVideoItems.SelectedItems)
                        {
                            UIHelper.SyncListviewSelection(ListVideoItems, TileVideoItems);
                        }
                        break;

                }
            }
            UIHelper.LVSelectionSyncing = false;



        }

        /// <summary>
        /// Any mouse-down that reaches the control clears the single selection in both views; the
        /// XButton1 and XButton2 side buttons then run the back and forward commands.
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TileVideoItems.SelectedItem = null;
            ListVideoItems.SelectedItem = null;

            var vm = this.DataContext as SearchTabViewModel;
            if (vm == null) return;
            if (e.ChangedButton == MouseButton.XButton1)
            {
                    vm.GoBackCommand.Execute(null);
            }
            else if (e.ChangedButton == MouseButton.XButton2)
            {
                    vm.GoForwardCommand.Execute(null);
            }

        }

        /// <summary>
        /// Items 2 and 4 of the searchContextMenu resource are shown only when the view model
        /// allows play and follow; the follow entry's header becomes Unsubscribe when the first
        /// selected item's LinkUrl is already followed. The cursor point is then hit-tested in the
        /// tile view, falling back to the list view, and a hit on a ScrollViewer cancels the menu
        /// so right-clicking the scroll area opens nothing.
        /// </summary>
        private void TileVideoItems_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var contextMenu = FindResource("searchContextMenu") as ContextMenu;
            if (contextMenu!=null)
            {
                SearchTabViewModel vm = this.DataContext as SearchTabViewModel;
                (contextMenu.Items[4] as MenuItem).Visibility = vm.CanMenuFollow() ? Visibility.Visible : Visibility.Collapsed;
                (contextMenu.Items[2] as MenuItem).Visibility = vm.CanMenuPlay() ? Visibility.Visible : Visibility.Collapsed;

                if (vm.CanMenuFollow())
                {
                    (contextMenu.Items[4] as MenuItem).Header = vm.IsUrlFollowed(vm.SelectedItems[0].LinkUrl) ? LocExtension.GetString("Unsubscribe") : LocExtension.GetString("FollowButton");
                }
            }
            var point = new Point(e.CursorLeft,e.CursorTop);

            var _hitTestResult = VisualTreeHelper.HitTest(TileVideoItems, point);
            if(_hitTestResult==null)
            {
                _hitTestResult = VisualTreeHelper.HitTest(ListVideoItems, point);
            }
            var _scrollBarClicked = _hitTestResult != null && _hitTestResult.VisualHit != null && _hitTestResult.VisualHit is ScrollViewer;
            if (_scrollBarClicked)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Walks up from the button with GetParentOfType until it reaches a ListViewItem or null,
        /// makes that item the only selection in both views, and opens the context menu of
        /// whichever view is visible, tile view first.
        /// </summary>
        private void MoreButton_Click(object sender, RoutedEventArgs e)
        {
            Visual vis = sender as Visual;
            while (vis != null && !(vis is ListViewItem))
            {
                vis = vis.GetParentOfType<Visual>();
            }
            if (vis is ListViewItem)
            {
                TileVideoItems.UnselectAll();
                ListVideoItems.UnselectAll();

                (vis as ListViewItem).IsSelected = true;
                if (TileVideoItems.Visibility == Visibility.Visible)
                {
                    TileVideoItems.ContextMenu.PlacementTarget = TileVideoItems;
                    TileVideoItems.ContextMenu.IsOpen = true;
                }
                else if (ListVideoItems.Visibility == Visibility.Visible)
                {
                    ListVideoItems.ContextMenu.PlacementTarget = ListVideoItems;
                    ListVideoItems.ContextMenu.IsOpen = true;
                }

            }
        }

        /// <summary>
        /// Dragging with the left button held selects each item the pointer enters.
        /// </summary>
        private void ListBoxItem_MouseEnter(object sender, MouseEventArgs e)
        {

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var item = sender as ListBoxItem;
                item.IsSelected = true;
            }
        }

        /// <summary>
        /// Puts a fresh transparent brush on the border and animates it to #0d7ddd and back, 300 ms
        /// each way; FillBehavior.Stop returns it to transparent afterwards. Trace from counter 0:
        /// it becomes 1, below 2, so Completed starts a second pass; that pass makes it 2, so its
        /// Completed sets lvItem.IsSelected back to the saved value. The result is two flashes,
        /// then the selection is restored.
        /// </summary>
        private void AnimateBorderBackGround(Border sp, int counter,
            ListViewItem lvItem, bool selected)
        {
            //animate to blue
            var myColorAnimation1 = new ColorAnimation
            {
                Duration = new Duration(TimeSpan.FromMilliseconds(300)),
                To = (Color)ColorConverter.ConvertFromString("#0d7ddd"),
                From = Colors.Transparent,
            };

            sp.Background = new SolidColorBrush(Colors.Transparent);


            counter++;

            if (counter < 2)
            {
                myColorAnimation1.Completed += (sender, e) =>
                {
                    AnimateBorderBackGround(sp, counter, lvItem, selected);
                };
            }
            else
            {
                myColorAnimation1.Completed += (sender, e) => { lvItem.IsSelected = selected; };
            }

            myColorAnimation1.AutoReverse = true;
            myColorAnimation1.FillBehavior = FillBehavior.Stop;

            sp.Background.BeginAnimation(SolidColorBrush.ColorProperty, myColorAnimation1);
        }

        /// <summary>
        /// Same two-flash sequence as AnimateBorderBackGround, applied to a StackPanel background.
        /// </summary>
        private void AnimateGridBackGround(StackPanel sp, int counter,
            ListViewItem lvItem, bool selected)
        {
            //animate to blue
            var myColorAnimation1 = new ColorAnimation
            {
                Duration = new Duration(TimeSpan.FromMilliseconds(300)),
                To = (Color)ColorConverter.ConvertFromString("#0d7ddd"),
                From = Colors.Transparent,
            };

            sp.Background = new SolidColorBrush(Colors.Transparent);


            counter++;

            if (counter < 2)
            {
                myColorAnimation1.Completed += (sender, e) =>
                {
                    AnimateGridBackGround(sp, counter, lvItem, selected);
                };
            }
            else
            {
                myColorAnimation1.Completed += (sender, e) => { lvItem.IsSelected = selected; };
            }

            myColorAnimation1.AutoReverse = true;
            myColorAnimation1.FillBehavior = FillBehavior.Stop;

            sp.Background.BeginAnimation(SolidColorBrush.ColorProperty, myColorAnimation1);
        }
        /// <summary>
        /// Finds the nearest StackPanel above the clicked button and its enclosing ListViewItem.
        /// The item is deselected so the flash is visible, and the saved selection is handed to the
        /// animation to restore. Any exception, such as the button having no enclosing
        /// ListViewItem, is swallowed and the click does nothing.
        /// </summary>
        private void ChannelActionButtons_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DependencyObject depObj = sender as Button;

                // Caps the upward walk: once safeCounter passes 100, after 101 parent steps, the
                // search gives up with null.
                uint safeCounter = 0;
                while (depObj != null)
                {
                    if (safeCounter > 100)
                    {
                        depObj = null;
                        break;
                    }
                    depObj = System.Windows.Media.VisualTreeHelper.GetParent(depObj);
                    if (depObj is StackPanel)
                    {
                        break;
                    }
                    safeCounter++;
                }


                var sp = depObj as StackPanel;
                if (sp != null)
                {

                    var item = GetListViewItem(sender as Button);
                    var isSelected = item.IsSelected;
                    item.IsSelected = false;

                    AnimateGridBackGround(sp, 0, item, isSelected);

                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Same flow as ChannelActionButtons_Click, but it flashes the nearest Border ancestor
        /// instead of a StackPanel.
        /// </summary>
        private void ChannelDetailsActionButtons_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DependencyObject depObj = sender as Button;

                uint safeCounter = 0;
                while (depObj != null)
                {
                    if (safeCounter > 100)
                    {
                        depObj = null;
                        break;
                    }
                    depObj = System.Windows.Media.VisualTreeHelper.GetParent(depObj);
                    if (depObj is Border)
                    {
                        break;
                    }
                    safeCounter++;
                }


                var border = depObj as Border;
                if (border != null)
                {
                    var item = GetListViewItem(sender as Button);
                    var isSelected = item.IsSelected;
                    item.IsSelected = false;

                    AnimateBorderBackGround(border, 0, item, isSelected);

                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Returns the nearest ListViewItem strictly above source, since the first step already
        /// moves to the parent; it returns null if the tree root is reached or 101 steps pass
        /// without a match.
        /// </summary>
        private ListViewItem GetListViewItem(DependencyObject source)
        {
            DependencyObject depObj = source;


            uint safeCounter = 0;
            while (depObj != null)
            {
                if (safeCounter > 100)
                {
                    depObj = null;
                    break;
                }
                depObj = VisualTreeHelper.GetParent(depObj);
                if (depObj is ListViewItem)
                {
                    break;
                }
                safeCounter++;
            }
            return depObj as ListViewItem;
        }

        /// <summary>
        /// Closes the site drop-down when the search popup button is clicked.
        /// </summary>
        private void SearchPopupButton_Click(object sender, RoutedEventArgs e)
        {
            cmbSearchSites.IsDropDownOpen = false;
        }

        
        /// <summary>
        /// Resets the scroll bar of virtualized ListView.
        /// ListView.ScrollIntoView() does not work after ItemsSource of a virtualized ItemsControl 
        /// (ListViewis derived from ItemsControl) , to solve this issue this method should be called
        /// </summary>
        public void ResetScroll()
        {
            ResetScroll(TileVideoItems);
            ResetScroll(ListVideoItems);
        }

        /// <summary>
        /// Assumes the ListView's first visual child is a Decorator wrapping the ScrollViewer; if
        /// the template is not in place yet, the exception is ignored and no scrolling happens.
        /// </summary>
        private void ResetScroll(ListView lv)
        {
            try
            {
                //get reference to scrollviewer
                Decorator decorator =VisualTreeHelper.GetChild(lv, 0) as Decorator;
                ScrollViewer scrollViewer = decorator.Child as ScrollViewer;

                //safe scroll to top
                scrollViewer.ScrollToHome();
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// Takes the ScrollViewer that raised the event, makes sure its template is applied so
        /// PART_VerticalScrollBar can be found, and hands that bar to OnLazyScroll; other sources
        /// are ignored.
        /// </summary>
        private void TileVideoItems_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var sw = e.OriginalSource as ScrollViewer;
            if (sw == null) return;
            sw.ApplyTemplate();

            if (!(sw.Template.FindName("PART_VerticalScrollBar", sw) is ScrollBar sb)) return;
            OnLazyScroll(sb);
        }

        /// <summary>
        /// Loads the next page only when a vertical bar sits at its maximum and both values are
        /// positive. Example: Maximum 1200 and Value 1200 call ContinueSearch, while Maximum 0
        /// (content that does not scroll) does nothing, so a short first page does not trigger
        /// paging. An empty Items list also skips paging.
        /// </summary>
        private void OnLazyScroll(ScrollBar sb)
        {
            if (sb.Orientation == Orientation.Vertical
                && sb.Value == sb.Maximum
                && sb.Value > 0
                && sb.Maximum > 0)
            {
                var vm= this.DataContext as SearchTabViewModel;
                if (vm == null || vm.Items.Count == 0)
                {
                    return;
                }

                vm.ContinueSearch();
            }
        }

        /// <summary>
        /// The combo's toggle button closes the drop-down and then runs the search, like Enter
        /// does.
        /// </summary>
        private void comboBoxToggleButton_Click(object sender, RoutedEventArgs e)
        {
            cmbSearchSites.IsDropDownOpen = false;
            var vm = this.DataContext as SearchTabViewModel;
            if (vm != null)
            {
                vm.ExecuteSearchCommand(null);
            }
        }

        /// <summary>
        /// Clears the search criteria through the view model when one is present.
        /// </summary>
        private void comboBoxCloseButton_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as SearchTabViewModel;
            if (vm != null)
            {
                vm.ClearCriteria();
            }

        }
    }

    /// <summary>
    /// Change-notifying model for one search-site entry. The full constructor writes backing fields
    /// directly, so it raises no change notifications and no Checked event.
    /// </summary>
    public class SiteItem : VD.Core.Common.Notifier
    {
        #region Properties
        public SiteItem() { }
        public SiteItem(string header, string siteName, bool isChecked, bool isPlaylistSearch, bool isUsernameSearch)
        {
            _header = header;
            _isChecked = isChecked;
            _siteName = siteName;
            IsPlaylistSearch = isPlaylistSearch;
            IsUsernameSearch = isUsernameSearch;
        }
        
        private string _header;
        public string Header
        {
            get
            { return _header; }
            set
            {
                _header = value;
                NotifyPropertyChanged("Header");
            }
        }
        private string _icon;
        public string Icon
        {
            get
            { return _icon; }
            set
            {
                _icon = value;
                NotifyPropertyChanged("Icon");
            }
        }
        
        private bool _isChecked;

        public event EventHandler Checked;

        /// <summary>
        /// The setter notifies and raises Checked on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool IsChecked
        {
            get
            { return _isChecked; }
            set
            {
                _isChecked = value;
                NotifyPropertyChanged("IsChecked");
                OnChecked();
            }
        }

        public bool IsPlaylistSearch { get; set; }

        public bool IsUsernameSearch { get; set; }
        private string _siteName;
        public string SiteName
        {
            get
            { return _siteName; }
            set
            {
                _siteName = value;
                NotifyPropertyChanged("SiteName");
            }
        }
        #endregion
        #region EventRaiser
        /// <summary>
        /// The null-conditional call means an item with no Checked subscribers raises nothing.
        /// </summary>
        private void OnChecked()
        {
            Checked?.Invoke(this, new EventArgs());
        }
        #endregion
    }


}
