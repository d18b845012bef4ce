using System;
using System.Diagnostics;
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

        /// <summary>
        /// Runs a bash command, which must succeed, and returns what it printed.
        /// </summary>
        public static string Shell(string command)
        {
            ProcessStartInfo start = new ProcessStartInfo("bash", "-c '" + command + "'");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            Process process = Process.Start(start);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, command + "\n" + output);
            return output;
        }

        public void Dispose()
        {
            if (Directory.Exists(Path)) Directory.Delete(Path, true);
        }
    }
}
