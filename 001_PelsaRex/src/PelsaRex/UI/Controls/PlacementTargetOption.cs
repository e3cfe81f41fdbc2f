/*
 * Chooses whether placement is relative to the parent or to its container.
 */
namespace PelsaRex.UI.Controls
{
    public enum PlacementTargetOption
    {
        Parent,
        ParentContainer
    }
}
