/*
 * Builds small tagged MP3 files with TagLibSharp and checks the duplicate finder and the music
 * manager against them. Groups runs a DuplicateFinder with MP3 comparison on, plus each case's
 * settings, and turns every group it finds into a sorted, comma-joined list of short names. The
 * MusicManager tests run RunJob on a temporary folder and compare the resulting file tree, as
 * listed by Entries, with the expected Sorted, Unsorted and Duplicates layout.
 */
using System.IO;
using System.Linq;
using CleanupAssistantClasses.Media.MusicManager;
using Xunit;

namespace CleanupAssistantClasses.Tests
{
    public class MusicTests
    {
        /// <summary>
        /// Ten empty MPEG frames, tagged with TagLibSharp, then padded with zeros to 6000 bytes so
        /// that files with other tags still have the same size.
        /// </summary>
        public static string Mp3(string path, string artist, string title, string album = null, uint year = 0)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The loop writes the same three-byte header at the start of each 417-byte block, so
            // the 4170 bytes hold ten frames.
            byte[] frames = new byte[4170];
            for (int i = 0; i < frames.Length; i += 417)
            {
                frames[i] = 0xFF;
                frames[i + 1] = 0xFB;
                frames[i + 2] = 0x90;
            }
            File.WriteAllBytes(path, frames);
            using (TagLib.File file = TagLib.File.Create(path))
            {
                // A null artist leaves Performers unset, which d.mp3 and notag.mp3 rely on.
                if (artist != null) file.Tag.Performers = new[] { artist };
                file.Tag.Title = title;
                file.Tag.Album = album;
                file.Tag.Year = year;
                file.Save();
            }
            using (FileStream stream = File.OpenWrite(path))
            {
                // SetLength on a stream from OpenWrite keeps the tagged bytes and fills with zeros
                // up to 6000; a tagged file longer than 6000 bytes would be cut.
                stream.SetLength(6000);
            }
            return path;
        }

        /// <summary>
        /// Sorting the names within a group keeps each expected string fixed; the groups themselves
        /// stay in the finder's order.
        /// </summary>
        private static string[] Groups(string folder, System.Action<DuplicateFinder.DuplicateFinder> settings)
        {
            DuplicateFinder.DuplicateFinder finder = new DuplicateFinder.DuplicateFinder();
            finder.CompareMP3 = true;
            settings(finder);
            finder.AddFolder(folder);
            finder.ScanForDuplicates();
            return finder.Files.Select(g => string.Join(",", g.Duplicates.Select(d => d.ShortFileName).OrderBy(n => n))).ToArray();
        }

        [Fact]
        public void DuplicatesByTagsFollowTheChosenTags()
        {
            using (TestFolder dir = new TestFolder())
            {
                Mp3(dir.Path + "/a.mp3", "Queen", "Bohemian Rhapsody", "Night", 1975);
                Mp3(dir.Path + "/b.mp3", "QUEEN", "bohemian rhapsody", "Other", 1976);
                Mp3(dir.Path + "/c.mp3", "Queen", "Bohemian Rhapsodx", "Night", 1975);
                Mp3(dir.Path + "/d.mp3", null, "Bohemian Rhapsody", "Night", 1975);
                File.Copy(dir.Path + "/a.mp3", dir.Path + "/e.mp2");

                // By default a, b, d and e form one group: b differs only in case, album and year,
                // d has no artist, and e is a byte copy with another extension, while one changed
                // letter in its title keeps c out.
                Assert.Equal(new[] { "a.mp3,b.mp3,d.mp3,e.mp2" }, Groups(dir.Path, f => { }));
                // Limiting FileTypes to mp3 drops e.mp2.
                Assert.Equal(new[] { "a.mp3,b.mp3,d.mp3" }, Groups(dir.Path, f => f.FileTypes = "mp3"));
                // With Album compared, b ("Other") leaves while a and d share "Night".
                Assert.Equal(new[] { "a.mp3,d.mp3" }, Groups(dir.Path, f => { f.FileTypes = "mp3"; f.Tags.Album = true; }));
                // With Year compared, b (1976) leaves while a and d share 1975.
                Assert.Equal(new[] { "a.mp3,d.mp3" }, Groups(dir.Path, f => { f.FileTypes = "mp3"; f.Tags.Year = true; }));
            }
        }

