namespace VD.Core.Enums
{
    /// <summary>
    /// How a tab shows its items. Each tab names the modes its own way; the names of one mode
    /// share its value, so that the shared ViewExplorerMode setting reads the same in every tab:
    /// a list with details, tiles, content (a list with a preview), or large tiles.
    /// </summary>
    public enum ExplorerMode
    {
        Details = 0,
        DetailsMode = Details,
        VIEW_MODE_DETAILS = Details,
        List = Details,
        ListView = Details,
        Table = Details,
        DataView = Details,
        GridView = Details,

        Tiles = 1,
        TilesMode = Tiles,
        VIEW_MODE_TILES = Tiles,
        Tile = Tiles,
        Tiny = Tiles,
        Cards = Tiles,
        SynopsisView = Tiles,
        TileFile = Tiles,
        BoxView = Tiles,

        Content = 2,
        ContentMode = Content,
        VIEW_MODE_CONTENT = Content,
        ContentTableView = Content,
        FeedView = Content,

        LargeTiles = 3,
        LargeTilesMode = LargeTiles,
        VIEW_MODE_LARGE_TILES = LargeTiles,
        ThumbnailsView = LargeTiles,
        TileDirectory = LargeTiles,
        PlaylistBoxView = LargeTiles
    }
}
