/*
 * WPF binding converters that turn view-model values into what controls show, each working on its
 * own with no shared state. Some also derive from MarkupExtension, so XAML can create them inline;
 * ProvideValue returns a new instance each time. Most one-way converters throw
 * NotSupportedException from ConvertBack. Inputs of the wrong type mostly fall back to null,
 * false, zero or a default value rather than throwing. Several converters read their binding
 * parameter as a string, either as a number or as a flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Globalization;
using System.Windows.Media.Imaging;

using ListView = System.Windows.Controls.ListView;
using ToggleButton = System.Windows.Controls.Primitives.ToggleButton;

using VD.Core.Models;
using VD.Core.Localization;
using PelsaRex.ViewModel;

namespace PelsaRex.UI.Converters
{
  /// <summary>
  /// Finds the converter option for a target device. The single-value form takes the device options
  /// list as the ConverterParameter. The multi-value form expects exactly two bound values, device
  /// first and list second, so both can update through bindings.
  /// </summary>
  public class TargetDevice2ConverterOptionConverter : IValueConverter, IMultiValueConverter
  {
    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {

      VideoConversion.ConverterOptions option;
      if (value != null && value is VideoConversionProfile.TargetDevices && parameter != null && parameter is List<VideoConversion.ConverterOptions>)
      {
        var list = (List<VideoConversion.ConverterOptions>)parameter;
        var device = (VideoConversionProfile.TargetDevices)value;
        // FirstOrDefault returns the first option whose TargetDevice matches. With no match the
        // result is null, the same as for bad inputs.
        option = list.FirstOrDefault(t => t.TargetDevice == device);
      }
      else
      {
        option = null;
      }
      return option;
    }

    #endregion

    #region IMultiValueConverter Members

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      VideoConversion.ConverterOptions ret;
      if (values != null &&
        values.Length == 2)
      {
        object val1 = values[0];
        object val2 = values[1];
        if (val1 != null &&
          val1 is VideoConversionProfile.TargetDevices &&
          val2 != null &&
          val2 is List<VideoConversion.ConverterOptions>)
        {
          var list = (List<VideoConversion.ConverterOptions>)val2;
          var device = (VideoConversionProfile.TargetDevices)val1;
          ret = list.FirstOrDefault(t => t.TargetDevice == device);
        }
        else
        {
          ret = null;
        }
      }
      else
      {
        ret = null;
      }

      return ret;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    #endregion
  }

  /// <summary>
  /// Only values[1] is read, and it must be the ComboBox. The icon is taken from the selected
  /// item's Url, or from the typed text when nothing is selected.
  /// </summary>
  [ValueConversion(typeof(System.Windows.Controls.ComboBox), typeof(RenderTargetBitmap))]
  public class UrlCombo2IconConverter : MarkupExtension, IMultiValueConverter
  {
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      return new UrlCombo2IconConverter();
    }

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      var combo = values[1] as System.Windows.Controls.ComboBox;
      var converter = new IconConverter();
      // The bounds check guards against SelectedIndex being -1 or stale while Items change. A
      // selected item is cast to DetectedItemViewModel.
      if (combo.SelectedIndex >= 0 && combo.Items.Count > combo.SelectedIndex)
      {
        return converter.Convert(((DetectedItemViewModel)combo.Items[combo.SelectedIndex]).Url, targetType, parameter, culture);
      }
      else if (!string.IsNullOrEmpty(combo.Text))
      {
        return converter.Convert(combo.Text, targetType, parameter, culture);
      }
      else
      {
        return null;
      }

    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }

  /// <summary>
  /// Adds a numeric ConverterParameter to the bound value, and ConvertBack subtracts it again as an
  /// int.
  /// </summary>
  [ValueConversion(typeof(int), typeof(int))]
  public class ValueModificatorConverter : IValueConverter
  {
    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      double param = 0;
      double input = 0;
      double ret = 0;
      bool isError = false;

      //FirstValue param
      try
      {
        // Unboxing succeeds only for a boxed double. A boxed int such as 5 throws here, and the
        // catch block then parses "5" from its text instead.
        input = (double)value;
      }
      catch
      {
        if (value == null || !Double.TryParse(value.ToString(), out input))
        {
          isError = true;
          // Reached only when value is null or not parsable; the result falls back to zero.
          ret = 0;
        }
      }

      if (!isError)
      {
        //SecondValue
        if (parameter is string && Double.TryParse((string)parameter, out param))
        {
        }
        else if (parameter is double)
        {
          param = (double)parameter;
        }
        else
        {
          isError = true;
          ret = (double)value;
        }

        if (!isError)
        {
          ret = input + param;
        }
      }
      // Negative results are clamped to zero, so a value of 10 with parameter "-15" gives 0, not
      // -5.
      return (ret < 0) ? 0 : ret;
    }

    /// <summary>
    /// Unlike Convert, no clamping is applied. A non-int value, or a parameter that is not an int,
    /// returns the value unchanged.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (!(value is int)) return value;
      int param;
      if (parameter is string && int.TryParse((string)parameter, out param))
      {
      }
      else if (parameter is int)
      {
        param = (int)parameter;
      }
      else
      {
        return value;
      }

      int input = (int)value;
      return input - param;
    }

    #endregion
  }

  class ViewsToStringConverter : IValueConverter
  {
    #region IValueConverter Members

    /// <summary>
    /// Scales a view count to K, M or B with two decimals and inserts it into the localized
    /// "ViewsTemplate" format string. For example, 1234567 becomes 1.23 and then "1.23M".
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null || !(value is Int64))
        return String.Empty;
      Int64 val = (Int64)value;
      string ret = "0";
      // Counts of one trillion or more match no branch and keep the initial "0".
      if (val < 1000)
        ret = val.ToString();
      else if (val < 1000000)
        ret = Math.Round((double)val / 1000, 2) + "K";
      else if (val < 1000000000)
        ret = Math.Round(val / 1000000d, 2) + "M";
      else if (val < 1000000000000)
        ret = Math.Round(val / 1000000000d, 2) + "B";

      var cl = LocExtension.GetString("ViewsTemplate");

      return String.Format(cl, ret);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    #endregion
  }

  /// <summary>
  /// Sizes the last GridView column of a ListView to fill the width left over by the other columns.
  /// An integer parameter is a minimum width.
  /// </summary>
  public class WidthConverter : IValueConverter
  {

    public object Convert(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value == null)
        return null;

      var widthConverter = value as System.Windows.Controls.ListView;
      var gv = widthConverter.View as GridView;

      int minWidth = 0;

      // Any parameter that does not parse as an integer is taken as a percentage form. A null
      // parameter leaves minWidth at 0.
      bool isByPercentage = (parameter != null) ? !Int32.TryParse(parameter.ToString(), out minWidth) : false;

      if (isByPercentage)
      {
        //it is percentage
        string percentageString = parameter.ToString();
        // The last character is dropped, and the rest is parsed and used as a direct multiplier of
        // the ListView's ActualWidth.
        double percnt = Double.Parse(percentageString.Substring(0, percentageString.Length - 1));

        return widthConverter.ActualWidth * percnt;
      }

      double otherColumnsWidth = 0;
      // The loop stops before the last column, which is the one being sized.
      for (int i = 0; i < gv.Columns.Count - 1; i++)
        otherColumnsWidth += gv.Columns[i].ActualWidth;

      double listViewWidth = widthConverter.ActualWidth - otherColumnsWidth;

      // Example: a width of 500, other columns of 100 and 150, and three columns give 250 left
      // over, and 250 - 2*3 returns 244. If the remaining width is at or below the minimum, the
      // minimum is returned unchanged.
      if (listViewWidth > minWidth)
        return listViewWidth - 2 * gv.Columns.Count;

      return minWidth;
    }

    public object ConvertBack(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }

  [ValueConversion(typeof(bool), typeof(TextAlignment))]
  public class EnabledToTextAlignmentConverter : MarkupExtension, IValueConverter
  {
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      return new EnabledToTextAlignmentConverter();
    }

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // True maps to Left and false to Right. A non-bool value also gives Left.
      if (value is bool)
        return (bool)value == true ? TextAlignment.Left : TextAlignment.Right;
      return TextAlignment.Left;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return ((TextAlignment)value == TextAlignment.Left) ? true : false;
    }
  }

  [ValueConversion(typeof(bool), typeof(Visibility))]
  public class Bool2VisibilityConverter : MarkupExtension, IValueConverter, IMultiValueConverter
  {
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      return new Bool2VisibilityConverter();
    }

    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Visible for true and Collapsed for false, inverted when the parameter's text is exactly
      // "1". The value is cast directly to bool.
      if (parameter == null || !parameter.ToString().Equals("1"))
        return ((bool)value == true) ? Visibility.Visible : Visibility.Collapsed;
      else
        return ((bool)value == true) ? Visibility.Collapsed : Visibility.Visible;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return ((Visibility)value == Visibility.Visible) ? true : false;
    }
    #endregion

    #region IMultiValueConverter Members

    /// <summary>
    /// All bool values are ANDed together, and non-bool entries are skipped. If the first value is
    /// not a bool, the result is false. Example: true and false give Collapsed, or Visible with
    /// parameter "1".
    /// </summary>
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      bool result = true;

      if (values == null || values.Length < 1 || !(values[0] is bool))
        result = false;

      foreach (object value in values)
      {
        if (value is bool)
          result = result && System.Convert.ToBoolean(value);
      }

      Visibility flag;
      if (parameter == null || !parameter.ToString().Equals("1"))
        flag = result ? Visibility.Visible : Visibility.Collapsed;
      else
        flag = result ? Visibility.Collapsed : Visibility.Visible;

      return flag;
    }

    /// <summary>
    /// Every target receives the same bool, true only when the value is Visible. The "1" inversion
    /// is not applied here.
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      object[] results = new object[targetTypes.Length];

      bool result = ((Visibility)value == Visibility.Visible) ? true : false;

      for (int i = 0; i < results.Length; i++)
        results[i] = result;

      return results;
    }
    #endregion
  }

  /// <summary>
  /// Compares the value's and the parameter's text case-insensitively, so one radio button can be
  /// bound to each enum member.
  /// </summary>
  class Enum2BoolConverter : IValueConverter
  {
    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null || parameter == null)
        return false;
      var first = value.ToString();
      var second = parameter.ToString();
      return first.Equals(second, StringComparison.InvariantCultureIgnoreCase);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      object result;
      if ((value == null) || (parameter == null))
      {
        // Without a value or parameter, the first declared member of the target enum type is
        // returned.
        result = Enum.GetValues(targetType).GetValue(0);
      }
      else
      {
        bool val = (bool)value;
        var param = parameter.ToString();
        // Enum.Parse turns the parameter's text into the member when the button is checked.
        // Unchecking yields null.
        if (val)
          result = Enum.Parse(targetType, param);
        else
          result = null;
      }
      return result;
    }

    #endregion
  }
}
