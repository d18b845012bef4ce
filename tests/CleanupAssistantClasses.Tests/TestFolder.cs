using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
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

        [DllImport("libc", SetLastError = true)]
        private static extern int capget(int[] header, int[] data);

        [DllImport("libc", SetLastError = true)]
        private static extern int capset(int[] header, int[] data);

        /// <summary>
        /// Runs job on this thread without the rights by which root reads, searches and writes
        /// folders whatever their mode (CAP_DAC_OVERRIDE, CAP_DAC_READ_SEARCH), so that a folder
        /// with mode 000 is denied to it as to any other user.
        /// </summary>
        public static void WithoutRootAccess(Action job)
        {
            int[] header = { 0x20080522, 0 };
            int[] data = new int[6];
            Assert.Equal(0, capget(header, data));
            int effective = data[0];
            data[0] &= ~6;
            Assert.Equal(0, capset(header, data));
            try
            {
                job();
            }
            finally
            {
                data[0] = effective;
                capset(header, data);
            }
        }

        public void Dispose()
        {
            if (Directory.Exists(Path)) Directory.Delete(Path, true);
        }
    }
}
