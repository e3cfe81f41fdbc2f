using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace PelsaRex
{
    /// <summary>
    /// Interaction logic for CustomSpashScreen.xaml
    /// </summary>
    public partial class CustomSpashScreen : Window, ISplashScreen
    {
        public CustomSpashScreen()
        {
            InitializeComponent();
            var version = Assembly.GetEntryAssembly()?.GetName().Version.ToString(3);
            VersionTextBox.Text = $"v. {version}";
        }

        public void AddMessage(string message)
        {
            // Invoke blocks the caller until the UI thread has set the text, so a background
            // loader can call this directly.
            Dispatcher.Invoke(new Action(() => { UpdateMessageTextBox.Text = message; }));
        }

        public void LoadComplete()
        {
            // Close must run on the window's own thread, so calls from other threads are
            // marshalled.
            if (Dispatcher.CheckAccess())
            {
                Close();
            }
            else // Just in case the user loads in a different thread
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)delegate { Close(); });
            }
        }
    }
}
