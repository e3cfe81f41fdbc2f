/*
 * Confirmation dialog: Subscribe sets DialogResult to true and Cancel sets it to false, and each
 * then hides the window, so the caller reads the choice from ShowDialog.
 */
using System.Windows;

namespace PelsaRex.UI.Windows
{
    public partial class WindowUpgrade : Window
    {
        public WindowUpgrade()
        {
            this.InitializeComponent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = new bool?(false);
            this.Hide();
        }

        private void btnSubscribe_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = new bool?(true);
            this.Hide();
        }
    }
}
