using VD.Core.Models;

namespace PelsaRex.Entities
{
    /// <summary>
    /// A bug report that carries the app's recent log lines.
    /// </summary>
    public interface IBugReport
    {
        SerializableList<string> ActivityLog { get; set; }
    }
}
