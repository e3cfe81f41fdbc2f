/*
 * XAML markup extension that turns an enum type into an array of localized strings. There is one
 * entry per name, in Enum.GetNames order, looked up in the core resources for the current UI
 * culture.
 */
using System;
using System.Windows.Markup;
using VD.Core.Localization;

namespace PelsaRex.UI.Helpers
{
    public sealed class EnumerateExtension : MarkupExtension
	{
        public Type Type { get; set; }

        public EnumerateExtension(Type type)
		{
			Type = type;
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
            var names = Enum.GetNames(Type);
            string[] localized = new string[names.Length];

            for (int i = 0; i < names.Length; i++)
            {
                // A name without a matching resource leaves a null entry in the array.
                localized[i] = VD.Core.Localization.Resources.ResourceManager.GetString(names[i], LocalizationManager.UICulture);
            }

            return localized;
        }
	}
}
