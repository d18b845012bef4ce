using System.IO;
using System.Linq;
using CleanupAssistantClasses.FileManagement;
using Xunit;

namespace CleanupAssistantClasses.Tests
{
    public class FileManagementTests
    {
        private static string[] Files(string folder)
        {
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => f.Substring(folder.Length + 1)).OrderBy(f => f, System.StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void RenameAppliesTheReplacersInOrder()
        {
            using (TestFolder dir = new TestFolder())
            {
                dir.File("notes.txt.old.txt", "1");
                dir.File("README", "2");
                dir.File("photo_01.JPG", "3");
                dir.File("sub/photo_02.jpg", "4");
                dir.File("photo_03.doc", "5");

                FileRenameObject renamer = new FileRenameObject();
                renamer.SearchFolders.Add(dir.Path);
                renamer.FileExtensions.AddRange(new[] { "TXT", "jpg", "" });
                renamer.Replacers.Add(new FileRenameObject.ReplaceObject(1, "photo_", "holiday-"));
                renamer.Replacers.Add(new FileRenameObject.ReplaceObject(2, "jpg", "jpeg"));
                renamer.Replacers.Add(new FileRenameObject.ReplaceObject(3, "old", "new"));
                renamer.RenameFiles();

                Assert.Equal(new[] { "README", "holiday-01.jpeg", "notes.txt.new.txt", "photo_03.doc", "sub/holiday-02.jpeg" }, Files(dir.Path));
                Assert.Equal(5, renamer.FilesRenamed);

                renamer.IncludeSubFolders = false;
                renamer.FileExtensions.Add("jpeg");
                renamer.Replacers.Clear();
                renamer.Replacers.Add(new FileRenameObject.ReplaceObject(1, "holiday", "trip"));
                renamer.RenameFiles();
                Assert.Equal(new[] { "README", "notes.txt.new.txt", "photo_03.doc", "sub/holiday-02.jpeg", "trip-01.jpeg" }, Files(dir.Path));
                Assert.Equal(1, renamer.FilesRenamed);
            }
        }

        [Fact]
        public void SearchAndReplaceFindsAndRewrites()
        {
            using (TestFolder dir = new TestFolder())
            {
                string a = dir.File("a.txt", "Hello world, hello World");
                string b = dir.File("sub/b.TXT", "HELLO there");
                string c = dir.File("c.cfg", "hello");
                dir.File("d.txt", "nothing");

                SearchAndReplaceObject search = new SearchAndReplaceObject();
                search.SearchFolders.Add(dir.Path);
                search.FileExtensions.Add("TXT");
                SearchAndReplaceObject.ReplaceJob find = new SearchAndReplaceObject.ReplaceJob("hello", "", false);
                find.FindOnly = true;
                search.Jobs.Add(find);
                search.Jobs.Add(new SearchAndReplaceObject.ReplaceJob("World", "Earth", true));
                search.Jobs.Add(new SearchAndReplaceObject.ReplaceJob("hello", "Bye", false));
                search.SearchAndReplace();

                Assert.Equal(new[] { a, b }, search.Results.Select(r => r.Filename).OrderBy(f => f));
                Assert.Contains("Found 2 occurence(s) of the term 'hello'.", search.Results.Single(r => r.Filename == a).Message);
                Assert.Equal("Bye world, Bye Earth", File.ReadAllText(a));
                Assert.Equal("Bye there", File.ReadAllText(b));
                Assert.Equal("hello", File.ReadAllText(c));
            }
        }
    }
}
