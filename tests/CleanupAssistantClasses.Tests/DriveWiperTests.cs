/*
 * Wipes a real ext4 filesystem and then searches its raw image for text from a deleted file. The
 * filesystem is made in a 4 MB image file and loop-mounted as the folder W: inside the test
 * folder. The current directory is switched to the test folder so the drive name "W:" resolves to
 * that mount. The directory and the mount are both undone in finally, before the image is read.
 */
using System;
using System.IO;
using System.Text;
using CleanupAssistantClasses.DriveWiper;
using Xunit;

namespace CleanupAssistantClasses.Tests
{
    public class DriveWiperTests
    {
        [Fact]
        public void WipeLeavesAnEmptyDriveAndOverwritesTheFreeSpace()
        {
            using (TestFolder dir = new TestFolder())
            {
                string drive = dir.Path + "/W:";
                string image = dir.Path + "/disk.img";
                // Without a journal the blocks of deleted files can be reused at once, not only
                // after the journal's next commit.
                TestFolder.Shell("truncate -s 4M " + image + " && mkfs.ext4 -q -F -O ^has_journal " + image
                    + " && mkdir " + drive + " && mount -o loop " + image + " " + drive);
                string before = Environment.CurrentDirectory;
                try
                {
                    dir.File("W:/docs/deeper/marker.txt", "MARKER-TEXT-4711");
                    dir.File("W:/docs/other.bin", new string('x', 300000));
                    dir.File("W:/top.txt", "top");
                    dir.File("W:/System Volume Information/index", "index");
                    // Makes System Volume Information unlistable, and sync flushes every write to
                    // the image before the wipe starts.
                    TestFolder.Shell("chmod 000 \"" + drive + "/System Volume Information\" && sync");
                    Environment.CurrentDirectory = dir.Path;

                    DriveWiperObject wiper = new DriveWiperObject();
                    // Runs without root's rights, so the chmod 000 folder really can't be listed.
                    TestFolder.WithoutRootAccess(() => wiper.WipeDrive("W:", true));

                    // A folder that can't be listed is kept, and the rest is wiped.
                    Assert.Equal(new[] { drive + "/System Volume Information" }, Directory.GetFileSystemEntries(drive));
                    Assert.False(wiper.IsBusy);
                    Assert.Equal(0, wiper.Progress);
                    Assert.Equal("", wiper.Message);
                }
                finally
                {
                    Environment.CurrentDirectory = before;
                    TestFolder.Shell("umount " + drive);
                }
                // The whole image is read after unmounting, so overwritten free space must hold no
                // trace of the marker.
                string content = Encoding.ASCII.GetString(File.ReadAllBytes(image));
                Assert.DoesNotContain("MARKER-TEXT-4711", content);
            }
        }
    }
}
