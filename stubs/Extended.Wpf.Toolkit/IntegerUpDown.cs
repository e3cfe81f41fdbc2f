// Stand-in for the Xceed Extended WPF Toolkit: IntegerUpDown as a plain text box that holds a
// whole number; the Up and Down keys step it by Increment within Minimum and Maximum.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int?), typeof(IntegerUpDown),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(int), typeof(IntegerUpDown), new PropertyMetadata(int.MinValue));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(int), typeof(IntegerUpDown), new PropertyMetadata(int.MaxValue));

        public static readonly DependencyProperty IncrementProperty =
            DependencyProperty.Register("Increment", typeof(int), typeof(IntegerUpDown), new PropertyMetadata(1));

        public int? Value
        {
            get { return (int?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public int Minimum
        {
            get { return (int)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public int Maximum
        {
            get { return (int)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public int Increment
        {
            get { return (int)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (int.TryParse(Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out var number))
                Value = number;
            else if (string.IsNullOrWhiteSpace(Text))
                Value = null;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                var step = e.Key == Key.Up ? Increment : -Increment;
                Value = (int)Math.Max(Minimum, Math.Min(Maximum, (long)(Value ?? 0) + step));
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

        private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (IntegerUpDown)d;
            var text = ((int?)e.NewValue)?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
            if (box.Text != text)
                box.Text = text;
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            var box = (IntegerUpDown)d;
            var number = (int?)value;
            if (number == null)
                return null;
            return number < box.Minimum ? box.Minimum : number > box.Maximum ? box.Maximum : number;
        }
    }
}
