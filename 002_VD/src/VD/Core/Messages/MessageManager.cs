/*
 * Keeps a list of message strings and the time one was last shown, stored as XML in messages.xml
 * under the local application data folder. Instance builds one shared object under a lock, loading
 * it from that file when it exists. When the file is missing or cannot be read, Instance falls
 * back to an empty manager. Save writes that shared object back over the file, so changes to
 * Messages or LastMessageDisplayTime last only after Save runs.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using VD.Core.Models;

namespace VD.Core.Messages
{
    public class MessageManager
    {
        static MessageManager instance = null;
        protected MessageManager()
        {
            Messages = new SerializableList<string>();
        }

        public SerializableList<string> Messages { get; set; }

        public static string MessageSettingsLocation
        {
            get
            {
                return Path.Combine(LocalAppData, "messages.xml");
            }
        }

        [XmlIgnore]
        public static string LocalAppData
        {
            get
            {
                string fPath = Path.Combine(Environment
                    .GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "PelsaRex");
                // Failures to create the folder are swallowed and the path is still returned, so
                // later file access may throw; Instance and Save both catch that.
                try
                {
                    if (!Directory.Exists(fPath))
                    {
                        Directory.CreateDirectory(fPath);
                    }
                }
                catch { }
                return fPath;
            }
        }


        static object lockFlag = new object();
        public static MessageManager Instance
        {
            get
            {
                // The lock makes concurrent first calls read the file once; later calls find
                // instance set and return it.
                lock (lockFlag)
                {
                    if (instance == null)
                    {
                        try
                        {
                            if (File.Exists(MessageSettingsLocation))
                            {
                                using (FileStream fs = new FileStream(MessageSettingsLocation, FileMode.Open, FileAccess.Read))
                                {
                                    XmlSerializer ser1 = new XmlSerializer(typeof(MessageManager));
                                    instance = (MessageManager)ser1.Deserialize(fs);
                                }
                            }
                            else instance = new MessageManager();
                        }
                        catch
                        {
                            // Any read or deserialization error, such as malformed XML, yields an
                            // empty list, and the next Save overwrites the file.
                            instance = new MessageManager();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Stays DateTime.MinValue until set, since nothing here assigns it.
        /// </summary>
        public DateTime LastMessageDisplayTime { get; set; }

        public void Save()
        {
            try
            {
                // FileMode.Create truncates an existing file, and any error below is swallowed, so
                // a failed save gives no sign.
                using (FileStream fs = new FileStream(MessageSettingsLocation, FileMode.Create))
                {
                    XmlSerializer ser1 = new XmlSerializer(typeof(MessageManager));
                    ser1.Serialize(fs, instance);
                }
            }
            catch { }
        }
    }
}
