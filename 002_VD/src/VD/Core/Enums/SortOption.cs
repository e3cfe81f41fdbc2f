namespace VD.Core.Enums
{
    /// <summary>
    /// The order of a list of the Mac app. Each tab names the orders its own way; the names of
    /// one order share its value, since the order chosen in the window is handed to the tab.
    /// Dates are the dates the items were added (uploaded, for search results).
    /// </summary>
    public enum SortOption
    {
        None = 0,

        TitleAscending = 1,
        TitleAsc = TitleAscending,
        TitleAZ = TitleAscending,
        Title_A_to_Z = TitleAscending,
        TitleAscendant = TitleAscending,
        SortByNameAscending = TitleAscending,

        TitleDescending = 2,
        TitleDesc = TitleDescending,
        TitleZA = TitleDescending,
        Title_Z_to_A = TitleDescending,
        TitleDescendant = TitleDescending,
        SortByNameDescending = TitleDescending,

        DateAscending = 3,
        DateAsc = DateAscending,
        DateAddedAsc = DateAscending,
        DateAddedOldestFirst = DateAscending,
        UploadDate_Oldest = DateAscending,
        DateAscendant = DateAscending,
        SortByDateAddedAscending = DateAscending,

        DateDescending = 4,
        DateDesc = DateDescending,
        DateAddedDesc = DateDescending,
        DateAddedNewestFirst = DateDescending,
        UploadDate_Newest = DateDescending,
        DateDescendant = DateDescending,
        SortByDateAddedDescending = DateDescending,

        TypeDescending = 5
    }
}
