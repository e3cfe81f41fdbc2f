using System;
using System.Globalization;
using System.Windows.Data;

namespace PelsaRex.UI.Converters
{
    /// <summary>
    /// A schedule time (DateTime, only its time of day counts) ↔ the TimePicker's TimeSpan?.
    /// </summary>
    public class TimeOfDayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime d ? (TimeSpan?)d.TimeOfDay : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is TimeSpan t ? DateTime.Today.Add(t) : Binding.DoNothing;
        }
    }

    /// <summary>
    /// An enum value ↔ its number as text, the Code of a GenericComboItem list (e.g. SchedulerTypes).
    /// </summary>
    public class EnumToCodeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Enum ? System.Convert.ToInt32(value).ToString() : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string s && int.TryParse(s, out int n) && targetType.IsEnum ? Enum.ToObject(targetType, n) : Binding.DoNothing;
        }
    }

    /// <summary>
    /// A nullable enum (e.g. ItemPosition?) ↔ the index of a combo whose first entry is "None":
    /// null is 0 and each member follows in declaration order.
    /// </summary>
    public class NullableEnumIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Enum ? System.Convert.ToInt32(value) + 1 : 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Type enumType = Nullable.GetUnderlyingType(targetType) ?? targetType;
            return value is int i && i > 0 && enumType.IsEnum ? Enum.ToObject(enumType, i - 1) : null;
        }
    }
}
