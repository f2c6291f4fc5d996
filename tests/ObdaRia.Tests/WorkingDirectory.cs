using System;
using System.IO;
using Xunit;

// Settings and DynamicProfileConfigs use the working directory, which the tests change.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObdaRia.Tests
{
    /// <summary>
    /// Makes a fresh empty folder the working directory, and removes it again. Settings names its
    /// file with a backslash, which on Linux puts it beside that folder, so the folder sits inside a
    /// temporary one that is removed whole.
    /// </summary>
    internal sealed class WorkingDirectory : IDisposable
    {
        private readonly string _previous = Directory.GetCurrentDirectory();
        private readonly string _root = Path.Combine(Path.GetTempPath(), "obdaria-tests-" + Guid.NewGuid());

        public WorkingDirectory()
        {
            Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(_root, "cwd")).FullName);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_previous);
            Directory.Delete(_root, true);
        }
    }
}
