// Stand-in for MahApps.Metro's MetroWindow: a plain Window whose template (Themes/Generic.xaml)
// lays its flyouts and its dialogs over the content. Dialogs are shown and hidden by DialogManager.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace MahApps.Metro.Controls
{
    [TemplatePart(Name = DialogHostName, Type = typeof(Grid))]
    [TemplatePart(Name = OverlayName, Type = typeof(UIElement))]
    public class MetroWindow : Window
    {
        private const string DialogHostName = "PART_DialogHost";
        private const string OverlayName = "PART_Overlay";

        public static readonly DependencyProperty ShowDialogsOverTitleBarProperty =
            DependencyProperty.Register("ShowDialogsOverTitleBar", typeof(bool), typeof(MetroWindow), new PropertyMetadata(true));

        public static readonly DependencyPropertyKey IsCloseButtonEnabledWithDialogPropertyKey =
            DependencyProperty.RegisterReadOnly("IsCloseButtonEnabledWithDialog", typeof(bool), typeof(MetroWindow), new PropertyMetadata(true));

        public static readonly DependencyProperty IsCloseButtonEnabledWithDialogProperty = IsCloseButtonEnabledWithDialogPropertyKey.DependencyProperty;

        public static readonly DependencyProperty FlyoutsProperty =
            DependencyProperty.Register("Flyouts", typeof(FlyoutsControl), typeof(MetroWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty MetroDialogOptionsProperty =
            DependencyProperty.Register("MetroDialogOptions", typeof(MetroDialogSettings), typeof(MetroWindow), new PropertyMetadata(null));

        private Grid _dialogHost;
        private UIElement _overlay;

        static MetroWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MetroWindow), new FrameworkPropertyMetadata(typeof(MetroWindow)));
        }

        public MetroWindow()
        {
            MetroDialogOptions = new MetroDialogSettings();
        }

        /// <summary>
        /// Kept for the callers; the dialogs cover the client area, as the title bar is the
        /// system's.
        /// </summary>
        public bool ShowDialogsOverTitleBar
        {
            get { return (bool)GetValue(ShowDialogsOverTitleBarProperty); }
            set { SetValue(ShowDialogsOverTitleBarProperty, value); }
        }

        public bool IsCloseButtonEnabledWithDialog
        {
            get { return (bool)GetValue(IsCloseButtonEnabledWithDialogProperty); }
        }

        public FlyoutsControl Flyouts
        {
            get { return (FlyoutsControl)GetValue(FlyoutsProperty); }
            set { SetValue(FlyoutsProperty, value); }
        }

        public MetroDialogSettings MetroDialogOptions
        {
            get { return (MetroDialogSettings)GetValue(MetroDialogOptionsProperty); }
            set { SetValue(MetroDialogOptionsProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _overlay = GetTemplateChild(OverlayName) as UIElement;
            var host = GetTemplateChild(DialogHostName) as Grid;
            if (host != null && host != _dialogHost)
            {
                // Dialogs shown before the template was applied move into it.
                if (_dialogHost != null)
                {
                    var shown = _dialogHost.Children.Cast<UIElement>().ToList();
                    _dialogHost.Children.Clear();
                    shown.ForEach(dialog => host.Children.Add(dialog));
                }
                _dialogHost = host;
            }
            UpdateOverlay();
        }

        /// <summary>
        /// The panel that holds the shown dialogs, the last one on top. Without a template it is a
        /// panel of its own, so dialogs can be shown before the window is.
        /// </summary>
        internal Grid DialogHost
        {
            get
            {
                if (_dialogHost == null)
                    ApplyTemplate();
                return _dialogHost ?? (_dialogHost = new Grid());
            }
        }

        internal void UpdateOverlay()
        {
            if (_overlay != null)
                _overlay.Visibility = _dialogHost != null && _dialogHost.Children.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
