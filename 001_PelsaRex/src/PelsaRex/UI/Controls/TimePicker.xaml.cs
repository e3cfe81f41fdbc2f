/*
 * A control with hours and minutes text boxes that exposes the time as the two-way bindable
 * SelectedTime. Edits in either box run CheckTime, which writes SelectedTime only when both boxes
 * hold a valid hour and minute. A SelectedTime change, from a binding or from CheckTime, passes
 * through OnValuePropertyChanged into Value, which rewrites both boxes as two-digit text. The
 * rewrite triggers CheckTime again, but the unchanged SelectedTime raises no further callback.
 */
namespace PelsaRex.UI.Controls;

using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

/// <summary>
/// Interaction logic for TimePicker.xaml
/// </summary>
public partial class TimePicker : UserControl
{
    public TimePicker()
    {
        this.InitializeComponent();
        this.border.BorderBrush = this.txtHours.BorderBrush;
        this.Cursor             = Cursors.IBeam;
    }

    /// <summary>
    /// The dependency property is registered as "SelectedTime" with a null default and two-way
    /// binding by default.
    /// </summary>
    public static DependencyProperty ValueProperty =
    DependencyProperty.Register("SelectedTime",
                                typeof(TimeSpan?),
                                typeof(TimePicker),
                                new FrameworkPropertyMetadata(null,
                                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                    OnValuePropertyChanged));

    /// <summary>
    /// Gets or sets the selected time.
    /// </summary>
    /// <value>
    /// The selected time.
    /// </value>
    public TimeSpan? SelectedTime
    {
        get
        {
            object value = this.GetValue(ValueProperty);
            if (value == null) return null;
            return (TimeSpan)value;
        }
        set { this.SetValue(ValueProperty, value); }
    }

    private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        TimePicker slider = d as TimePicker;
        if (e.NewValue == null) slider.Value = null;
        else slider.Value                    = (TimeSpan)e.NewValue;
    }

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    /// <value>
    /// The value.
    /// </value>
    public TimeSpan? Value
    {
        get
        {
            // Returns null only when both boxes are empty. An unparsable box counts as 0, and
            // there is no range check here. For example, hours "25" with empty minutes gives
            // TimeSpan(25,0,0), which is one day and one hour.
            if (!string.IsNullOrEmpty(this.txtHours.Text) || !string.IsNullOrEmpty(this.txtMins.Text))
            {
                int hours;
                if (!int.TryParse(this.txtHours.Text, out hours))
                {
                    hours = 0;
                }

                int mins;
                if (!int.TryParse(this.txtMins.Text, out mins))
                {
                    mins = 0;
                }

                return new TimeSpan(hours, mins, 0);

            }
            return null;
        }
        set
        {
            if (value != null)
            {
                var time = (TimeSpan)value;
                // The "0#" format pads single digits, so 5 becomes "05". Only the Hours component
                // is shown, so any whole days are dropped.
                this.txtHours.Text = time.Hours.ToString("0#");
                this.txtMins.Text  = time.Minutes.ToString("0#");
            }
            else
            {
                this.txtHours.Text = string.Empty;
                this.txtMins.Text  = string.Empty;
            }
            this.SelectedTime = value;
        }
    }

    /// <summary>
    /// For example, "7" and "30" give 7×3600 + 30×60 = 27000 seconds, which is 07:30. Input outside
    /// 0–23 or 0–59, or unparsable or empty input, leaves SelectedTime unchanged rather than
    /// clearing it.
    /// </summary>
    private void CheckTime()
    {
        int checkVal = -1;
        if (int.TryParse(this.txtHours.Text, out checkVal))
        {
            if (checkVal >= 0 && checkVal < 24)
            {
                int mins = -1;
                if (int.TryParse(this.txtMins.Text, out mins))
                {
                    if (mins >= 0 && mins < 60)
                    {
                        int hSec = checkVal * 3600;
                        int mSec = mins * 60;
                        int sec = hSec + mSec;
                        this.SelectedTime = TimeSpan.FromSeconds(sec);
                    }
                }
            }
        }
    }

    private void txtHours_TextChanged(object sender, TextChangedEventArgs e)
    {
        this.CheckTime();
    }

    private void txtMins_TextChanged(object sender, TextChangedEventArgs e)
    {
        this.CheckTime();
    }
}
