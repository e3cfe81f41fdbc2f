using System;
using System.Runtime.Loader;

namespace VD.Core.Tests.Support
{
    /// <summary>
    /// A second copy of the core in its own load context: its singletons are new and read their
    /// files on first use, as when the program starts again.
    /// </summary>
    internal sealed class NewLoad : IDisposable
    {
        private readonly AssemblyLoadContext _context = new AssemblyLoadContext("new load", isCollectible: true);

        /// <summary>
        /// The Instance of the new copy's class of the same name as type.
        /// </summary>
        public object InstanceOf(Type type)
        {
            var copy = _context.LoadFromAssemblyPath(type.Assembly.Location).GetType(type.FullName);
            return copy.GetProperty("Instance").GetValue(null);
        }

        public void Dispose()
        {
            _context.Unload();
        }
    }
}
