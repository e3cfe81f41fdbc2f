using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace VD.Core.Tests.Support
{
    internal static class AppDataFolder
    {
        /// <summary>
        /// The core keeps its settings, cache and task list in the user's application-data folder;
        /// the tests give it a folder of their own (XDG_DATA_HOME is where .NET finds it here),
        /// removed when the run ends.
        /// </summary>
        [ModuleInitializer]
        internal static void UseOwnFolder()
        {
            // .NET gives no folder while it does not exist.
            string folder = Path.Combine(Path.GetTempPath(), "VD.Core.Tests-" + Environment.ProcessId);
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
            {
                try
                {
                    Directory.Delete(folder, true);
                }
                catch (IOException)
                {
                }
            };
        }
    }
}
