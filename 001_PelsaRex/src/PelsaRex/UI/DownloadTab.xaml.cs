using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ListView = System.Windows.Controls.ListView;
using System.Windows.Threading;
using System.Windows.Interop;

using Button = System.Windows.Controls.Button;
using ListViewItem = System.Windows.Controls.ListViewItem;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;
using PelsaRex.ViewModel;
using Task = System.Threading.Tasks.Task;
using VD.Core;
using PelsaRex;
using static NLog.LogManager;
using PelsaRex.Instrumentation;
using Ellipse = System.Windows.Shapes.Ellipse;
using File = System.IO.File;
using Image = System.Windows.Controls.Image;
using NLog;
using System.IO;
using PelsaRex.UI.Controls;

namespace PelsaRex.UI
{
    /// <summary>
    /// Interaction logic for DownloadTab.xaml
    /// </summary>
    public partial class DownloadTab : UserControl
    {
        /// <summary>
        /// Set once so the filter reset in Tab_Loaded runs only the first time; Loaded fires again
        /// each time the tab is shown.
        /// </summary>
        private bool _defaultValueSpecified = false;
        /// <summary>
        /// Class constructor
        /// </summary>
        public DownloadTab()
        {
            InitializeComponent();            
            InitLogList();

            // The DataContext may not be set yet in the constructor, so filter setup waits for
            // Loaded.
            this.Loaded += Tab_Loaded;
        }

        /// <summary>
        /// Focus the url box when user clicks it
        /// </summary>
        private void cmbUrls_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            cmbUrls.Focus();
        }

        /// <summary>
        /// Message list settings
        /// </summary>
        private void InitLogList()
        {
            messagesList.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Occured", System.ComponentModel.ListSortDirection.Descending));
        }

