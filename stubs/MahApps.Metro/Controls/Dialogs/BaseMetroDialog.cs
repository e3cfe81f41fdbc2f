// Stand-in for MahApps.Metro's in-window dialogs: a dialog is content that DialogManager lays over
// a MetroWindow's client area, centred on a band across it, until it is hidden.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MetroDialogColorScheme
    {
        Theme
    }

    public class MetroDialogSettings
    {
        public bool AnimateShow { get; set; } = true;

        public bool AnimateHide { get; set; } = true;

        public string AffirmativeButtonText { get; set; } = "OK";

        public string FirstAuxiliaryButtonText { get; set; }

        public MetroDialogColorScheme ColorScheme { get; set; }
    }

    public class DialogStateChangedEventArgs : EventArgs
    {
    }

    public abstract class BaseMetroDialog : ContentControl
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(BaseMetroDialog), new PropertyMetadata(null));

        private TaskCompletionSource<object> _unloaded;

        static BaseMetroDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BaseMetroDialog), new FrameworkPropertyMetadata(typeof(BaseMetroDialog)));
        }

        protected BaseMetroDialog()
            : this(null, null)
        {
        }

        protected BaseMetroDialog(MetroWindow owningWindow, MetroDialogSettings settings)
        {
            OwningWindow = owningWindow;
            DialogSettings = settings ?? owningWindow?.MetroDialogOptions ?? new MetroDialogSettings();
        }

        internal MetroDialogSettings DialogSettings { get; }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// The window the dialog was made for, or the one it was last shown in.
        /// </summary>
        internal MetroWindow OwningWindow { get; set; }

        /// <summary>
        /// Completes when the dialog has been hidden; at once when it is not shown.
        /// </summary>
        public Task WaitUntilUnloadedAsync()
        {
            return _unloaded?.Task ?? Task.CompletedTask;
        }

        /// <summary>
        /// Called when the dialog is hidden.
        /// </summary>
        protected virtual void OnClose()
        {
        }

        internal void Shown()
        {
            if (_unloaded == null || _unloaded.Task.IsCompleted)
                _unloaded = new TaskCompletionSource<object>();
        }

        internal void Hidden()
        {
            OnClose();
            _unloaded?.TrySetResult(null);
        }
    }

    public class CustomDialog : BaseMetroDialog
    {
        public CustomDialog()
        {
        }

        public CustomDialog(MetroWindow parentWindow)
            : base(parentWindow, null)
        {
        }

        public CustomDialog(MetroDialogSettings settings)
            : base(null, settings)
        {
        }

        public CustomDialog(MetroWindow parentWindow, MetroDialogSettings settings)
            : base(parentWindow, settings)
        {
        }
    }
}
