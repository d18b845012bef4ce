using System;
using System.IO;
using Xunit;

// The tests share the environment, the current folder and the registry, so they run one by one.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CleanupAssistantClasses.Tests
{
    /// <summary>
    /// A new folder under the temp folder, removed again when the test ends.
    /// </summary>
    public class TestFolder : IDisposable
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "catest-" + Guid.NewGuid().ToString("N"));

        public TestFolder()
        {
            Directory.CreateDirectory(Path);
        }

        public string File(string relative, string content)
        {
            string full = System.IO.Path.Combine(Path, relative);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full));
            System.IO.File.WriteAllText(full, content);
            return full;
        }

        public void Dispose()
        {
            if (Directory.Exists(Path)) Directory.Delete(Path, true);
        }
    }
}
