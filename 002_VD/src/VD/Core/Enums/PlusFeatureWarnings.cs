namespace VD.Core.Enums
{
    /// <summary>
    /// Which upgrade message the Plus-features window shows. The screens name several messages in
    /// more than one way; those names are the same value, the one whose text the window shows.
    /// </summary>
    public enum PlusFeatureWarnings
    {
        LimitedBatchDownloads,
        LimitedFeeds,
        LimitedConversions,
        LimitedHistory,
        LimitedPlaylistDownloads,
        LimitedHighResolution,
        LimitedCustomProfiles,
        LimitedScheduler,
        PremiumVersionOnly,

        /// <summary>
        /// Only the first four embedded videos of a page were listed.
        /// </summary>
        EmbeddedDetectionLimitation,

        /// <summary>
        /// The licence ended and the program went back to the free version.
        /// </summary>
        DowngradeMessageAppVersion,

        Over3BatchDownloads = LimitedBatchDownloads,
        Over3AddedAtOnce = LimitedBatchDownloads,
        PlusFeatureWarningMessage_MoreThan3BatchDownload = LimitedBatchDownloads,
        Over3Feeds = LimitedFeeds,
        PlusFeatureWarningMessage_MoreThan3Feeds = LimitedFeeds,
        LimitedUnfinishedHistory = LimitedHistory,
        SaveHistoryDisabled = LimitedHistory,
        PlaylistDownload = LimitedPlaylistDownloads,
        PlusFeatureWarningMessage_PlaylistDownload = LimitedPlaylistDownloads,
        LimitedHighResolutionDownload = LimitedHighResolution,
        DownloadHighResolution = LimitedHighResolution,
        OutputProfilesManagement = LimitedCustomProfiles,
        SchedulerSettings = LimitedScheduler,
        RequiredPremium = PremiumVersionOnly,
        PlusIsRequired = PremiumVersionOnly,
        ForPremiumVersion = PremiumVersionOnly
    }
}
