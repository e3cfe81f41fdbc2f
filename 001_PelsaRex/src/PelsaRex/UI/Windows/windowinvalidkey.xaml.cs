/*
 * Code-behind for the invalid-key prompt. Each of its three buttons stores a matching
 * InvalidKeyResponse in Response and then hides the window, so the choice stays readable on the
 * instance afterwards.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelsaRex.UI.Windows
{
    /// <summary>
    /// Interaction logic for WindowInvalidKey.xaml
    /// </summary>
    public partial class WindowInvalidKey : Window
    {
        /// <summary>
        /// Holds the choice from the last button clicked; before any click it holds the enum's
        /// default value.
        /// </summary>
        public InvalidKeyResponse Response { get; private set; }

        public WindowInvalidKey()
        {
            InitializeComponent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Response = InvalidKeyResponse.Cancel;
            Hide();
        }

        private void btnPurchase_Click(object sender, RoutedEventArgs e)
        {
            Response = InvalidKeyResponse.Purchase;
            Hide();
        }

        private void btnContact_Click(object sender, RoutedEventArgs e)
        {
            Response = InvalidKeyResponse.Support;
            Hide();
        }
    }
}
