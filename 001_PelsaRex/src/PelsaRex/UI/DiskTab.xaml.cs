/*
 * Code-behind for a WPF control with a message list. The constructor sorts that list by its
 * Occured property. Event handlers stretch the list's last grid column to fill the width the other
 * columns leave, and clear a list's selection on left mouse presses.
 */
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
    /// Interaction logic for DiskTab.xaml
    /// </summary>
    public partial class DiskTab : UserControl
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        public DiskTab()
        {
            InitializeComponent();

            // Must run after InitializeComponent, which creates messagesList.
            InitLogList();
        }

        /// <summary>
        /// Message list settings
        /// </summary>
        private void InitLogList()
        {
            // The sort is set on the Items view, so items show highest Occured value first
            // whatever order they are added in.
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
            // With a single column the loop is skipped and that column takes the whole width.
            if (gv.Columns.Count > 1)
            {
                // E.g. a 500-wide list with a FixedWidthColumn of 100 and a 150-wide column leaves
                // 250 for the last column; a FixedWidthColumn counts its FixedWidth, not its
                // ActualWidth.
                for (int i = 0; i < gv.Columns.Count - 1; i++)
                    if (gv.Columns[i] is FixedWidthColumn)
                        totalWidth -= ((FixedWidthColumn)gv.Columns[i]).FixedWidth;
                    else totalWidth -= gv.Columns[i].ActualWidth; //The size of last column can be changed
            }
            // Max clamps to 0 when the other columns are wider than the list.
            gv.Columns[gv.Columns.Count - 1].Width = System.Math.Max(0, totalWidth);
        }

        private void listView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var hit = System.Windows.Media.VisualTreeHelper.HitTest(this, e.GetPosition(this));
            var parent = hit.VisualHit.GetParentOfType<Control>();

            // Selection is cleared only when the nearest Control ancestor of the hit visual is a
            // ListView or another ListBox.
            if (parent is ListView ownerListBox1)
            {
                ((ListView)sender).SelectedItem = null;
            }
            else if (parent is ListBox ownerListBox2)
            {
                ((ListBox)sender).SelectedItem = null;
            }
        }
    }
}
