// Stand-in for MahApps.Metro's flyouts: a Flyout is a plain content panel that shows while IsOpen
// is true and raises IsOpenChanged when that changes; a FlyoutsControl stacks its flyouts on top
// of each other over the window's content.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class Flyout : HeaderedContentControl
    {
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(Flyout),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, IsOpenPropertyChanged));

        public static readonly RoutedEvent IsOpenChangedEvent =
            EventManager.RegisterRoutedEvent("IsOpenChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Flyout));

        static Flyout()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Flyout), new FrameworkPropertyMetadata(typeof(Flyout)));
        }

        public Flyout()
        {
            Visibility = Visibility.Collapsed;
        }

        public event RoutedEventHandler IsOpenChanged
        {
            add { AddHandler(IsOpenChangedEvent, value); }
            remove { RemoveHandler(IsOpenChangedEvent, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        private static void IsOpenPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var flyout = (Flyout)d;
            flyout.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
            flyout.RaiseEvent(new RoutedEventArgs(IsOpenChangedEvent, flyout));
        }
    }

    public class FlyoutsControl : ItemsControl
    {
        private static readonly ItemsPanelTemplate OverlayPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)));

        static FlyoutsControl()
        {
            OverlayPanel.Seal();
            ItemsPanelProperty.OverrideMetadata(typeof(FlyoutsControl), new FrameworkPropertyMetadata(OverlayPanel));
        }
    }
}
