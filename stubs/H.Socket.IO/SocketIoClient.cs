// Stand-in for H.Socket.IO: a Socket.IO client that reaches no server. Handlers and events are
// kept, ConnectAsync reports that no connection was made, and Emit sends nothing.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace H.Socket.IO
{
#pragma warning disable CS0067 // the events are never raised: no server is reached

    public class SocketIoClient
    {
        private readonly Dictionary<string, List<Action<string>>> _handlers = new Dictionary<string, List<Action<string>>>();

        public event EventHandler<EventArgs> Connected;

        public event EventHandler<ErrorReceivedEventArgs> ErrorReceived;

        public event EventHandler<ExceptionOccurredEventArgs> ExceptionOccurred;

        public void On(string name, Action<string> handler)
        {
            if (!_handlers.TryGetValue(name, out var list))
                _handlers[name] = list = new List<Action<string>>();
            list.Add(handler);
        }

        public Task<bool> ConnectAsync(Uri uri)
        {
            return Task.FromResult(false);
        }

        public void Emit(string name, object value)
        {
        }
    }

    public class ErrorReceivedEventArgs : EventArgs
    {
        public string Namespace { get; set; }

        public string Value { get; set; }
    }

    public class ExceptionOccurredEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
    }
}
