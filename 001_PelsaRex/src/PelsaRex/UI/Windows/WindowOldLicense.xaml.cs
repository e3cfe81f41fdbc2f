/*
 * Notice window that shows the localized "OldLicense5" text. Upgrade opens a web page through the
 * shell and closes the window, while Close only closes it.
 */
using System.Windows;
using VD.Core.Localization;

namespace PelsaRex.UI.Windows
{
    public partial class WindowOldLicense : Window
    {
        public WindowOldLicense()
        {
            this.InitializeComponent();
            this.txt1.Text = LocExtension.GetString("OldLicense5");
        }

        private void btnUpgrade_Click(object sender, RoutedEventArgs e)
        {
            string msg = $"http://test.video-tool.example/update-license";
            System.Diagnostics.Process.Start(msg);
            this.Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
