using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using PelsaRex.UI.Windows;
using PelsaRex.ViewModel;
using VD.Core.Enums;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Video;
using VD.Core.Video.Resolvers;

namespace PelsaRex.UI.Helpers
{
    /// <summary>
    /// The app's messages (shown as dialogs over the main window) and small view chores shared by
    /// the tabs.
    /// </summary>
    public static class UIHelper
    {
        /// <summary>
        /// Set while one list view copies its selection to its twin, so the twin's SelectionChanged
        /// does not copy it back.
        /// </summary>
        public static bool LVSelectionSyncing { get; set; }

        private static MainWindow MainAppWindow
        {
            get { return Application.Current == null ? null : Application.Current.MainWindow as MainWindow; }
        }

        /// <summary>
        /// Runs f on the UI thread and hands back its task.
        /// </summary>
        private static Task<T> OnUiThread<T>(Func<MainWindow, Task<T>> f, T noWindowResult)
        {
            var window = MainAppWindow;
            if (window == null)
                return Task.FromResult(noWindowResult);
            if (window.Dispatcher.CheckAccess())
                return f(window);
            return window.Dispatcher.Invoke(() => f(window));
        }

        /// <summary>
        /// A message with an OK button; returns once it is shown.
        /// </summary>
        public static Task ShowNotificationMessage(string msg, Action<MessageWindowViewModel> positiveActionHandler = null, string okCaption = null)
        {
            return OnUiThread(async w =>
            {
                await w.ShowNotificationMessage(msg, positiveActionHandler, okCaption);
                return true;
            }, false);
        }

        /// <summary>
        /// A message with an OK button; returns once it is closed.
        /// </summary>
        public static Task<DialogResult> ShowNotificationMessageSync(string msg, Action<MessageWindowViewModel> positiveActionHandler = null, string okCaption = null)
        {
            return OnUiThread(w => w.ShowNotificationMessageSync(msg, positiveActionHandler, okCaption), DialogResult.Negative);
        }

        /// <summary>
        /// A question; returns the button pressed once the dialog is closed.
        /// </summary>
        public static Task<DialogResult> ShowConfirmationMessage(string msg, Action<MessageWindowViewModel> positiveActionHandler,
            Action<MessageWindowViewModel> negativeActionHandler, bool hasAbilityToDisableNotifications = true,
            string okCaption = null, string cancelCaption = null, string optionCaption = null, string option2Caption = null)
        {
            return OnUiThread(w => w.ShowConfirmationMessage(msg, positiveActionHandler, negativeActionHandler,
                hasAbilityToDisableNotifications, okCaption, cancelCaption, optionCaption, option2Caption), DialogResult.Negative);
        }

        /// <summary>
        /// A question whose answer the caller reads from the result.
        /// </summary>
        public static Task<DialogResult> ShowConfirmationMessage(string msg, bool hasAbilityToDisableNotifications,
            string okCaption = null, string cancelCaption = null, string optionCaption = null, string option2Caption = null)
        {
            return ShowConfirmationMessage(msg, null, null, hasAbilityToDisableNotifications, okCaption, cancelCaption, optionCaption, option2Caption);
        }

        /// <summary>
        /// Tells that a feature is limited in the free version. Upgrade (Positive) runs
        /// positiveActionHandler, or, without one, opens the licence window; Learn more (Negative)
        /// runs negativeActionHandler, or, without one, opens the features page.
        /// </summary>
        public static Task<DialogResult> ShowPlusFeaturesWarning(PlusFeatureWarnings warning, Action<MessageWindowViewModel> positiveActionHandler = null,
            Action<MessageWindowViewModel> negativeActionHandler = null)
        {
            string message = LocExtension.GetString("PlusFeatureWarningMessage_" + warning);
            Action<MessageWindowViewModel> upgrade = positiveActionHandler ?? (vm =>
            {
                var window = MainAppWindow;
                if (window != null)
                    window.Dispatcher.BeginInvoke(new Action(window.Register));
            });
            Action<MessageWindowViewModel> learnMore = negativeActionHandler ?? (vm =>
            {
                try
                {
                    System.Diagnostics.Process.Start("https://www.vendor.example/features");
                }
                catch (Exception)
                {
                }
            });
            return ShowConfirmationMessage(message, upgrade, learnMore, false,
                LocExtension.GetString("Upgrade"), LocExtension.GetString("LearnMore"), LocExtension.GetString("Cancel"));
        }

        /// <summary>
        /// Gives target the selection of source (the tile and the list view of one collection).
        /// </summary>
        public static void SyncListviewSelection(ListBox source, ListBox target)
        {
            if (source == null || target == null)
                return;
            var selected = source.SelectedItems.Cast<object>().ToList();
            if (target.SelectionMode == SelectionMode.Single)
            {
                target.SelectedItem = selected.FirstOrDefault();
                return;
            }
            foreach (var item in target.SelectedItems.Cast<object>().ToList())
            {
                if (!selected.Contains(item))
                    target.SelectedItems.Remove(item);
            }
            IList targetSelection = target.SelectedItems;
            foreach (var item in selected)
            {
                if (!targetSelection.Contains(item))
                    targetSelection.Add(item);
            }
        }

        /// <summary>
        /// Finds the video of a page: its title, the address to play and all its addresses. A page
        /// no resolver takes, or whose video can't be found, is played as it is.
        /// </summary>
        public static void InitVideoUrl(string pageUrl, out string title, out string url, out ResourceLocation[] urls)
        {
            title = pageUrl;
            url = pageUrl;
            urls = new[] { new ResourceLocation(pageUrl) };

            var handler = pageUrl.GetHandlerByURL();
            if (handler == null || handler.Type == null)
                return;
            InitialResourceInfo info;
            try
            {
                var resolver = (BaseResolver)Activator.CreateInstance(handler.Type);
                info = resolver.GetInitialResourceInfo(new ResourceLocation(pageUrl));
            }
            catch (Exception)
            {
                return;
            }
            if (info == null)
                return;
            if (!string.IsNullOrEmpty(info.Title))
                title = info.Title;
            var locations = info.Mirrors != null && info.Mirrors.Count > 0
                ? info.Mirrors.ToArray()
                : info.MappedUrl != null ? new[] { info.MappedUrl } : null;
            if (locations != null && locations.Length > 0 && !string.IsNullOrEmpty(locations[0].URL))
            {
                urls = locations;
                url = locations[0].URL;
            }
        }
    }
}
