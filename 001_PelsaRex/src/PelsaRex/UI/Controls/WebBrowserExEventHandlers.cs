/*
 * Delegate signatures for the extended browser's before-navigate, navigation-error and new-window
 * events. Each passes the sender and typed event arguments.
 */
namespace PelsaRex.UI.Controls
{
    public delegate void WebBrowserExBeforeNavigate2EventHandler(object sender, WebBrowserExBeforeNavigate2EventArgs e);

    public delegate void WebBrowserExNavigateErrorEventHandler(object sender, WebBrowserExNavigateErrorEventArgs e);

    public delegate void WebBrowserExNewWindow3EventHandler(object sender, WebBrowserExNewWindow3EventArgs e);
}
