using System;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using VD.Core.Localization;

namespace PelsaRex.UI.Helpers
{
    /// <summary>
    /// Key is the content property, so the lookup key can be written positionally, as element
    /// content, or as Key=.
    /// </summary>
    [ContentProperty("Key")]
    [MarkupExtensionReturnType(typeof(object))]
    public class UiLocExtension : MarkupExtension
    {
        public UiLocExtension() { }
        public UiLocExtension(string key) { Key = key; }

        public string Key { get; set; }
        public string Format { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null) return null;

            var provideTarget = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
            var targetObject = provideTarget.TargetObject as DependencyObject;

            var value = LocExtension.GetValue(Key, Format);

            // Whether the target is a dependency property or a plain CLR property, an IConvertible
            // result is converted to that property's type so the assignment accepts it; any other
            // target, as inside a template, takes the value as it is.
            if (provideTarget.TargetProperty is DependencyProperty)
            {
                var dp = provideTarget.TargetProperty as DependencyProperty;
                if (value is IConvertible)
                    value = Instrumentation.UiLocExtension.ConvertTo(value, dp.PropertyType);
            }
            else
            {
                var pi = provideTarget.TargetProperty as PropertyInfo;
                if (value is IConvertible && pi != null)
                    value = Instrumentation.UiLocExtension.ConvertTo(value, pi.PropertyType);
            }
            return value;
        }
    }
}
