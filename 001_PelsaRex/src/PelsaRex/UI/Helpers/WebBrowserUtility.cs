/*
 * Declares a string attached property, BindableSource, with static get and set accessors and a
 * change callback, and builds a start-page address from a fixed template.
 */
using System;
using System.Windows;
using MahApps.Metro.Controls;
using VD.Core;
using VD.Core.FunctionalityManagement;
using VD.Core.Localization;

namespace PelsaRex.UI.Helpers
{
    public static class WebBrowserUtility
    {
        public static readonly DependencyProperty BindableSourceProperty =
            DependencyProperty.RegisterAttached("BindableSource", typeof(string), typeof(WebBrowserUtility),
                new UIPropertyMetadata(null, BindableSourcePropertyChanged));

        private const string DEFAULT_BROWSER_PAGE_TEMPLATE = @"https://browse-start.example/tabs/browse/v5/index.php?source=desktop&vname={0}&vnumber={1}&lang={2}";

        public static string GetBindableSource(DependencyObject obj)
        {
            return (string)obj.GetValue(BindableSourceProperty);
        }

        public static void SetBindableSource(DependencyObject obj, string value)
        {
            obj.SetValue(BindableSourceProperty, value);
        }

        private static string GetHomePageUrl()
        {
            // The template is filled with the edition name, "Plus" or "Free", the current version
            // string and the UI culture's two-letter language code, such as "en".
            string vName = FunctionalityManagementCore.Instance.Version == ApplicationVersion.Plus ? "Plus" : "Free";
            string vNumber = CommonHelper.CurrentVersion;
            // Whole seconds since the Unix epoch in UTC are appended as cb, so addresses built in
            // different seconds differ and a cached page is not reused.
            long cacheBuster = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            var url = String.Format(DEFAULT_BROWSER_PAGE_TEMPLATE, vName, vNumber, LocalizationManager.UICulture.TwoLetterISOLanguageName);
            url += "&cb=" + cacheBuster.ToString();
            return url;
        }

        public static void BindableSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {

        }
    }
}
