using CleanupAssistantClasses.FolderClasses;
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
                Assert.Equal(3000, folder.Size);
                Assert.Equal("2.92 KB", folder.SizeStr);
            }
        }
    }
}
