using System;
using System.IO;
using System.Media;

namespace PelsaRex.Instrumentation.Sounds
{
    /// <summary>
    /// A notification sound: a .wav file, or a group heading in the sound lists (IsGroupName), which
    /// has no file and can't be chosen.
    /// </summary>
    public class Sound
    {
        public Sound(string file)
        {
            File = file;
            Name = string.IsNullOrEmpty(file) ? string.Empty : Path.GetFileNameWithoutExtension(file);
        }

        public Sound(string name, bool isGroupName)
        {
            Name = name;
            IsGroupName = isGroupName;
        }

        public string File { get; private set; }

        public string Name { get; private set; }

        public bool IsGroupName { get; private set; }

        public bool Exists
        {
            get { return !IsGroupName && !string.IsNullOrEmpty(File) && System.IO.File.Exists(File); }
        }

        /// <summary>
        /// Plays the file without waiting for it to end; a group heading or a missing file plays nothing.
        /// </summary>
        public void Play()
        {
            if (!Exists)
                return;
            try
            {
                using (var player = new SoundPlayer(File))
                {
                    player.Play();
                }
            }
            catch (Exception)
            {
                // A file that is not a playable wave file is skipped.
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
