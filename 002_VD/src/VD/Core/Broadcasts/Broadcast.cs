using System.Collections.Generic;
using System.Xml.Serialization;

namespace VD.Core.Broadcasts
{
    /// <summary>
    /// One message of the broadcast feed, shown as a banner. In the feed it reads
    /// &lt;broadcast id="..." version="Free" position="top" expanded="true" background="#223344"
    /// foreground="#ffffff"&gt;&lt;title/&gt;&lt;subtitle/&gt;&lt;button text="..." link="..."/&gt;&lt;/broadcast&gt;.
    /// The appearance values are texts the apps read as they are.
    /// </summary>
    [XmlRoot("broadcast")]
    public class Broadcast
    {
        /// <summary>
        /// Names the message, so that it is shown once.
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("title")]
        public string Title { get; set; }

        [XmlElement("subtitle")]
        public string Subtitle { get; set; }

        /// <summary>
        /// "true" when the banner opens with its subtitle shown.
        /// </summary>
        [XmlAttribute("expanded")]
        public string Expanded { get; set; }

        /// <summary>
        /// "top" for a banner above the content; anything else puts it at the bottom.
        /// </summary>
        [XmlAttribute("position")]
        public string Position { get; set; }

        [XmlAttribute("background")]
        public string Background { get; set; }

        [XmlAttribute("foreground")]
        public string Foreground { get; set; }

        /// <summary>
        /// The edition the message is meant for ("Free", "Plus"); empty for all.
        /// </summary>
        [XmlAttribute("version")]
        public string Version { get; set; }

        [XmlElement("button")]
        public List<BroadcastButton> Buttons { get; set; } = new List<BroadcastButton>();
    }
}
