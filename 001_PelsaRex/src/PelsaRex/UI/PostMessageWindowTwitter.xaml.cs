/*
 * Dialog for a single message text, with a character count and a limit of 140 characters.
 * MessageText is read after the window closes; Cancel sets it to null first, and Send keeps the
 * typed text.
 */
using System.Windows;
using System.Windows.Input;

namespace PelsaRex.UI
{
    /// <summary>
    /// Interaction logic for PostMessageWindowTwitter.xaml
    /// </summary>
    public partial class PostMessageWindowTwitter : Window
    {
        public PostMessageWindowTwitter()
        {
            InitializeComponent();
            txtMessgeText.Focus();
        }

        public string MessageText
        {
            get
            {
                return txtMessgeText.Text;
            }
            set
            {
                txtMessgeText.Text = value;

                // place the caret at the end of text prior to receiving input
                if (!string.IsNullOrEmpty(txtMessgeText.Text))
                {
                    txtMessgeText.CaretIndex = txtMessgeText.Text.Length;
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            MessageText = null;
            this.Close();
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtMessgeText_KeyUp(object sender, KeyEventArgs e)
        {
            // Above 140 characters, the count stops updating and the KeyUp is marked handled. The
            // text itself is left as typed.
            if (txtMessgeText.Text.Length > 140)
            {
                e.Handled = true;
            }
            else {
                txtCount.Text = txtMessgeText.Text.Length.ToString();
            }
        }
    }
}
