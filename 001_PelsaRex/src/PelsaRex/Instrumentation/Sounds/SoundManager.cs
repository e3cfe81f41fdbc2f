using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using VD.Core.Localization;

namespace PelsaRex.Instrumentation.Sounds
{
    /// <summary>
    /// The sounds the app plays when a download or a conversion ends or an error occurs, and the lists
    /// they are chosen from: the app's own Sounds folder and the system's Media folder.
    /// </summary>
    public class SoundManager
    {
        private static readonly Lazy<SoundManager> _instance = new Lazy<SoundManager>(() => new SoundManager());

        public static SoundManager Instance
        {
            get { return _instance.Value; }
        }

        private SoundManager()
        {
            DownloadCompletedSounds = LoadSounds();
            ConversionCompletedSounds = LoadSounds();
            ErrorOccurredSounds = LoadSounds();
        }

        public ObservableCollection<Sound> DownloadCompletedSounds { get; private set; }

        public ObservableCollection<Sound> ConversionCompletedSounds { get; private set; }

        public ObservableCollection<Sound> ErrorOccurredSounds { get; private set; }

        public Sound DownloadCompletedSound { get; set; }

        public Sound ConversionCompletedSound { get; set; }

        public Sound ErrorOccurredSound { get; set; }

        public void SetDownloadCompletedSound(string path)
        {
            DownloadCompletedSound = Choose(DownloadCompletedSounds, path, "tada");
        }

        public void SetConversionCompletedSound(string path)
        {
            ConversionCompletedSound = Choose(ConversionCompletedSounds, path, "chimes");
        }

        public void SetErrorOccurredSound(string path)
        {
            ErrorOccurredSound = Choose(ErrorOccurredSounds, path, "chord");
        }

        /// <summary>
        /// The listed sound with the given path; an existing file that is not listed is added; a missing
        /// or empty path gives the listed sound named like the default, else the first listed file.
        /// </summary>
        private static Sound Choose(ObservableCollection<Sound> sounds, string path, string defaultName)
        {
            if (!string.IsNullOrEmpty(path))
            {
                var listed = sounds.FirstOrDefault(s => !s.IsGroupName && string.Equals(s.File, path, StringComparison.OrdinalIgnoreCase));
                if (listed != null)
                    return listed;
                if (File.Exists(path))
                {
                    var sound = new Sound(path);
                    sounds.Add(sound);
                    return sound;
                }
            }
            return sounds.FirstOrDefault(s => !s.IsGroupName && string.Equals(s.Name, defaultName, StringComparison.OrdinalIgnoreCase))
                ?? sounds.FirstOrDefault(s => !s.IsGroupName);
        }

        private static ObservableCollection<Sound> LoadSounds()
        {
            var sounds = new ObservableCollection<Sound>();
            AddGroup(sounds, LocExtension.GetString("ApplicationSounds"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sounds"));
            AddGroup(sounds, LocExtension.GetString("SystemSounds"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Media"));
            return sounds;
        }

        private static void AddGroup(ObservableCollection<Sound> sounds, string groupName, string folder)
        {
            string[] files;
            try
            {
                if (!Directory.Exists(folder))
                    return;
                files = Directory.GetFiles(folder, "*.wav");
            }
            catch (Exception)
            {
                return;
            }
            if (files.Length == 0)
                return;
            sounds.Add(new Sound(groupName, true));
            foreach (var file in files.OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                sounds.Add(new Sound(file));
        }
    }
}
