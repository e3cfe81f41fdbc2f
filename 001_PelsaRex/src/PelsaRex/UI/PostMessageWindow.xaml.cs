/*
 * Dialog for writing a message with a caption, which shows the caption's length in txtCount.
 * Callers can set MessageCaption and MessageText before showing the window and read them after it
 * closes. Cancel clears both values before closing; Send closes and leaves the typed text in
 * place.
 */
using System.Windows;
using System.Windows.Input;

namespace PelsaRex.UI
{
    /// <summary>
    /// Interaction logic for PostMessageWindow.xaml
    /// </summary>
    public partial class PostMessageWindow : Window
    {
        public PostMessageWindow()
        {
            InitializeComponent();
            txtMessgeCaption.Focus();
        }

        public string MessageCaption
        {
            get
            {
                return txtMessgeCaption.Text;
            }
            set
            {
                txtMessgeCaption.Text = value;
                // place the caret at the end of text prior to receiving input
                if (!string.IsNullOrEmpty(txtMessgeCaption.Text))
                {
                    txtMessgeCaption.CaretIndex = txtMessgeCaption.Text.Length;
                    txtCount.Text = txtMessgeCaption.Text.Length.ToString();
                }
            }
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
            // Clearing both values lets a caller reading them after the window closes see that
            // nothing should be sent.
            MessageCaption = null;
            MessageText = null;
            this.Close();
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtMessgeCaption_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyDown fires before the key's character reaches the text, so the count written here
            // lags by one edit; KeyUp then writes the length after the edit.
            txtCount.Text = txtMessgeCaption.Text.Length.ToString();
        }

        private void txtMessgeCaption_KeyUp(object sender, KeyEventArgs e)
        {
            txtCount.Text = txtMessgeCaption.Text.Length.ToString();
        }
    }
}
