using System.Xml.Serialization;

namespace VD.Core.Broadcasts
{
    /// <summary>
    /// A button of a broadcast banner: its caption and the page it opens.
    /// </summary>
    public class BroadcastButton
    {
        [XmlAttribute("text")]
        public string Text { get; set; }

        [XmlAttribute("link")]
        public string Link { get; set; }
    }
}
