/*
 * Receives notice when the mouse enters a hierarchical combo box item.
 */
namespace PelsaRex.UI.Controls
{
    public interface IHierarchical
    {
        void NotifyMouseEnter(HierarchicalComboBoxItem item);
    }
}
