/*
 * Runs FileRenameObject and SearchAndReplaceObject over small folder trees and compares the
 * resulting file names and contents. Files lists paths relative to the folder in ordinal order, so
 * README sorts before lower-case names and the expected arrays stay fixed. The tests cover the
 * extension filter, replacers and jobs applied in turn, the IncludeSubFolders switch, find-only
 * jobs, case-sensitive and case-insensitive terms, and folders that can't be read.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CleanupAssistantClasses.FileManagement;
using Xunit;

namespace CleanupAssistantClasses.Tests
{
    public class FileManagementTests
    {
        private static string[] Files(string folder)
        {
            // Substring drops the folder path and its slash, leaving for example
            // sub/holiday-02.jpeg.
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
                dir.File("locked/photo_04.jpg", "6");
                TestFolder.Shell("chmod 000 " + dir.Path + "/locked");

                FileRenameObject renamer = new FileRenameObject();
                renamer.SearchFolders.Add(dir.Path);
                // Extensions match regardless of case, so TXT takes notes.txt.old.txt and jpg
                // takes photo_01.JPG. The empty extension takes README, which has none.
                // photo_03.doc matches none and is left alone.
                renamer.FileExtensions.AddRange(new[] { "TXT", "jpg", "" });
                // Replacers apply one after another to the same name. photo_01.JPG becomes
                // holiday-01.JPG and then holiday-01.jpeg, so the jpg replacer also matched JPG.
                renamer.Replacers.Add(new FileRenameObject.ReplaceObject(1, "photo_", "holiday-"));
                renamer.Replacers.Add(new FileRenameObject.ReplaceObject(2, "jpg", "jpeg"));
                // old is replaced inside the name, not only in the extension, giving
                // notes.txt.new.txt.
                renamer.Replacers.Add(new FileRenameObject.ReplaceObject(3, "old", "new"));
                // A folder that can't be read is passed over.
                TestFolder.WithoutRootAccess(() => renamer.RenameFiles());

                Assert.Equal(new[] { "README", "holiday-01.jpeg", "locked/photo_04.jpg", "notes.txt.new.txt", "photo_03.doc", "sub/holiday-02.jpeg" }, Files(dir.Path));
                // The expected 5 fits one count per change made by a replacer: two for each photo
                // and one for notes.
                Assert.Equal(5, renamer.FilesRenamed);

                // The second pass covers the top level only and now allows jpeg, so only
                // holiday-01.jpeg becomes trip-01.jpeg while sub/holiday-02.jpeg stays.
                renamer.IncludeSubFolders = false;
                renamer.FileExtensions.Add("jpeg");
                renamer.Replacers.Clear();
                renamer.Replacers.Add(new FileRenameObject.ReplaceObject(1, "holiday", "trip"));
                renamer.RenameFiles();
                Assert.Equal(new[] { "README", "locked/photo_04.jpg", "notes.txt.new.txt", "photo_03.doc", "sub/holiday-02.jpeg", "trip-01.jpeg" }, Files(dir.Path));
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
                // Only TXT is allowed. b.TXT is included, while c.cfg is skipped even though it
                // contains hello.
                search.FileExtensions.Add("TXT");
                // false makes the term match regardless of case, so Hello and hello in a.txt count
                // as 2. A find-only job writes nothing and reports its count in the result
                // message.
                SearchAndReplaceObject.ReplaceJob find = new SearchAndReplaceObject.ReplaceJob("hello", "", false);
                find.FindOnly = true;
                search.Jobs.Add(find);
                // Jobs run in order on the same text. With true only World in that exact case
                // becomes Earth, then every hello in any case becomes Bye, giving "Bye world, Bye
                // Earth".
                search.Jobs.Add(new SearchAndReplaceObject.ReplaceJob("World", "Earth", true));
                search.Jobs.Add(new SearchAndReplaceObject.ReplaceJob("hello", "Bye", false));
                search.SearchAndReplace();

                // d.txt has no match and gets no result. c.cfg is never opened.
                Assert.Equal(new[] { a, b }, search.Results.Select(r => r.Filename).OrderBy(f => f));
                Assert.Contains("Found 2 occurence(s) of the term 'hello'.", search.Results.Single(r => r.Filename == a).Message);
                Assert.Equal("Bye world, Bye Earth", File.ReadAllText(a));
                Assert.Equal("Bye there", File.ReadAllText(b));
                Assert.Equal("hello", File.ReadAllText(c));
            }
        }

        [Fact]
        public void SearchAndReplaceKeepsWhatItDoesNotReplace()
        {
            using (TestFolder dir = new TestFolder())
            {
                string latin = dir.File("latin.txt", "");
                // The file is written with ISO-8859-1 bytes (code page 28591), where é is a single
                // byte that is not valid UTF-8.
                File.WriteAllBytes(latin, Encoding.GetEncoding(28591).GetBytes("Café hello"));
                dir.File("locked/x.txt", "hello");
                TestFolder.Shell("chmod 000 " + dir.Path + "/locked");

                SearchAndReplaceObject search = new SearchAndReplaceObject();
                search.SearchFolders.Add(dir.Path);
                // Both empty terms are expected to match nothing and leave the file as it is.
                SearchAndReplaceObject.ReplaceJob find = new SearchAndReplaceObject.ReplaceJob("", "", false);
                find.FindOnly = true;
                search.Jobs.Add(find);
                search.Jobs.Add(new SearchAndReplaceObject.ReplaceJob("", "x", true));
                // In a regex replacement $0 and $1 would be group references. The expected text
                // shows they are inserted literally.
                search.Jobs.Add(new SearchAndReplaceObject.ReplaceJob("HELLO", "$0 & $1", false));
                // An empty term finds nothing, and a folder that can't be read is passed over.
                Assert.True(Task.Run(() => TestFolder.WithoutRootAccess(() => search.SearchAndReplace())).Wait(10000));

                // The replacement is taken as it is, and a file that is not UTF-8 keeps its bytes.
                Assert.Equal("Café $0 & $1", Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(latin)));
                // Only latin.txt gets a result. locked/x.txt can't be read and is passed over
                // without a result.
                Assert.Equal(latin, search.Results.Single().Filename);
                // IsBusy is clear once SearchAndReplace has returned.
                Assert.False(search.IsBusy);
            }
        }
    }
}
