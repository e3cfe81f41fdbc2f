/*
 * Glyph menu item subclass adding nothing to its MahApps base class.
 */
namespace PelsaRex.UI
{
    class HamburgerMenuItemSVG : MahApps.Metro.Controls.HamburgerMenuGlyphItem
    {
        public HamburgerMenuItemSVG()
        {
        }
    }
}
