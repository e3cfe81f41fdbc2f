namespace VD.Core.Localization
{
    public static class LocalizationExtensions
    {
        /// <summary>
        /// "key".GetString() is the localized text of the key, or the key itself when no text is
        /// found.
        /// </summary>
        public static string GetString(this string key)
        {
            return LocExtension.GetString(key);
        }
    }
}
