/*
 * Chooses a progress bar brush from a Task's Status. Active, waiting, paused, stopping and
 * finished tasks get opaque blue (7, 123, 247), and errors get red (209, 33, 34). A DownloadTask
 * in error that has children and does not show single master data stays blue. A parameter of "1"
 * selects a second branch that differs only in its default case, which gives white. A null value
 * gives blue, and every call creates a new brush.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using VD.Core.Tasks;
using VD.Core.Conversion;
using VD.Core.Enums;

namespace PelsaRex.UI.Converters
{
    /// <summary>
    /// The attribute names TaskStatus, but Convert casts the value to Task and reads its Status.
    /// </summary>
    [ValueConversion(typeof(TaskStatus), typeof(Brush))]
    class Status2ProgressbarColorConverter : MarkupExtension, IValueConverter
    {
        #region Converter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Brush brush;
            // A non-null parameter that is not a string throws here. Any string other than "1"
            // uses this first branch.
            if (parameter == null || (string)parameter != "1")
            {
                // A non-null value that is not a Task makes the cast throw.
                if (value != null)
                    switch (((Task)value).Status)
                    {
                        case TaskStatus.Working:
                        case TaskStatus.Waiting:
                        case TaskStatus.Paused:
                        case TaskStatus.Stopping:
                            brush = new SolidColorBrush(Color.FromArgb(255, 7, 123, 247));
                            break;
                        case TaskStatus.Finish:
                            brush = new SolidColorBrush(Color.FromArgb(255, 7, 123, 247));
                            break;
                        case TaskStatus.Error:

                            if (value is DownloadTask)
                            {
                                var t = (DownloadTask)value;
                                // For example, an erroring DownloadTask with three children and
                                // DisplaySingleMasterTaskData false stays blue. With no children,
                                // or with single master data shown, it turns red.
                                if (t.Children != null && t.Children.Count > 0 && !t.DisplaySingleMasterTaskData)
                                {
                                    brush = new SolidColorBrush(Color.FromArgb(255, 7, 123, 247));
                                }
                                else
                                {
                                    brush = new SolidColorBrush(Color.FromArgb(255, 209, 33, 34));
                                }
                            }
                            else
                                brush = new SolidColorBrush(Color.FromArgb(255, 209, 33, 34));
                            break;
                        // In this branch, statuses not listed above also get blue.
                        default:
                            brush = new SolidColorBrush(Color.FromArgb(255, 7, 123, 247));
                            break;
                    }
                else
                    brush = new SolidColorBrush(Color.FromArgb(255, 7, 123, 247));
            }
            else
            {
                // Same mapping as the first branch except for the default case below.
                if (value != null)
                    switch (((Task)value).Status)
                    {
                        case TaskStatus.Working:
                        case TaskStatus.Waiting:
                        case TaskStatus.Paused:
                        case TaskStatus.Stopping:
                            brush = new SolidColorBrush(Color.FromArgb(255, 7, 123, 247));
                            break;
                        case TaskStatus.Finish:
                            brush = new SolidColorBrush(Color.FromArgb(255, 7, 123, 247));
                            break;
                        case TaskStatus.Error:

                            if (value is DownloadTask)
                            {
                                var t = (DownloadTask)value;
                                if (t.Children != null && t.Children.Count > 0 && !t.DisplaySingleMasterTaskData)
                                {
                                    brush = new SolidColorBrush(Color.FromArgb(255, 7, 123, 247));
                                }
                                else
                                {
                                    brush = new SolidColorBrush(Color.FromArgb(255, 209, 33, 34));
                                }
                            }
                            else
                                brush = new SolidColorBrush(Color.FromArgb(255, 209, 33, 34));
                            break;
                        default:
                            // Only with parameter "1": statuses not listed above get opaque white.
                            brush = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                            break;
                    }
                else
                    brush = new SolidColorBrush(Color.FromArgb(255, 7, 123, 247));
            }
            // Exactly one case of the switch, or the null branch, has assigned brush before this
            // point.
            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region MarkupExtension

        /// <summary>
        /// Each XAML use gets its own instance; Convert keeps no state between calls.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new Status2ProgressbarColorConverter();
        }

        #endregion

    }
}
