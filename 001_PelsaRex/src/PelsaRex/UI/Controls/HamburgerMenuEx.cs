/*
 * Extends the MahApps HamburgerMenu with an AdsUrl dependency property and two accessors. The
 * accessors return template parts found by fixed names: a WebView2 browser and the Border around
 * it. Both return null when the named part is absent or has a different type.
 */
namespace PelsaRex.UI.Controls;

using MahApps.Metro.Controls;
using Microsoft.Web.WebView2.Wpf;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

public class HamburgerMenuEx : HamburgerMenu
{
    public static readonly DependencyProperty AdsUrlProperty =
        DependencyProperty.Register("AdsUrl", typeof(string), typeof(HamburgerMenuEx), new UIPropertyMetadata(string.Empty, AdsUrlPropertyChanged));

    private const string _adsBrowserName = "browserHostAd";

    private const string _adsBrowserContainerName = "browserHostBorder";

    public HamburgerMenuEx()
    {
    }

    private static void AdsUrlPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
    }

    public string AdsUrl
    {
        get { return (string)this.GetValue(AdsUrlProperty); }
        set { this.SetValue(AdsUrlProperty, value); }
    }

    public WebView2 AdsBrowser
    {
        get
        {
            // ApplyTemplate makes sure the template parts exist before FindName searches them.
            // AdsBrowserContainer skips this call, so it relies on the template already having
            // been applied.
            this.ApplyTemplate();

            object tmp = this.Template.FindName(_adsBrowserName, this);
            return (tmp != null) ? tmp as WebView2 : null;
        }
    }

    public Border AdsBrowserContainer
    {
        get
        {
            object tmp = this.Template.FindName(_adsBrowserContainerName, this);
            return (tmp != null) ? tmp as Border : null;
        }
    }
}
