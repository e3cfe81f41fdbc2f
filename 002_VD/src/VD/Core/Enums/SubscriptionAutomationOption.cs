namespace VD.Core.Enums
{
    /// <summary>
    /// What the app does with a followed feed, as the index of the choice in the Mac app's
    /// follow options menu.
    /// </summary>
    public static class SubscriptionAutomationOption
    {
        public const int Disabled = 0;

        public const int AutomaticallyRefresh = 1;

        public const int AutomaticallyDownload = 2;
    }
}
