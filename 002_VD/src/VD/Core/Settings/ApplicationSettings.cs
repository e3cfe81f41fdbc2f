using System;
using System.IO;
using System.Xml.Serialization;
using VD.Core.Messages;

namespace VD.Core.Settings
{
    /// <summary>
    /// The user's settings, kept as XML in the application-data folder: read on first use of
    /// Instance, written by Save. A missing or unreadable file gives the defaults.
    /// </summary>
    public class ApplicationSettings
    {
        public enum DownloadCCChoice
        {
            Yes
        }

        private static readonly object InstanceLock = new object();
        private static ApplicationSettings _instance;

        public static string LocalAppData => MessageManager.LocalAppData;

        public static string SettingsLocation => Path.Combine(LocalAppData, "settings.xml");

        public static ApplicationSettings Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    return _instance ?? (_instance = Load());
                }
            }
        }

        private static ApplicationSettings Load()
        {
            try
            {
                if (File.Exists(SettingsLocation))
                {
                    using (var stream = File.OpenRead(SettingsLocation))
                    {
                        return (ApplicationSettings)new XmlSerializer(typeof(ApplicationSettings)).Deserialize(stream);
                    }
                }
            }
            catch (InvalidOperationException)
            {
            }
            catch (IOException)
            {
            }
            return new ApplicationSettings();
        }

        public void Save()
        {
            using (var stream = File.Create(SettingsLocation))
            {
                new XmlSerializer(typeof(ApplicationSettings)).Serialize(stream, this);
            }
        }

        public bool DownloadAutoSubtitles { get; set; }

        public DownloadCCChoice DownloadClosedCaptionsImmediately { get; set; }

        public string CCPreferredLanguage { get; set; }

        public string CCAlternativeLanguage { get; set; }

        public string CCLanguageSelected { get; set; }

        public bool HttpProxyUse { get; set; }

        public string HttpProxy { get; set; }

        public string HttpPort { get; set; }

        public string ProxyUser { get; set; }

        public string ProxyPassword { get; set; }
    }
}
