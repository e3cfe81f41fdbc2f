using System;
using System.Threading;

namespace VD.Core.Common
{
    /// <summary>
    /// Runs an action every interval while it is started; with runOnce, only once after the
    /// interval.
    /// </summary>
    public class PclTimer
    {
        private readonly TimeSpan _interval;
        private readonly Action _action;
        private readonly bool _runOnce;
        private Timer _timer;

        public PclTimer(TimeSpan interval, Action action, bool runOnce)
        {
            _interval = interval;
            _action = action;
            _runOnce = runOnce;
        }

        public bool IsRunning { get; private set; }

        public void Start()
        {
            lock (this)
            {
                if (IsRunning)
                {
                    return;
                }
                IsRunning = true;
                _timer = new Timer(_ => Tick(), null, _interval, _runOnce ? Timeout.InfiniteTimeSpan : _interval);
            }
        }

        public void Stop()
        {
            lock (this)
            {
                IsRunning = false;
                _timer?.Dispose();
                _timer = null;
            }
        }

        private void Tick()
        {
            if (!IsRunning)
            {
                return;
            }
            if (_runOnce)
            {
                Stop();
            }
            _action();
        }
    }
}
