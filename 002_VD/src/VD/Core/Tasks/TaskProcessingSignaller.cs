using System;

namespace VD.Core.Tasks
{
    /// <summary>
    /// Told by a task each time it has done one of its parts (their count so far); returns true
    /// when the user wants the task stopped.
    /// </summary>
    public delegate bool TaskProcessingSignaller(int processingStatus, EventArgs e);
}
