/*
 * Three files with the same content in different folders form the only group. other.txt, of equal
 * length but different text, stays out. The copy made oldest stays unchecked as the original and
 * the other two are checked as duplicates. MoveDuplicates moves just those two into moved and
 * leaves the original in place.
 */
using System;
using System.IO;
using System.Linq;
using CleanupAssistantClasses.DuplicateFinder;
using Xunit;

namespace CleanupAssistantClasses.Tests
{
    public class DuplicateFinderTests
    {
        [Fact]
        public void EqualFilesAreGroupedUnderTheOldestAndMoved()
        {
            using (TestFolder dir = new TestFolder())
            {
                string copy1 = dir.File("a.txt", "same content");
                string copy2 = dir.File("sub/b.txt", "same content");
                string oldest = dir.File("sub/deeper/c.txt", "same content");
                // Mono takes the creation time as the older of ctime and mtime.
                File.SetLastWriteTime(oldest, DateTime.Now.AddDays(-2));
                dir.File("other.txt", "othr content");
                // moved is created inside the scanned folder before the scan and is still empty
                // then, so it adds no file.
                Directory.CreateDirectory(dir.Path + "/moved");

                DuplicateFinder.DuplicateFinder finder = new DuplicateFinder.DuplicateFinder();
                finder.AddFolder(dir.Path);
                finder.ScanForDuplicates();

                ListFile group = Assert.Single(finder.Files);
                Assert.Equal(3, group.Duplicates.Count);
                Assert.Equal(2, finder.NumberOfDuplicates);
                Assert.False(group.Duplicates.Single(d => d.FileName == oldest).Checked);
                Assert.True(group.Duplicates.Where(d => d.FileName != oldest).All(d => d.Checked));
                Assert.Contains("Total number of duplicates found: 2", finder.ScanReport);

                finder.MoveDuplicates(dir.Path + "/moved");
                Assert.True(File.Exists(oldest));
                Assert.False(File.Exists(copy1) || File.Exists(copy2));
                Assert.Equal(2, Directory.GetFiles(dir.Path + "/moved").Length);
            }
        }
    }
}
