namespace PelsaRex.UI.Enums
{
    /// <summary>
    ///     Fileter options
    ///     Keep in same order as in the list
    /// </summary>
    public enum HistoryStates
    {
        /// <summary>
        /// Values double as list indices, so reordering breaks selection.
        /// </summary>
        All,
        Videos,
        Playlists,
        Channels
    }
}
