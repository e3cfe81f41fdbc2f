/*
 * Hamburger menu entry disabled on construction, so it cannot be selected.
 */
using MahApps.Metro.Controls;

namespace PelsaRex.UI
{
    public class HamburgerMenuItemSplitter : HamburgerMenuItem
    {
        public HamburgerMenuItemSplitter()
        {
            this.IsEnabled = false;
        }
    }
}