        /// <summary>
        /// ListView size changed event
        /// </summary>
        /// <param name="sender">Link data</param>
        /// <param name="e">Arguments</param>
        private void messagesList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var lv = sender as ListView;
            var gv = lv.View as GridView;
            var totalWidth = lv.ActualWidth;
            if (gv.Columns.Count > 1)
            {
                for (int i = 0; i < gv.Columns.Count - 1; i++)
                    if (gv.Columns[i] is FixedWidthColumn)
                        totalWidth -= ((FixedWidthColumn)gv.Columns[i]).FixedWidth;
                    else totalWidth -= gv.Columns[i].ActualWidth; //The size of last column can be changed
            }
            gv.Columns[gv.Columns.Count - 1].Width = Math.Max(0, totalWidth);
        }

        /// <summary>
        /// Remove active item when user click the empty part of listbox
        /// </summary>
        private void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Hit test inside the sending list; if the nearest Control above the hit is the
            // Selector itself, the click fell on empty space rather than on an item, so the
            // selection is cleared.
            var hit = System.Windows.Media.VisualTreeHelper.HitTest((ListView)sender, e.GetPosition((ListView)sender));
            var parent = hit.VisualHit.GetParentOfType<Control>();

            if (parent is System.Windows.Controls.Primitives.Selector ownerListBox1)
            {
                ((System.Windows.Controls.Primitives.Selector)sender).SelectedItem = null;
            }            
        }
        
        /// <summary>
        /// Event handler for control loaded event
        /// </summary>
        private void Tab_Loaded(object sender, RoutedEventArgs e)
        {
            // Setting Active and then All makes the filter value actually change, so the view
            // model reacts even if All was already the stored value.
            if (_defaultValueSpecified == false &&
                this.DataContext != null && this.DataContext is DownloadTabViewModel)
            {
                _defaultValueSpecified = true;
                ((DownloadTabViewModel)this.DataContext).TaskStateFilter = Enums.DownloadStates.Active;
                ((DownloadTabViewModel)this.DataContext).TaskStateFilter = Enums.DownloadStates.All;
            }
        }

        /// <summary>
        /// Remove active item when user clicks the empty part of listbox, go back on the mouse back button
        /// </summary>
        private void UserControl_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Any mouse button clears both lists' selection before the back-button check.
            boxVideoItems.SelectedItem = null;
            boxVideoList.SelectedItem = null;

            // XButton1 is the mouse back button and goes back like the back command.
            if (e.ChangedButton == MouseButton.XButton1)
            {
                DownloadTabViewModel dataContext = this.DataContext as DownloadTabViewModel;
                if (dataContext == null) return;
                dataContext.GoBackCommand.Execute(null);
            }
        }

        /// <summary>
        /// Call double click command when user double click on item body
        /// </summary>
        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListViewItem item = sender as ListViewItem;

            // The item's DataContext is the task row; the tab's DataContext is the view model that
            // handles the double click.
            DownloadTaskViewModel task = item.DataContext as DownloadTaskViewModel;
            DownloadTabViewModel vm = this.DataContext as DownloadTabViewModel;

            vm.ExecuteDoubleClickCommand(task);
        }

        /// <summary>
        /// Select active item when mouse is moved over this item, as well as left mouse button is down
        /// </summary>
        private void ListViewItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // Dragging with the left button held selects each item the pointer passes over.
            if (e.LeftButton == MouseButtonState.Pressed)
            {                
                ListBoxItem lbi = sender as ListBoxItem;
                lbi.IsSelected = true;
            }
        }

        /// <summary>
        /// Open Context Menu
        /// </summary>
        private void MoreButton_Click(object sender, RoutedEventArgs e)
        {
            // Walk up from the button to the row holding it, so the row is selected before the
            // list's context menu opens.
            Visual visual = sender as Visual; // Get Button. 
            while (visual != null && !(visual is ListViewItem)) //Find ListViewItem for Context Menu.
                visual = visual.GetParentOfType<Visual>();

            // Open ContextMenu.
            if (visual is ListViewItem)
            {
                // Both lists are cleared so the menu acts only on the clicked row.
                boxVideoItems.UnselectAll();
                boxVideoList.UnselectAll();

                (visual as ListViewItem).IsSelected = true;
                (visual as ListViewItem).IsSelected = true;

                // Only the visible list's menu is opened; the two lists switch visibility.
                // Opened from code, the menu gets no PlacementTarget from ContextMenuService; the list
                // gives it its DataContext and the SelectedItems that Cancel passes.
                if (this.boxVideoItems.Visibility == Visibility.Visible)
                {
                    this.boxVideoItems.ContextMenu.PlacementTarget = this.boxVideoItems;
                    this.boxVideoItems.ContextMenu.IsOpen = true;
                }
                else if (this.boxVideoList.Visibility == Visibility.Visible)
                {
                    this.boxVideoList.ContextMenu.PlacementTarget = this.boxVideoList;
                    this.boxVideoList.ContextMenu.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Enable or disable the priority menu for the selected task before the context menu opens.
        /// </summary>
        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            DownloadTabViewModel dataContext = this.DataContext as DownloadTabViewModel;

            bool enableChangePriority = false;
            // Priority can change only for completed, canceled or paused tasks; with no selected
            // task the menu stays disabled.
            if (dataContext.SelectedTask != null)
            {
                if (dataContext.SelectedTask.Status == VD.Core.Enums.TaskStatus.Completed
                    || dataContext.SelectedTask.Status == VD.Core.Enums.TaskStatus.Canceled)
                {
                    enableChangePriority = true;
                }

                if (dataContext.SelectedTask.Status == VD.Core.Enums.TaskStatus.Paused)
                {
                    enableChangePriority = true;
                }
            }
            dataContext.EnablePriorityMenu = enableChangePriority;
        }

        #region Lazy load completed item
        private void boxVideoItems_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var sv = e.OriginalSource as ScrollViewer;
            if (sv == null) return;

            // The template must be applied before FindName can find the scrollbar part.
            sv.ApplyTemplate();
            var sb = sv.Template.FindName("PART_VerticalScrollBar", sv) as System.Windows.Controls.Primitives.ScrollBar;
            if (sb == null) return;

            OnLazyScroll(sb);
        }

        private void OnLazyScroll(System.Windows.Controls.Primitives.ScrollBar sb)
        {
            if (sb.Orientation == Orientation.Vertical)
            {
                // Loads more only at the very bottom; the value-above-zero checks skip a list that
                // has nothing to scroll, so loading doesn't repeat on an empty or short list.
                if (sb.Value == sb.Maximum &&
                    sb.Value > 0d && sb.Maximum > 0d)
                {
                    DownloadTabViewModel dc = this.DataContext as DownloadTabViewModel;

                    // Skipped while there are no tasks or in expanded mode.
                    if (dc != null && dc.Tasks.Count != 0
                        && !dc.ExpandedMode)
                    {
                        // Each time the bottom is reached, more finished downloads are added to
                        // the list.
                        dc.LoadCompletedOperations();
                    }
                }
            }
        }
        #endregion
    }
}
