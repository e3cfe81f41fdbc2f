namespace VD.Core.Tasks
{
    /// <summary>
    /// The base of the tasks that write files to a disc. Like a conversion, such a task can be
    /// stopped while it works. This build has no disc burning, so no task derives from it.
    /// </summary>
    public abstract class BurningTaskBase : Task
    {
    }
}
