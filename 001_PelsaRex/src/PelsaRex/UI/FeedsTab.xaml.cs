/*
 * Code-behind for a feeds view that shows the same items in two list views, a tile layout and a
 * list layout, backed by a FeedsTabViewModel. Selection in either list is copied into the view
 * model and mirrored to the other list, and a shared flag in UIHelper stops the mirroring from
 * re-entering itself. Both lists use one context menu resource. Before it opens, the first
 * selected feed's conversion profile is put at the top of its output-format submenu, and the menu
 * is suppressed over bare scroll area. Mouse side buttons drive back and forward navigation.
 */
using VD.Core.Conversion;
using VD.Core.Models;
using PelsaRex.Instrumentation;
using PelsaRex.UI.Controls;
using PelsaRex.UI.Helpers;
using PelsaRex.ViewModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace PelsaRex.UI
{
    /// <summary>
    ///     Interaction logic for FeedsTab.xaml
    /// </summary>
    public partial class FeedsTab : UserControl
    {
        public FeedsTab()
        {
            InitializeComponent();
            InitLogList();
        }

        private void InitLogList()
        {
            messagesList.Items.SortDescriptions.Add(new SortDescription("Occured", ListSortDirection.Descending));
        }


        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Nothing happens unless the DataContext is a FeedsTabViewModel; the side buttons then
            // map to its back and forward commands.
            if (!(DataContext is FeedsTabViewModel vm)) return;

            // XButton1 == Back
            if (e.ChangedButton == MouseButton.XButton1)
            {
                vm.GoBackCommand.Execute(null);
            }
            // XButton2 == Forward
            else if (e.ChangedButton == MouseButton.XButton2)
            {
                vm.GoForwardCommand.Execute(null);
            }
        }

        /// <summary>
        /// Same fill rule as the browser tab's message list. Every column but the last is
        /// subtracted from the list width, fixed columns by FixedWidth and the others by
        /// ActualWidth, and the last column gets the rest, never less than 0.
        /// </summary>
        private void MessagesList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ListView lv = sender as ListView;
            GridView g = lv.View as GridView;
            double remainWidth = lv.ActualWidth;

            if (g.Columns.Count > 1)
            {
                for (int i = 0; i < g.Columns.Count - 1; i++)
                {
                    if (g.Columns[i] is FixedWidthColumn)
                    {
                        remainWidth -= ((FixedWidthColumn)g.Columns[i]).FixedWidth;
                    }
                    else
                    {
                        remainWidth -= g.Columns[i].ActualWidth;
                    }
                }
            }

            g.Columns[g.Columns.Count - 1].Width = System.Math.Max(0, remainWidth);
        }

        private void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking on empty area shoud unselect all.
            HitTestResult r = VisualTreeHelper.HitTest(sender as ListView, e.GetPosition(sender as ListView));
            // Selection is cleared only when the nearest Control found above the hit visual is a
            // Selector such as the list itself; when that nearest Control is anything else the
            // selection stays.
            var parentControl = r.VisualHit.GetParentOfType<Control>();
            if (parentControl is Selector)
            {
                (sender as Selector).SelectedItem = null;
            }
        }

        private void TileVideoItems_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            FeedsTabViewModel viewmodel = DataContext as FeedsTabViewModel;
            if (viewmodel != null)
            {
                // While a feed group is expanded the handler returns here, so the menu opens
                // without the profile insertion and without the empty-area check below.
                if (viewmodel.ExpandedFeedGroup != null)
                    return;
            }

            ContextMenu menu = FindResource("FeedsContextMenu") as ContextMenu;
            if (menu != null && viewmodel != null)
            {
                if (viewmodel.SelectedItems != null && viewmodel.SelectedItems.Count > 0)
                {
                    // Only the first selected item's profile is used, looked up by identity among
                    // all ConversionProfileManager groups; with no match the submenu is left as it
                    // is.
                    var profileId = viewmodel.SelectedItems[0].Feed.ConversionProfileIdentity;

                    var selectedProfile = ConversionProfileManager.Instance.Groups.ToList().Where(g => g.Identity == profileId)
                        .FirstOrDefault();

                    if(selectedProfile != null)
                    {
                        // Relies on the fourth entry of FeedsContextMenu being a MenuItem whose
                        // ItemsSource is a List<ProfileGroup>. The profile is inserted at index 0,
                        // and a change notification for OutputFormats is then raised through the
                        // view model.
                        MenuItem selectOutputMenuItem = menu.Items[3] as MenuItem;
                        (selectOutputMenuItem.ItemsSource as List<ProfileGroup>).Insert(0, selectedProfile);
                        viewmodel.NotifyProperty("OutputFormats");
                    }
                }
            }

            // The cursor point is tested against the tile list first and against the list layout
            // only when the tile list gives no hit.
            Point p = new Point(e.CursorLeft, e.CursorTop);
            HitTestResult hit = System.Windows.Media.VisualTreeHelper.HitTest(TileVideoItems, p);
            if (hit == null)
            {
                hit = System.Windows.Media.VisualTreeHelper.HitTest(ListVideoItems, p);
            }

            // When the hit visual is a ScrollViewer itself rather than an element inside an item,
            // the event is marked handled, which keeps the context menu from opening there.
            bool shouldHandleOpening = hit != null && hit.VisualHit != null && hit.VisualHit is ScrollViewer;

            if (shouldHandleOpening)
            {
                e.Handled = true;
            }
        }

        private void TileVideoItems_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if ((e.OriginalSource as ScrollViewer) == null) return;
            ScrollViewer scrollViewer = e.OriginalSource as ScrollViewer;
            if (scrollViewer == null)
                return;

            // ApplyTemplate makes sure the template is applied before FindName looks up the
            // vertical scroll bar part.
            scrollViewer.ApplyTemplate();
            ScrollBar sb =
                scrollViewer.Template.FindName("PART_VerticalScrollBar", scrollViewer) as ScrollBar;
            if (sb == null)
                return;

            OnLazyScroll(sb);
        }

        private void OnLazyScroll(ScrollBar sb)
        {
            // Detect if the user scrolled all the way to the lower area of the parent scrollviewer.
            if (sb.Orientation == Orientation.Vertical && sb.Value == sb.Maximum)
            {
                FeedsTabViewModel vm = DataContext as FeedsTabViewModel;
                if (vm == null || vm.Items.Count == 0) return;
            }
        }

        private void TileVideoItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This code is called from several points of the control lifecyle.
            // this prevents this piece of code from being called from them and breaking the sync
            if (UIHelper.LVSelectionSyncing) return;
            UIHelper.LVSelectionSyncing = true;

            var lv = sender as ListView;
            FeedsTabViewModel ftab = (FeedsTabViewModel)DataContext;
            // The view model gets a fresh collection built from the sender's current selection,
            // replacing the previous collection rather than updating it.
            ftab.SelectedItems = new ObservableCollection<FeedItemInfo>(lv.SelectedItems.Cast<FeedItemInfo>()
                .ToList());

            // The list that raised the event is the source, and the other list is made to match
            // it; the flag set above keeps the selection changes this causes from running this
            // handler again.
            switch (((ListView)sender).Name)
            {
                case "TileVideoItems":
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

            UIHelper.LVSelectionSyncing = false;
        }

        private void ListBoxItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // Dragging over items with the left button held selects each item the pointer enters.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                ListBoxItem item = (ListBoxItem)sender;
                item.IsSelected = true;
            }
        }

        /// <summary>
        /// Walks up the visual tree from the clicked button to its row container, and does nothing
        /// if none is found. That row becomes the only selection in both lists so the menu commands
        /// act on it, and then the shared menu is opened from code rather than by a right click.
        /// </summary>
        private void MoreButton_Click(object sender, RoutedEventArgs e)
        {
            Visual v = sender as Visual;
            while (v != null && !(v is ListViewItem))
            {
                v = v.GetParentOfType<Visual>();
            }

            if (v is ListViewItem)
            {
                TileVideoItems.UnselectAll();
                ListVideoItems.UnselectAll();
                (v as ListViewItem).IsSelected = true;
                ContextMenu menu = FindResource("FeedsContextMenu") as ContextMenu;
                // The row's list, not the button, is the menu's target: it gives the menu the tab's
                // view model as DataContext and the SelectedItem that Play passes.
                menu.PlacementTarget = ItemsControl.ItemsControlFromItemContainer((ListViewItem)v);
                menu.IsOpen = true;
            }
        }
    }
}
