/*
 * Hosts a WebView2 browser pane together with a URL box and a message list sorted newest first.
 * Construction starts browser setup asynchronously: it creates a WebView2 environment whose user
 * data lives in a PelsaRex folder under the app root, then loads a fixed start page. The start
 * page's address is shown to the user as a homepage label. When a navigation completes, either
 * that label or the real address is written into the view model's Location, and the URL box
 * handlers clear or restore the label around editing. The browser is hidden while a dialog opens
 * and shown again when one closes.
 */
using PelsaRex.UI.Controls;
using PelsaRex.ViewModel;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelsaRex.UI
{
    /// <summary>
    ///     Interaction logic for BrowserTab.xaml
    /// </summary>
    public partial class BrowserTab : UserControl
    {
        private bool _disableRefresh;

        public BrowserTab()
        {
            this.InitializeComponent();

            InitializeBrowser();

            // Dialogs should hide the browser so the damn thing does not overlap the dialogs
            DialogManager.DialogOpened += DialogManager_DialogOpened;
            DialogManager.DialogClosed += DialogManager_DialogClosed;
            InitLogList();
        }

        /// <summary>
        /// Each read checks for the folder and creates it when it is missing, so every read may
        /// touch the file system; it serves as the WebView2 user data folder.
        /// </summary>
        public static string LocalAppData
        {
            get
            {
                var appCachePath = Path.Combine(VD.Core.Common.NativeImplementation.FileAccess.GetAppRootFolder(), "PelsaRex");
                if (!VD.Core.Common.NativeImplementation.FileAccess.FolderExists(appCachePath))
                    VD.Core.Common.NativeImplementation.FileAccess.CreateFolder(appCachePath);
                return appCachePath;
            }
        }
        /// <summary>
        /// Runs as async void from the constructor, so construction returns before the environment
        /// exists and the control only gets its environment after CreateAsync completes.
        /// </summary>
        private async void InitializeBrowser()
        {
            // Ensures that when the browser host is loaded, we have a core web view 2
            var environment = await CoreWebView2Environment.CreateAsync(null, LocalAppData);
            if (browserHost != null)
            {
                // The calls on browserHost go through the control's dispatcher, which owns the
                // control.
                Dispatcher.Invoke(() =>
                {
                    browserHost.EnsureCoreWebView2Async(environment);
                    browserHost.Source = new System.Uri(@"https://browse.example/tabs/browse/v5/index.php");
                });
            }
        }

        public WebView2 Browser => browserHost;

        public bool DisableRefresh
        {
            get => _disableRefresh;
            set
            {
                // Assigning the current value returns at once, so repeated assignments of false do
                // not invalidate the layout again.
                if (_disableRefresh == value)
                    return;

                _disableRefresh = value;

                //Force a refresh of the layout when coming back.
                if (_disableRefresh == false)
                {
                    this.InvalidateArrange();
                    this.InvalidateMeasure();
                    this.InvalidateVisual();
                }
            }
        }

        private void DialogManager_DialogClosed(object sender, DialogStateChangedEventArgs e)
        {
            Browser.Visibility = Visibility.Visible;
        }

        private void DialogManager_DialogOpened(object sender, DialogStateChangedEventArgs e)
        {
            Browser.Visibility = Visibility.Hidden;
        }

        
        private void InitLogList()
        {
            // Sorts the messages by their Occured property, newest first.
            messagesList.Items.SortDescriptions.Add(new SortDescription("Occured", ListSortDirection.Descending));
        }

        /// <summary>
        /// Stretches the last grid column to fill the width the other columns leave. Fixed-width
        /// columns count by their FixedWidth and the others by their current ActualWidth. For
        /// example, a 500-wide list with a 100 fixed column and a 150-wide column gives the last
        /// column 250. A negative remainder is clamped to 0, and a lone column gets the full width.
        /// </summary>
        private void messagesList_SizeChanged(object sender, SizeChangedEventArgs e)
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

            g.Columns[g.Columns.Count - 1].Width = Math.Max(0, remainWidth);
        }

        /// <summary>
        /// While the box shows the homepage label, a click empties it so the user types a fresh
        /// address; any other non-empty text is selected whole so typing replaces it.
        /// </summary>
        private void txtUrl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            txtUrl.Focus();

            if (((BrowserTabViewModel)DataContext).Location == "TelmeLin Homepage")
            {
                txtUrl.Text = string.Empty;
            }

            if (!string.IsNullOrEmpty(txtUrl.Text))
            {
                txtUrl.SelectAll();
            }
        }

        /// <summary>
        /// Collapses the clicked button's logical parent, so the whole banner disappears, not only
        /// the button.
        /// </summary>
        private void CloseBanner_Click(object sender, RoutedEventArgs e)
        {
            ((FrameworkElement)sender).Parent.SetValue(UIElement.VisibilityProperty, Visibility.Collapsed);
        }

        /// <summary>
        /// Decides from the view model's Location, not the box text: when Location is the label or
        /// empty, the label is put back, undoing the clearing done on click.
        /// </summary>
        private void txtUrl_LostFocus(object sender, RoutedEventArgs e)
        {
            var location = ((BrowserTabViewModel)DataContext).Location;
            if (location == "TelmeLin Homepage" || string.IsNullOrEmpty(location))
            {
                txtUrl.Text = "TelmeLin Homepage";
            }
        }

        /// <summary>
        /// Any address that starts with the start page's address, query variants included, is shown
        /// as the homepage label and every other address in full; an empty absolute URI leaves
        /// Location unchanged.
        /// </summary>
        private void browserHost_FrameLoadEnd(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (string.IsNullOrEmpty(Browser.Source.AbsoluteUri))
                return;

            Dispatcher.Invoke(() =>
            {
                ((BrowserTabViewModel)DataContext).Location = Browser.Source.AbsoluteUri.StartsWith(@"https://browse.example/tabs/browse/v5/index.php")
                        ? "TelmeLin Homepage"
                        : Browser.Source.AbsoluteUri;
            });
        }
    }
}
