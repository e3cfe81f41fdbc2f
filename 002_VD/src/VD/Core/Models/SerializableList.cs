using System.Collections.Generic;

namespace VD.Core.Models
{
    /// <summary>
    /// A list that XmlSerializer writes as its items.
    /// </summary>
    public class SerializableList<T> : List<T>
    {
    }
}
