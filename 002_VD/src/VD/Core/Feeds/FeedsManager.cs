using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;
using VD.Core.Settings;

namespace VD.Core.Feeds
{
    /// <summary>
    /// The feeds the user follows, kept in the application-data folder: read on first use of
    /// Instance, written by Save.
    /// </summary>
    public class FeedsManager
    {
        private static readonly object InstanceLock = new object();
        private static FeedsManager _instance;

        public static string FeedsLocation => Path.Combine(ApplicationSettings.LocalAppData, "feeds.xml");

        public static FeedsManager Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    return _instance ?? (_instance = Load());
                }
            }
        }

        public ObservableCollection<FeedDescription> FeedDescriptions { get; set; } = new ObservableCollection<FeedDescription>();

        public void Save()
        {
            using (var stream = File.Create(FeedsLocation))
            {
                new XmlSerializer(typeof(FeedsManager)).Serialize(stream, this);
            }
        }

        private static FeedsManager Load()
        {
            try
            {
                if (File.Exists(FeedsLocation))
                {
                    using (var stream = File.OpenRead(FeedsLocation))
                    {
                        return (FeedsManager)new XmlSerializer(typeof(FeedsManager)).Deserialize(stream);
                    }
                }
            }
            catch (InvalidOperationException)
            {
            }
            catch (IOException)
            {
            }
            return new FeedsManager();
        }
    }
}
