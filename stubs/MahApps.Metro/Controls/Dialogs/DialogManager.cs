// Stand-in for MahApps.Metro's DialogManager: shows a dialog by laying it over the window's
// content (the last shown on top, the window's overlay dimming what lies under it) and hides it by
// taking it away; hiding calls the dialog's OnClose and completes its WaitUntilUnloadedAsync.
// Showing a dialog that is already shown, or hiding one that is not, does nothing. Calls from
// another thread are run on the window's dispatcher.
using System;
using System.Linq;
using System.Threading.Tasks;

namespace MahApps.Metro.Controls.Dialogs
{
    public static class DialogManager
    {
        public static event EventHandler<DialogStateChangedEventArgs> DialogOpened;

        public static event EventHandler<DialogStateChangedEventArgs> DialogClosed;

        public static Task ShowMetroDialogAsync(MetroWindow window, BaseMetroDialog dialog, MetroDialogSettings settings = null)
        {
            if (window == null)
                throw new ArgumentNullException(nameof(window));
            if (dialog == null)
                throw new ArgumentNullException(nameof(dialog));

            if (!window.Dispatcher.CheckAccess())
                return window.Dispatcher.InvokeAsync(() => ShowMetroDialogAsync(window, dialog, settings)).Task.Unwrap();

            var host = window.DialogHost;
            if (host.Children.Contains(dialog))
                return Task.CompletedTask;

            dialog.OwningWindow = window;
            dialog.Shown();
            host.Children.Add(dialog);
            window.UpdateOverlay();
            DialogOpened?.Invoke(window, new DialogStateChangedEventArgs());
            return Task.CompletedTask;
        }

        public static Task HideMetroDialogAsync(MetroWindow window, BaseMetroDialog dialog, MetroDialogSettings settings = null)
        {
            if (window == null)
                throw new ArgumentNullException(nameof(window));
            if (dialog == null)
                throw new ArgumentNullException(nameof(dialog));

            if (!window.Dispatcher.CheckAccess())
                return window.Dispatcher.InvokeAsync(() => HideMetroDialogAsync(window, dialog, settings)).Task.Unwrap();

            var host = window.DialogHost;
            if (!host.Children.Contains(dialog))
                return Task.CompletedTask;

            host.Children.Remove(dialog);
            window.UpdateOverlay();
            dialog.Hidden();
            DialogClosed?.Invoke(window, new DialogStateChangedEventArgs());
            return Task.CompletedTask;
        }

        /// <summary>
        /// The topmost dialog shown in the window when it is a TDialog, else null.
        /// </summary>
        public static Task<TDialog> GetCurrentDialogAsync<TDialog>(MetroWindow window) where TDialog : BaseMetroDialog
        {
            if (window == null)
                throw new ArgumentNullException(nameof(window));

            if (!window.Dispatcher.CheckAccess())
                return window.Dispatcher.InvokeAsync(() => GetCurrentDialogAsync<TDialog>(window)).Task.Unwrap();

            var current = window.DialogHost.Children.OfType<BaseMetroDialog>().LastOrDefault();
            return Task.FromResult(current as TDialog);
        }
    }
}
