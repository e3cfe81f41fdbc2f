/*
 * A resource dictionary that holds one source address per skin and loads the one that matches
 * App.Skin. Setting either address calls UpdateSource. It assigns Source only when the chosen
 * address is not null and differs from the current one, so the same resources are not reloaded.
 */
namespace PelsaRex.UI.Skin
{
    using System;
    using System.Windows;

    public class SkinResourceDictionary : ResourceDictionary
    {
        private Uri _lightBlueSource;
        private Uri _darkSource;
        public SkinResourceDictionary(Uri lightBlueSource, Uri darkSource)
        {
            // The constructor only stores the addresses; nothing loads until UpdateSource runs or
            // a property is set.
            _lightBlueSource = lightBlueSource;
            _darkSource = darkSource;
        }
        public Uri LightBlueSource
        {
            get { return _lightBlueSource; }
            set
            {
                _lightBlueSource = value;
                UpdateSource();
            }
        }

        public Uri DarkSource
        {
            get { return _darkSource; }
            set
            {
                _darkSource = value;
                UpdateSource();
            }
        }

        public void UpdateSource()
        {
            // Any skin other than LightBlue selects the dark source.
            Uri resource = (App.Skin == Skin.LightBlue) ? LightBlueSource : DarkSource;

            if (resource != null && this.Source != resource)
            {
                this.Source = resource;
            }
        }
    }
}
