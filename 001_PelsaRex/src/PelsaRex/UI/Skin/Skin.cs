/*
 * Available UI colour themes; LightBlue is zero and therefore the default.
 */
namespace PelsaRex.UI.Skin
{
    public enum Skin
    {
        LightBlue,
        Dark
    }
}
