using System;
using System.Threading;

namespace VD.Core.Common
{
    /// <summary>
    /// Runs an action every interval while it is started. A tick that comes while the last one
    /// still runs is skipped, unless repeats lets ticks run over each other.
    /// </summary>
    public class PclTimer
    {
        private readonly TimeSpan _interval;
        private readonly Action _action;
        private readonly bool _repeats;
        private Timer _timer;
        private int _running;

        public PclTimer(TimeSpan interval, Action action, bool repeats = false)
        {
            _interval = interval;
            _action = action;
            _repeats = repeats;
        }

        public bool IsRunning { get; private set; }

        public PclTimer Start()
        {
            lock (this)
            {
                if (!IsRunning)
                {
                    IsRunning = true;
                    _timer = new Timer(_ => Tick(), null, _interval, _interval);
                }
                return this;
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
            if (!IsRunning || (Interlocked.Exchange(ref _running, 1) == 1 && !_repeats))
            {
                return;
            }
            try
            {
                _action();
            }
            finally
            {
                Interlocked.Exchange(ref _running, 0);
            }
        }
    }
}
