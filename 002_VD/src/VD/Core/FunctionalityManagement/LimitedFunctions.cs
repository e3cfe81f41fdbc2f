namespace VD.Core.FunctionalityManagement
{
    /// <summary>
    /// The functions the screens ask FunctionalityManagementCore about before using them. Where a
    /// function is free up to a number (three feeds, three files at once, three conversions a day,
    /// three days of history), the screen counts and asks only once the number is passed.
    /// </summary>
    public enum LimitedFunctions
    {
        // Free in every edition.
        BrowserIntegration,
        History,
        RemoveRss,
        SINGLE_TIME_SUBSCRIPTIONS,
        SaveSearchFeeds,

        // Feeds past the third, and their automatic downloads.
        ADD_SUBSCRIPTIONS,
        AddUnlimitedSubscriptions,
        Auto_DL_3plus,
        FreeAccountAutoDowaload,
        AutoSubscription_noLimits,

        // More than three videos at once.
        MULTIPLE_DOWNLOADS_OPTION,
        BatchDownload,
        unlimited_multi_downloads,
        EmbeddedVideoAnalysing,

        // Playlists.
        PlaylistFeature,
        Playlist_ACHPlaylist,
        tracking_playlist,

        // Conversions past the daily three, and merging more than three files.
        MaximumDailyConversionLimit,
        ConversionFeature,

        // History past its first three days or uses.
        HistoryCatcher,
        HistoryFeature,
        CacheHistory,

        // Premium and custom conversion profiles.
        SubscriptionPlanConversionProfile,
        CONVERT_PROFILES_OPTIONS,
        VideoOptionPremium,
        Quality_standard,
        AdvancedVideoOptions,
        PremiumVideoConversionProfiles,
        DownloadQueue,
        ConvertToCustomPresets,
        CustomProfileMgmt,

        // Scheduler.
        ScheduleTasks,
        TimeScheduleChange,

        DownloadVideosAbove1080p
    }
}
