/*
 * Tests the folder classes on small trees in a TestFolder: a folder's name and total size, empty
 * folders at any depth, folders listed by size, and the chart data FolderUsageObject builds.
 * SevenFolders makes f1 to f7, each with one file of a distinct size, plus a 5000-byte file at the
 * top, for the listing and chart tests. The last test runs MediaFinder in a separate process
 * inside a private mount namespace and compares the lines that process prints.
 */
using System.IO;
using System.Linq;
using CleanupAssistantClasses.FolderClasses;
using CleanupAssistantClasses.Media.Charting;
using Xunit;

namespace CleanupAssistantClasses.Tests
{
    public class FolderTests
    {
        [Fact]
        public void SetFolderFillsNameAndSize()
        {
            using (TestFolder dir = new TestFolder())
            {
                dir.File("music/a.bin", new string('a', 1000));
                dir.File("music/sub/b.bin", new string('b', 2000));

                FolderObject folder = new FolderObject();
                folder.SetFolder(dir.Path + "/music");

                Assert.Equal("music", folder.Name);
                // Size includes sub folders: 1000 + 2000 = 3000. 3000 / 1024 = 2.9297, shown as
                // 2.92 KB, so the value is cut off rather than rounded.
                Assert.Equal(3000, folder.Size);
                Assert.Equal("2.92 KB", folder.SizeStr);
            }
        }

        [Fact]
        public void EmptyFoldersAreFoundAtEveryDepth()
        {
            using (TestFolder dir = new TestFolder())
            {
                Directory.CreateDirectory(dir.Path + "/a/b/c");
                Directory.CreateDirectory(dir.Path + "/d");
                dir.File("e/f.txt", "x");
                Directory.CreateDirectory(dir.Path + "/e/g");
                dir.File("h/secret.txt", "x");
                // h holds a file, but once chmod 000 is applied its contents can't be listed.
                TestFolder.Shell("chmod 000 " + dir.Path + "/h");

                EmptyFolderList empty = new EmptyFolderList();
                // A folder that can't be listed is not taken for empty.
                TestFolder.WithoutRootAccess(() => empty.FindEmptyFolders(dir.Path));

                // Only folders with nothing in them count. a and a/b each hold a folder, e holds a
                // file, and h is unreadable.
                Assert.Equal(new[] { "/a/b/c", "/d", "/e/g" }, empty.Select(f => f.Substring(dir.Path.Length)).OrderBy(f => f));
            }
        }

        private static TestFolder SevenFolders()
        {
            TestFolder dir = new TestFolder();
            // The sizes are all different, so the descending order f6, f4, f7, f2, f5, f3, f1 is
            // unambiguous.
            int[] sizes = { 1000, 6000, 3000, 12000, 5000, 18000, 7000 };
            for (int i = 0; i < sizes.Length; i++)
            {
                dir.File("f" + (i + 1) + "/x.bin", new string('x', sizes[i]));
            }
            // loose.bin sits directly in the root, outside every fN. It appears in the chart as
            // Files in folder.
            dir.File("loose.bin", new string('l', 5000));
            return dir;
        }

        [Fact]
        public void FoldersAreListedLargestFirst()
        {
            using (TestFolder dir = SevenFolders())
            {
                FolderList folders = new FolderList();
                folders.GetFolders(dir.Path);

                // Only sub folders are listed, largest first. 18000 bytes / 1024 = 17.58, cut to
                // 17.5 KB.
                Assert.Equal(new[] { "f6", "f4", "f7", "f2", "f5", "f3", "f1" }, folders.Select(f => f.Name));
                Assert.Equal("17.5 KB", folders[0].SizeStr);
            }
        }

        [Fact]
        public void FolderUsageKeepsTheLargestAndAddsFreeSpace()
        {
            using (TestFolder dir = SevenFolders())
            {
                FolderUsageObject all = new FolderUsageObject(dir.Path, false, "Show all items");
                all.CountFolders();
                // With false every sub folder is kept, and the files directly in the folder come
                // last as their own entry.
                Assert.Equal(new[] { "f6", "f4", "f7", "f2", "f5", "f3", "f1", "Files in folder" }, all.legend);
                // Values are in MB: f6's 18000 bytes divided by 1048576.
                Assert.Equal(18000 / 1048576.0, (double)all.numbers[0][0]);
                // A caption is the name, a newline and the size; 5000 / 1024 = 4.88 KB.
                Assert.Equal("Files in folder\n4.88 KB", all.valuecaptions.Last());

                FolderUsageObject top = new FolderUsageObject(dir.Path, true, "Show top 5 largest items");
                top.CountFolders();
                // With true only the five largest folders remain and f3 and f1 are dropped. The
                // drive's free space comes first and Files in folder comes last.
                Assert.Equal(new[] { "Free space", "f6", "f4", "f7", "f2", "f5", "Files in folder" }, top.legend);
                // explode is "1" for the first entry, Free space.
                Assert.Equal("1", top.explode[0]);
                // Precision 0 rounds both values to whole MB before comparing them with the free
                // space of /.
                Assert.Equal(new DriveInfo("/").AvailableFreeSpace / 1048576.0, (double)top.numbers[0][0], 0);
                // The first caption is the word captions rather than a size.
                Assert.Equal("captions", top.valuecaptions[0]);
                // Because of that leading entry, index 1 belongs to Free space, whose size is in
                // GB.
                Assert.EndsWith(" GB", top.valuecaptions[1]);
                Assert.False(top.IsBusy);
            }
        }

