/*
 * Three layout modes: list only, list with options, or expanded.
 */
namespace TelmeLin.Common {
    public enum ExpandedLayout {
        ListOnly,
        ListAndOptions,
        Expanded
    }
}
