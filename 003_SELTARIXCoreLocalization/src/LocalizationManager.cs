/*
 * Supplies localized strings by key, using the culture held in Resources.Culture.
 * LocalizationManager lazily builds a ResourceManager from the executing assembly, exposes the UI
 * culture, and keeps a list of registered LocExtension objects. LocExtension's static lookups ask
 * Resources.ResourceManager for the key in LocalizationManager.UICulture and fall back to the key
 * itself when no text is found.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Reflection;

namespace VD.Core.Localization
{
    public static class LocalizationManager
    {
        /// <summary>
        /// Registered extensions, appended by AddLocalization.
        /// </summary>
        static List<LocExtension> _localizations = new List<LocExtension>();
        static ResourceManager _resourceManager;
        static bool _resourceManagerLoaded;
        static CultureInfo _uiCulture;
        static int _localizationPurgeCount;

        public static ResourceManager ResourceManager
        {
            get
            {
                // The loaded flag makes the lookup run at most once, so a null result is cached
                // rather than retried on every get.
                if (_resourceManager == null && _resourceManagerLoaded == false)
                {
                    _resourceManager = GetResourceManager();
                    _resourceManagerLoaded = true;
                }
                return _resourceManager;
            }
            set
            {
                if (value == null) { throw new ArgumentNullException("value"); }
                _resourceManager = value;
                UpdateLocalizations();
            }
        }

        public static CultureInfo UICulture
        {
            get
            {
                // When no culture is set, the current culture is stored back into
                // Resources.Culture, so later reads return that same value.
                if (Resources.Culture == null) { Resources.Culture = CultureInfo.CurrentCulture; }
                return Resources.Culture;
            }
            set
            {
                _uiCulture = value;
                Resources.Culture = value;
                UpdateLocalizations();
            }
        }

        public static void AddLocalization(LocExtension localization)
        {
            if (localization == null) { throw new ArgumentNullException("localization"); }
            // Once the counter exceeds 50, the list is replaced by a copy of itself and the
            // counter restarts at zero.
            if (_localizationPurgeCount > 50)
            {
                var newLoc = new List<LocExtension>(_localizations.Count);
                foreach (var loc in _localizations) { newLoc.Add(loc); }
                _localizations = newLoc;
                _localizationPurgeCount = 0;
            }
            _localizations.Add(localization);
            _localizationPurgeCount++;
        }

        static ResourceManager GetResourceManager()
        {
            // Finds GetExecutingAssembly through reflection and invokes it as a static method with
            // no arguments.
            var method = typeof(Assembly).GetRuntimeMethods().FirstOrDefault(
                m => m.Name.Equals("GetExecutingAssembly"));
            if (method != null)
            {
                var assembly = method.Invoke(null, null) as Assembly;
                if (assembly != null)
                {
                    // The base name is the assembly's simple name plus ".Resources". A missing
                    // manifest exception is swallowed, so the method returns null.
                    try { return new ResourceManager(assembly.GetName().Name + ".Resources", assembly); }
                    catch (MissingManifestResourceException) { }
                }
            }            
            return null;
        }

        static void UpdateLocalizations()
        {
        }
    }

    public class LocExtension: ILocExtension
    {
        public string Key { get; set; }

        public string Format { get; set; }

        public LocExtension() { }

        public LocExtension(string key)
        {
            Key = key;
        }

        public static object GetValue(string key, string format)
        {
            if (string.IsNullOrEmpty(key)) { return string.Empty; }
            // Reads from Resources.ResourceManager, not from LocalizationManager.ResourceManager.
            var value = Resources.ResourceManager.GetString(key, LocalizationManager.UICulture);
            // A missing or empty translation yields the key itself.
            value = !string.IsNullOrEmpty(value) ? value : key;

            if (string.IsNullOrEmpty(format)) { return value; }
            // The value fills placeholder {0}. For example, key "Save" with no resource and format
            // "[{0}]" gives "[Save]".
            return string.Format(format, value);
        }

        public static object GetValue(string key)
        {
            return GetValue(key, null);
        }

        public static string GetString(string key)
        {
            if (string.IsNullOrEmpty(key)) { return string.Empty; }
            var value = Resources.ResourceManager.GetString(key, LocalizationManager.UICulture);
            // Same lookup and fallback as GetValue, but with no formatting and a string return
            // type.
            return string.IsNullOrEmpty(value) ? key : value;
        }
    }
}