        /// <summary>
        /// File.Exists drops folders, and cutting folder.Length + 1 characters removes the folder
        /// and its separator, giving entries such as "Sorted/a.mp3".
        /// </summary>
        private static string[] Entries(string folder)
        {
            return Directory.GetFileSystemEntries(folder, "*", SearchOption.AllDirectories)
                .Where(File.Exists).Select(p => p.Substring(folder.Length + 1)).OrderBy(p => p).ToArray();
        }

        [Fact]
        public void MusicIsRenamedAndSortedByTags()
        {
            using (TestFolder dir = new TestFolder())
            {
                Mp3(dir.Path + "/loose1.mp3", "Abba", "Waterloo", "Waterloo", 1974);
                File.Copy(dir.Path + "/loose1.mp3", dir.Path + "/loose2.mp3");
                // The two copies have the same bytes; with loose1 made a day older, the
                // expectation puts loose2, the newer one, in Duplicates.
                File.SetLastWriteTime(dir.Path + "/loose1.mp3", System.DateTime.Now.AddDays(-1));
                Mp3(dir.Path + "/notag.mp3", null, "No Artist");
                Mp3(dir.Path + "/old/x.mp3", "Toto", "Africa", "Toto IV", 1987);

                MusicManager manager = new MusicManager();
                manager.MusicFolder = dir.Path;
                manager.RenamePattern = "Artist - Title.Extension";
                manager.MoveFiles = true;
                manager.MoveFolder1 = "Artist";
                manager.MoveFolder2 = "Album";
                // Decade turns 1974 into "1971-1980" and 1987 into "1981-1990" in the expected
                // paths.
                manager.MoveFolder3 = "Decade";
                // "(None)" adds no fourth folder level, so the expected paths stop after the
                // decade.
                manager.MoveFolder4 = "(None)";
                manager.RunJob();

                Assert.Equal(new[] { "Duplicates/loose2.mp3",
                    "Sorted/Abba/Waterloo/1971-1980/Abba - Waterloo.mp3",
                    "Sorted/Toto/Toto IV/1981-1990/Toto - Africa.mp3",
                    "Unsorted/notag.mp3" }, Entries(dir.Path));
                Assert.Equal(1, manager.UnsortedFilesRemaining);
                Assert.False(manager.IsBusy);
            }
        }

        [Fact]
        public void WithoutMovingEverythingGoesToSortedUnchanged()
        {
            using (TestFolder dir = new TestFolder())
            {
                Mp3(dir.Path + "/a.mp3", "Abba", "Waterloo");
                Mp3(dir.Path + "/old/x.mp3", "Toto", "Africa");

                MusicManager manager = new MusicManager();
                manager.MusicFolder = dir.Path;
                manager.RenameFiles = false;
                // With renaming off and MoveFiles left as constructed, files are expected to keep
                // their names and subfolders under Sorted, and no Unsorted folder is made.
                manager.RunJob();

                Assert.Equal(new[] { "Sorted/a.mp3", "Sorted/old/x.mp3" }, Entries(dir.Path));
                Assert.False(Directory.Exists(dir.Path + "/Unsorted"));

                // Names that Sorted already holds stay in Unsorted, and the rest is moved.
                Mp3(dir.Path + "/a.mp3", "Abba", "SOS");
                Mp3(dir.Path + "/b.mp3", "Toto", "Rosanna");
                Mp3(dir.Path + "/old/y.mp3", "Toto", "Hold the Line");
                manager.RunJob();
                Assert.Equal(new[] { "Sorted/a.mp3", "Sorted/b.mp3", "Sorted/old/x.mp3", "Unsorted/a.mp3", "Unsorted/old/y.mp3" }, Entries(dir.Path));
                // IsBusy is expected to be false again once RunJob has returned.
                Assert.False(manager.IsBusy);
            }
        }
    }
}
