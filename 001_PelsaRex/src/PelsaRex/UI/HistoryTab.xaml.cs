/*
 * Code-behind for a history view that holds a messages list and two views of the same cached video
 * items (boxVideoItems and boxVideoList), which are driven by a HistoryTabViewModel taken from
 * DataContext. Selection changes in either video view are copied into the view model's
 * SelectedItems and mirrored into the other view, with a shared UIHelper flag stopping the
 * mirroring from feeding back into itself. Mouse, keyboard and scroll handlers turn input into
 * view model calls: keyword filtering, back and forward navigation, and loading further results
 * when a list is scrolled to its end. Action buttons inside items flash their container's
 * background twice and restore the item's selection when the flashing ends.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using VD.Core.Cache;
using PelsaRex.Instrumentation;
using PelsaRex.UI.Controls;
using PelsaRex.UI.Enums;
using PelsaRex.UI.Helpers;
using PelsaRex.ViewModel;

namespace PelsaRex.UI
{
    /// <summary>
    /// Interaction logic for HistoryTab.xaml
    /// </summary>
    public partial class HistoryTab : UserControl
    {
        /// <summary>
        /// Set once the default history filter has been applied, so that later Loaded events, which
        /// WPF raises again each time the control is put back into the visual tree, leave the
        /// user's filter alone.
        /// </summary>
        private bool _defaultValueSpecified = false;

        public HistoryTab()
        {
            InitializeComponent();
            // Runs after InitializeComponent because messagesList only exists once the XAML has
            // been loaded.
            InitLogList();
            this.Loaded += Tab_Loaded;
        }



        private void cmbSearchSites_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Return applies the typed text, so the keyword filter does not change while the
            // user is still typing.
            if (e.Key == Key.Return)
            {
                HistoryTabViewModel vm = DataContext as HistoryTabViewModel;
                if (vm != null)
                {
                    vm.KeywordFilter = ((ComboBox)sender).Text;
                }
            }
        }

        private void InitLogList()
        {
            // Keeps the messages list ordered by descending Occured value, whatever order the
            // items arrive in.
            messagesList.Items.SortDescriptions.Add(new SortDescription("Occured", ListSortDirection.Descending));
        }

        /// <summary>
        /// Gives the last column whatever width the earlier columns leave over. For example, with a
        /// list 800 wide, a FixedWidthColumn of 120 and a column whose actual width is 200, the
        /// last column gets 800 - 120 - 200 = 480.
        /// </summary>
        private void messagesList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var lv = sender as ListView;
            var gridView = lv.View as GridView;

            var workingWidth = lv.ActualWidth;

            if (gridView.Columns.Count > 1)
            {
                for (var i = 0; i < gridView.Columns.Count-1; i++)
                {
                    if (gridView.Columns[i] is FixedWidthColumn)
                    {
                        // FixedWidthColumn reports its intended width through FixedWidth, and that
                        // value is used here instead of ActualWidth.
                        workingWidth -= ((FixedWidthColumn)gridView.Columns[i]).FixedWidth;
                    }
                    else {
                        workingWidth -= gridView.Columns[i].ActualWidth;
                    }
                }
            }
       
            // Clamped at zero so that a list narrower than its other columns does not produce a
            // negative width.
            gridView.Columns[gridView.Columns.Count - 1].Width = Math.Max(0, workingWidth);
        }

        private void Tab_Loaded(object sender, RoutedEventArgs e) {

            // If DataContext is not yet a HistoryTabViewModel, the flag stays false and a later
            // Loaded event tries again.
            if (!_defaultValueSpecified) {
                if (this.DataContext != null && this.DataContext is HistoryTabViewModel) {
                    // The two assignments below leave the filter at All after it has held a
                    // different value, rather than possibly setting the same value it already has.
                    _defaultValueSpecified = true;

                    ((HistoryTabViewModel)this.DataContext).HistoryFilter = HistoryStates.Videos;
                    ((HistoryTabViewModel)this.DataContext).HistoryFilter = HistoryStates.All;
                }
            }
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse press that reaches the control clears both video selections, even when
            // there is no view model.
            boxVideoItems.SelectedItem = null;
            boxVideoList.SelectedItem = null;

            HistoryTabViewModel vm = DataContext as HistoryTabViewModel;
            if (vm == null)
                return;
            // XButton1 and XButton2 are the side buttons on a mouse, and they map to back and
            // forward navigation.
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
        /// Deselect items
        /// </summary>
        private void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Finds the visual under the pointer and, through it, the nearest control, so that a
            // press on the list's empty area can be told apart from a press inside an item.
            HitTestResult r = VisualTreeHelper.HitTest((ListView)sender, e.GetPosition((ListView)sender));

            Control clickedControl = r.VisualHit.GetParentOfType<Control>();
            if (clickedControl is Selector)
            {
                ((Selector)sender).SelectedItem = null;
            }
        }

        private void BoxVideoItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Set while one view is being mirrored into the other; without this early return, the
            // selection changes made by the mirroring would run this handler again.
            if (UIHelper.LVSelectionSyncing)
                return;

            UIHelper.LVSelectionSyncing = true;


            ListView lv = sender as ListView;

            HistoryTabViewModel vm = (HistoryTabViewModel)this.DataContext;

            // Removals are handled before additions, and the Contains checks keep SelectedItems
            // free of duplicates when both views report the same item.
            foreach (var i in e.RemovedItems)
            {
                CacheItem item = i as CacheItem;
                if (vm.SelectedItems.Contains(item))
                {
                    vm.SelectedItems.Remove(item);
                }
            }

            foreach (var i in e.AddedItems)
            {
                CacheItem item = i as CacheItem;
                if (!vm.SelectedItems.Contains(item))
                {
                    vm.SelectedItems.Add(item);
                }
            }


            // The selection is copied from the view that raised the event to the other view, so
            // the tile and list modes show the same selection.
            switch (((ListView)sender).Name)
            {
                case "boxVideoItems":
                    if (boxVideoItems.SelectedItems != boxVideoList.SelectedItems)
                    {
                        UIHelper.SyncListviewSelection(boxVideoItems, boxVideoList);
                    }
                    break;
                case "boxVideoList":
                    if (boxVideoList.SelectedItems != boxVideoItems.SelectedItems)
                    {
                        UIHelper.SyncListviewSelection(boxVideoList, boxVideoItems);
                    }
                    break;
            }


            // The flag is cleared only after mirroring, because the mirroring raises
            // SelectionChanged on the other view while the flag is still set.
            UIHelper.LVSelectionSyncing = false;
        }

        private void BoxVideoItems_ContextMenuOpening(object sender, ContextMenuEventArgs e){
            var pos = new Point(e.CursorLeft, e.CursorTop);
            // The cursor position is hit-tested first against the tile view, then against the list
            // view if nothing was hit there.
            var hitTestResult = VisualTreeHelper.HitTest(boxVideoItems, pos);

            if (hitTestResult == null) 
            {
                hitTestResult = VisualTreeHelper.HitTest(boxVideoList, pos);
            }
            //if Result is Null Try To get Results from the list mode type listview

            bool isRightClickingOnImage = (hitTestResult != null &&
                                  hitTestResult.VisualHit != null &&
                                  hitTestResult.VisualHit is ScrollViewer);


            // When the hit lands on the ScrollViewer itself and not on an item, marking the event
            // handled stops the context menu from opening.
            if (isRightClickingOnImage)
            {
                e.Handled = true;
            }
        }

        private void ListViewItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // With the left button held down, moving across items selects each one, so dragging
            // the pointer extends the selection.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Select the item we're dragging across.
                var itemBeingDraggedOver = sender as ListBoxItem;
                itemBeingDraggedOver.IsSelected = true;
            }
        }

        private void MoreButton_Click(object sender, RoutedEventArgs e)
        {
            var visual = sender as Visual;

            // Walks up from the button until the ListViewItem that contains it is found, or stops
            // with null when there is none.
            while (visual != null && !(visual is ListViewItem))
            {
                visual = visual.GetParentOfType<Visual>();
            }
            if (visual is ListViewItem)
            {
                // Both views are cleared so that the context menu acts only on the item whose
                // button was pressed.
                boxVideoItems.UnselectAll();
                boxVideoList.UnselectAll();

                (visual as ListViewItem).IsSelected = true;

                // The menu opens from whichever view is currently visible, and is placed on that
                // view.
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

        /// <summary>
        /// Flashes the border from transparent to a blue and back, twice. The first call passes
        /// counter 0, which becomes 1, so the Completed handler calls again. That call raises
        /// counter to 2, and its Completed handler sets lvItem.IsSelected back to the saved value.
        /// With AutoReverse, each flash takes 600 ms.
        /// </summary>
        private void AnimateBorderBackGround(Border sp, int counter, ListViewItem lvItem, bool selected)
        {


            ColorAnimation colorAnimation = new ColorAnimation()
            {
                Duration = new Duration(TimeSpan.FromMilliseconds(300)),
                To = (Color)ColorConverter.ConvertFromString("#0d7ddd"),
                From = Colors.Transparent
            };
            // A new brush is assigned because it can be animated and is not shared with other
            // elements.
            sp.Background = new SolidColorBrush(Colors.Transparent);

            counter++;
            if (counter < 2)
            {
                colorAnimation.Completed += (sender, e) =>
                {
                    AnimateBorderBackGround(sp, counter, lvItem, selected);
                };
            }
            else
            {
                colorAnimation.Completed += (sender, e) =>
                {
                    lvItem.IsSelected = selected;
                };
            }

            colorAnimation.AutoReverse = true;
            // FillBehavior.Stop returns the colour to the brush's base value, transparent, once
            // each flash ends.
            colorAnimation.FillBehavior = FillBehavior.Stop;

            sp.Background.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);
        }

        /// <summary>
        /// Does the same as AnimateBorderBackGround, but for a StackPanel: two flashes, then the
        /// item's selection is restored.
        /// </summary>
        private void AnimateGridBackGround(StackPanel sp, int counter, ListViewItem lvItem, bool selected)
        {


            ColorAnimation colorAnimation = new ColorAnimation()
            {
                Duration = new Duration(TimeSpan.FromMilliseconds(300)),
                To = (Color)ColorConverter.ConvertFromString("#0d7ddd"),
                From = Colors.Transparent
            };
            sp.Background = new SolidColorBrush(Colors.Transparent);

            counter++;
            if (counter < 2)
            {
                colorAnimation.Completed += (sender, e) =>
                {
                    AnimateGridBackGround(sp, counter, lvItem, selected);
                };
            }
            else
            {
                colorAnimation.Completed += (sender, e) =>
                {
                    lvItem.IsSelected = selected;
                };
            }

            colorAnimation.AutoReverse = true;
            colorAnimation.FillBehavior = FillBehavior.Stop;

            sp.Background.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);
        }

        private void ChannelActionButtons_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Walks up from the button to its nearest StackPanel ancestor. The counter gives
                // up after 101 non-matching ancestors, and the loop also ends when GetParent
                // returns null at the root.
                DependencyObject hit = sender as Button;
                uint counter = 0;
                while (hit != null)
                {
                    if (counter > 100)
                    {
                        hit = null;
                        break;
                    }
                    hit = VisualTreeHelper.GetParent(hit);

                    if (hit is StackPanel)
                    {
                        break;
                    }
                    else
                    {
                        counter++;
                    }
                }

                StackPanel sp = hit as StackPanel;
                if (sp != null)
                {
                    ListViewItem lvi = GetListViewItem(sender as Button);
                    // The item is deselected while its panel flashes, and the saved selection
                    // state is put back by the animation's final Completed handler.
                    bool select = lvi.IsSelected;
                    lvi.IsSelected = false;
                    AnimateGridBackGround(sp, 0, lvi, select);
                }
            }
            catch (Exception ee)
            {
                string m = ee.Message;
            }
        
        }

        /// <summary>
        /// Works like ChannelActionButtons_Click, but flashes the nearest Border ancestor instead
        /// of a StackPanel.
        /// </summary>
        private void ChannelDetailsActionButtons_Click(object sender, RoutedEventArgs e) {
            try
            {
                DependencyObject hit = sender as Button;
                uint counter = 0;
                while (hit != null)
                {
                    if (counter > 100)
                    {
                        hit = null;
                        break;
                    }

                    hit = VisualTreeHelper.GetParent(hit);

                    if (hit is Border)
                    {
                        break;
                    }
                    else
                    {
                        counter++;
                    }
                }

                Border sp = hit as Border;
                if (sp != null)
                {
                    ListViewItem lvi = GetListViewItem(sender as Button);
                    bool select = lvi.IsSelected;

                    lvi.IsSelected = false;
                    AnimateBorderBackGround(sp, 0, lvi, select);
                }

            }
            catch (Exception ee)
            {
                string m = ee.Message;
            }
        }

        /// <summary>
        /// Returns the nearest ListViewItem ancestor of source. Returns null when the root is
        /// reached or more than 100 non-matching ancestors have been passed.
        /// </summary>
        private ListViewItem GetListViewItem(DependencyObject source)
        {
            DependencyObject hit = source;
            uint counter = 0;
            while (hit != null)
            {
                if (counter > 100)
                {
                    hit = null;
                    break;
                }
                hit = VisualTreeHelper.GetParent(hit);

                if (hit is ListViewItem)
                {
                    break;
                }
                else
                {
                    counter++;
                }
            }

            return hit as ListViewItem;
        }

        private void TileVideoItems_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            object origin = e.Source;
            // OriginalSource is the ScrollViewer that actually scrolled, which may sit inside the
            // control that raised the event.
            var scrollViewer = e.OriginalSource as ScrollViewer;
            if (scrollViewer == null) return;

            // The template is applied first so that its named parts exist before FindName looks up
            // the standard vertical scroll bar.
            scrollViewer.ApplyTemplate();
            var sb = scrollViewer.Template.FindName("PART_VerticalScrollBar", scrollViewer) as ScrollBar;
            if (sb == null) return;
            OnLazyScroll(sb);
        }

        private void OnLazyScroll(ScrollBar sb)
        {
            // Loading more happens only when the vertical thumb is at the end. For example, with
            // Maximum 1500, more is loaded at Value 1500; a list with Maximum 0, which cannot
            // scroll at all, never triggers it.
            if (sb.Orientation == Orientation.Vertical && sb.Value == sb.Maximum && sb.Value > 0 && sb.Maximum > 0)
            {
                HistoryTabViewModel vm = DataContext as HistoryTabViewModel;
                // IsPullingResults keeps repeated scroll events at the bottom from starting
                // another search while one is still running, and an empty Items list never asks
                // for more.
                if (vm != null && vm.Items.Count != 0 && !vm.IsPullingResults)
                {
                    vm.ContinueSearch();
                }
            }
        }
    }
}
