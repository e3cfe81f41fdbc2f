namespace TelmeLin.Common {
    /// <summary>
    /// Fields by which lists can be ordered.
    /// </summary>
    public enum SortOptions {
        Title,
        Date
    }
}
