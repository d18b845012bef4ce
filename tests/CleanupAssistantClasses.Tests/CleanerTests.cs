using System;
using System.IO;
using CleanupAssistantClasses.Cleaner;
using Xunit;

namespace CleanupAssistantClasses.Tests
{
    public class CleanerTests
    {
        [Fact]
        public void RecycleBinIsMeasuredAndEmptied()
        {
            using (TestFolder dir = new TestFolder())
            {
                string before = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir.Path);
                try
                {
                    dir.File("Trash/files/a.txt", new string('a', 1000));
                    dir.File("Trash/files/folder/b.txt", new string('b', 500));
                    dir.File("Trash/info/a.txt.trashinfo", "[Trash Info]");
                    CleanerObject cleaner = new CleanerObject();

                    Assert.Equal(1500, cleaner.CalculateRecycleBinSize());
                    Assert.Equal(1500, cleaner.EmptyRecycleBinSize());
                    Assert.Empty(Directory.GetFileSystemEntries(dir.Path + "/Trash/files"));
                    Assert.Empty(Directory.GetFileSystemEntries(dir.Path + "/Trash/info"));
                    Assert.Equal(0, cleaner.CalculateRecycleBinSize());
                }
                finally
                {
                    Environment.SetEnvironmentVariable("XDG_DATA_HOME", before);
                }
            }
        }
    }
}
