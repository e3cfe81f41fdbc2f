using System.Windows;
using System.Windows.Controls;

namespace PelsaRex.UI.Controls
{
    /// <summary>
    /// A list view column whose width stays FixedWidth: the user can't drag it wider or narrower,
    /// and the tabs give the remaining width to their other columns.
    /// </summary>
    public class FixedWidthColumn : GridViewColumn
    {
        public static readonly DependencyProperty FixedWidthProperty =
            DependencyProperty.Register("FixedWidth", typeof(double), typeof(FixedWidthColumn),
                new FrameworkPropertyMetadata(double.NaN, OnFixedWidthChanged));

        static FixedWidthColumn()
        {
            WidthProperty.OverrideMetadata(typeof(FixedWidthColumn),
                new FrameworkPropertyMetadata(null, OnCoerceWidth));
        }

        public double FixedWidth
        {
            get { return (double)GetValue(FixedWidthProperty); }
            set { SetValue(FixedWidthProperty, value); }
        }

        private static void OnFixedWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var column = d as FixedWidthColumn;
            if (column != null)
                column.CoerceValue(WidthProperty);
        }

        private static object OnCoerceWidth(DependencyObject d, object baseValue)
        {
            var column = d as FixedWidthColumn;
            if (column != null && !double.IsNaN(column.FixedWidth))
                return column.FixedWidth;
            return baseValue;
        }
    }
}
