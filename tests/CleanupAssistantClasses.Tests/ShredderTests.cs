using System.IO;
using CleanupAssistantClasses.Shredder;
using Xunit;

namespace CleanupAssistantClasses.Tests
{
    public class ShredderTests
    {
        [Fact]
        public void ShreddedFileIsGoneAndAMissingFileIsReported()
        {
            using (TestFolder dir = new TestFolder())
            {
                string file = dir.File("secret.txt", "secret secret secret");
                SecureShredder shredder = new SecureShredder();

                Assert.Equal(1, shredder.ShredFile(file, 1));
                Assert.Empty(Directory.GetFileSystemEntries(dir.Path));
                Assert.Equal(2, shredder.ShredFile(file, 1));

                // In a folder that can't be written to, the file is overwritten but kept under
                // its name, and the shredder says it was denied.
                file = dir.File("secret.txt", "secret");
                TestFolder.Shell("chmod 555 " + dir.Path);
                TestFolder.WithoutRootAccess(() => Assert.Equal(3, shredder.ShredFile(file, 1)));
                Assert.NotEqual("secret", File.ReadAllText(file));
            }
        }
    }
}
