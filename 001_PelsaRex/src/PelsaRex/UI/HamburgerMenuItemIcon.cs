/*
 * Menu icon item subclass adding nothing to its MahApps base class.
 */
namespace PelsaRex.UI
{
    class HamburgerMenuItemIcon : MahApps.Metro.Controls.HamburgerMenuIconItem
    {
        public HamburgerMenuItemIcon()
        {
        }
    }
}
