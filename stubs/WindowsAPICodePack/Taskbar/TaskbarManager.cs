// Stand-in for the Windows API Code Pack taskbar progress: there is no taskbar button here, so the
// state and value are only kept.
namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public enum TaskbarProgressBarState
    {
        NoProgress,
        Normal
    }

    public class TaskbarManager
    {
        private static readonly TaskbarManager _instance = new TaskbarManager();

        private TaskbarProgressBarState _state;
        private int _value;
        private int _maximum;

        private TaskbarManager()
        {
        }

        public static TaskbarManager Instance
        {
            get { return _instance; }
        }

        public void SetProgressState(TaskbarProgressBarState state)
        {
            _state = state;
        }

        public void SetProgressValue(int currentValue, int maximumValue)
        {
            _value = currentValue;
            _maximum = maximumValue;
        }
    }
}
