// Stand-in for the sites' web sign-in, which is not rebuilt: the window tells so and closes with
// no token.
using System.Windows;
using System.Windows.Controls;
using PelsaRex.ViewModel;
using VD.Core.Enums;
using VD.Core.Localization;

namespace PelsaRex.UI.Windows
{
    /// <summary>
    /// The sign-in window of a site; it closes with DialogResult false.
    /// </summary>
    public class WebAuthenticationBroker : Window
    {
        public WebAuthenticationBroker(WebAuthenticationType authenticationType)
        {
            DataContext = new WABViewModel(authenticationType);
            Title = authenticationType.ToString();
            Width = 420;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (Application.Current != null && Application.Current.MainWindow != this)
                Owner = Application.Current.MainWindow;

            var close = new Button
            {
                Content = LocExtension.GetString("OK"),
                IsDefault = true,
                IsCancel = true,
                MinWidth = 80,
                Margin = new Thickness(0, 12, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Right
            };
            close.Click += (s, e) => DialogResult = false;

            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(new TextBlock
            {
                Text = LocExtension.GetString("SignInUnavailable"),
                TextWrapping = TextWrapping.Wrap
            });
            panel.Children.Add(close);
            Content = panel;
        }
    }
}
