using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Welletec.Cloud.Tests
{
    /// <summary>
    /// Points the user's home and app-data folders at a fresh temporary folder before any program
    /// type reads them (GetFolderPath answers only for folders that exist), so no test touches the real profile.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "welletec-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void Initialize()
        {
            Directory.CreateDirectory(Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("HOME", Root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            // The server stand-in runs in this process; the program's code blocks on tasks in places, so
            // enough pool threads are kept ready for the server to answer while tests wait on it.
            ThreadPool.SetMinThreads(64, 64);
        }
    }
}
