using VD.Core.Enums;

namespace TelmeLin.Common {
    /// <summary>
    /// Fields by which lists can be ordered.
    /// </summary>
    public enum SortOptions {
        Title,
        Date
    }

    /// <summary>
    /// Converts between the SortOption the Mac lists sort by and the orders the settings keep for
    /// the clipboard, downloads and history lists. The settings keep the field only, not the
    /// direction: a title order is kept as the name order and read back as A to Z, a date order is
    /// kept as the date order and read back as newest first. An order the Mac lists don't offer
    /// (duration, site, priority ...) is read back as newest first, the Mac lists' default.
    /// </summary>
    public static class SortOptionSettings {
        public static ClipboardSort ToClipboardSort (this SortOption option)
        {
            switch (option) {
            case SortOption.TitleAscending:
            case SortOption.TitleDescending:
                return ClipboardSort.Name;
            case SortOption.DateAscending:
            case SortOption.DateDescending:
                return ClipboardSort.Newest;
            default:
                return ClipboardSort.Default;
            }
        }

        public static DownloadsSort ToDownloadsSort (this SortOption option)
        {
            switch (option) {
            case SortOption.TitleAscending:
            case SortOption.TitleDescending:
                return DownloadsSort.ByName;
            case SortOption.DateAscending:
            case SortOption.DateDescending:
                return DownloadsSort.ByDateCreation;
            default:
                return DownloadsSort.ByPriority;
            }
        }

        public static HistorySort ToHistorySort (this SortOption option)
        {
            switch (option) {
            case SortOption.TitleAscending:
            case SortOption.TitleDescending:
                return HistorySort.Name;
            default:
                return HistorySort.Date;
            }
        }

        public static SortOption ToSortOption (this ClipboardSort sort)
        {
            return sort == ClipboardSort.Name ? SortOption.TitleAscending : SortOption.DateDescending;
        }

        public static SortOption ToSortOption (this DownloadsSort sort)
        {
            return sort == DownloadsSort.ByName ? SortOption.TitleAscending : SortOption.DateDescending;
        }

        public static SortOption ToSortOption (this HistorySort sort)
        {
            return sort == HistorySort.Name ? SortOption.TitleAscending : SortOption.DateDescending;
        }
    }
}
