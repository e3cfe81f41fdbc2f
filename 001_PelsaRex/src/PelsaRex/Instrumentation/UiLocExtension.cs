using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using VD.Core.Localization;

namespace PelsaRex.Instrumentation
{
    /// <summary>
    /// The Key property is the content property, so the key can be written as the extension's
    /// positional argument.
    /// </summary>
    [ContentProperty("Key")]
    [MarkupExtensionReturnType(typeof(object))]
    public class UiLocExtension : MarkupExtension
    {
        public UiLocExtension() { }
        public UiLocExtension(string key) { this.Key = key; }

        public string Key { get; set; }
        public string Format { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            object result;
            if (serviceProvider == null)
                result = null;
            else
            {
                IProvideValueTarget provideValueTarget = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
                DependencyObject targetObject = provideValueTarget.TargetObject as DependencyObject;
                // The localized value is converted to the target property's type before it is
                // assigned, because a binding-free markup value is not converted automatically.
                object obj = LocExtension.GetValue(Key, Format);
                bool targetIsDependencyProperty = provideValueTarget.TargetProperty is DependencyProperty;
                if (targetIsDependencyProperty)
                {
                    DependencyProperty dependencyProperty = provideValueTarget.TargetProperty as DependencyProperty;
                    if (obj is IConvertible)
                        obj = ConvertTo(obj, dependencyProperty.PropertyType);
                }
                else
                {
                    // A target that is no CLR property either, as inside a template, takes the
                    // value as it is.
                    PropertyInfo propertyInfo = provideValueTarget.TargetProperty as PropertyInfo;
                    if (obj is IConvertible && propertyInfo != null)
                        obj = ConvertTo(obj, propertyInfo.PropertyType);
                }
                // Falls back to the key itself so a missing resource still shows visible text.
                result = obj ?? Key;
            }
            return result;
        }

        /// <summary>
        /// The type's own converter reads text as XAML does, e.g. an enum name, a brush colour or
        /// a nullable number; other values go through Convert.ChangeType.
        /// </summary>
        internal static object ConvertTo(object value, Type type)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(type);
            return converter.CanConvertFrom(value.GetType()) ? converter.ConvertFrom(value) : Convert.ChangeType(value, type);
        }
    }
}
