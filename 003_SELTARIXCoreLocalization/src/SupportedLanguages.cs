/*
 * Defines a fixed set of UI languages, each pairing a display name in its own language with a
 * CultureInfo, and exposes them as one shared, lazily built list.
 */
using System.Collections.Generic;
using System.Globalization;

namespace VD.Core.Localization
{
    public class SupportedLanguage
    {
        public string Name { get; private set; }
        public CultureInfo Code { get; private set; }

        public SupportedLanguage(
            string name, 
            CultureInfo code)
        {
            Name = name;
            Code = code;
        }
    }

    public class SupportedLanguages
    {
        private static List<SupportedLanguage> _supportedLanguages;
        /// <summary>
        /// The list is built on first read and cached in the static field, so every later read
        /// returns that same list instance.
        /// </summary>
        public static List<SupportedLanguage> Languages => _supportedLanguages ?? (_supportedLanguages = CreateSupportedLanguages());
        private static List<SupportedLanguage> CreateSupportedLanguages()
        {
            // Capacity 6 matches the six entries; the codes mix neutral cultures such as "de" with
            // specific ones such as "pt-BR".
            var list = new List<SupportedLanguage>(6)
            {
                new SupportedLanguage("Deutsch", new CultureInfo("de")),
                new SupportedLanguage("English", new CultureInfo("en")),
                new SupportedLanguage("Español", new CultureInfo("es-ES")),
                new SupportedLanguage("Français", new CultureInfo("fr")),
                new SupportedLanguage("Português (Brasil)", new CultureInfo("pt-BR")),
                new SupportedLanguage("Türkçe", new CultureInfo("tr"))
            };
            return list;
        }
    }
}