        [Fact]
        public void MediaIsCountedOnceOnTheOnlyFixedDrive()
        {
            using (TestFolder dir = new TestFolder())
            {
                dir.File("stage/readme.txt", new string('r', 1000));
                dir.File("stage/docs/a.doc", new string('a', 2000));
                dir.File("stage/docs/deep/b.txt", new string('b', 3000));
                dir.File("stage/pics/raw.R3D", new string('p', 500));
                dir.File("stage/pics/c.jpg", new string('c', 700));
                dir.File("stage/music/d.mp3", new string('d', 400));
                dir.File("stage/d.zip", new string('z', 300));
                dir.File("stage/film/e.mp4", new string('e', 200));
                dir.File("stage/other.xyz", "x");
                dir.File("stage/docs/locked/f.doc", "f");
                // The library's file is copied into the new root so the C# script host can load it
                // from /app.
                string library = typeof(MediaFinder).Assembly.Location;
                // A private mount namespace whose root is a tmpfs, with /usr and /etc as read-only
                // overlays, so that the ext4 image on /data is the only fixed drive MediaFinder sees.
                string script = dir.File("run.sh", "set -e\nroot=" + dir.Path + "/root\nmkdir $root\n"
                    + "mount -t tmpfs tmpfs $root\nmkdir $root/empty $root/usr $root/etc $root/proc $root/dev $root/data $root/app $root/tmp\n"
                    + "mount -t overlay overlay -o lowerdir=/usr:$root/empty $root/usr\n"
                    + "mount -t overlay overlay -o lowerdir=/etc:$root/empty $root/etc\n"
                    + "mount -t proc proc $root/proc\nmount --bind /dev $root/dev\n"
                    + "for d in bin lib lib64 sbin; do if [ -e /$d ]; then ln -s usr/$d $root/$d; fi; done\n"
                    + "truncate -s 8M " + dir.Path + "/disk.img\nmkfs.ext4 -q -F " + dir.Path + "/disk.img\n"
                    + "mount -o loop " + dir.Path + "/disk.img $root/data\ncp -r " + dir.Path + "/stage/. $root/data/\ncp " + library + " $root/app/\nchmod 000 $root/data/docs/locked\n"
                    // Run without the rights by which root reads any folder, so locked is denied.
                    + "HOME=/tmp setpriv --bounding-set -dac_override,-dac_read_search chroot $root csharp -r:/app/CleanupAssistantClasses.dll -e '"
                    + "var m = new CleanupAssistantClasses.Media.Charting.MediaFinder(); m.FindMedia(); m.FindMedia();"
                    + "Console.WriteLine(\"totals \" + m.TotalDocs + \" \" + m.TotalAudio + \" \" + m.TotalVideo + \" \" + m.TotalImages + \" \" + m.TotalArchives);"
                    + "foreach (var l in new[] { m.FolderListDocs, m.FolderListAudio, m.FolderListVideo, m.FolderListImages, m.FolderListArchives })"
                    + " Console.WriteLine(string.Join(\" \", l.OrderBy(f => f.FolderPath).Select(f => f.FolderPath + \"=\" + f.FolderSize)));'\n");

                // unshare -m gives the script its own mount table, so its mounts are not seen
                // outside. The output is one line of totals, then one line per category.
                string[] output = TestFolder.Shell("unshare -m --fork bash " + script).Trim().Split('\n');

                // Totals in bytes: documents 1000 + 2000 + 3000 (f.doc in the locked folder is
                // unseen), audio 400, video 200, images 500 + 700 (R3D counts as an image),
                // archives 300; other.xyz falls in none. Folder sizes count only the files
                // directly in each folder.
                Assert.Equal(new[] {
                    "totals 6000 400 200 1200 300",
                    "/data=1000 /data/docs=2000 /data/docs/deep=3000",
                    "/data/music=400",
                    "/data/film=200",
                    "/data/pics=1200",
                    "/data=300" }, output);
            }
        }
    }
}
