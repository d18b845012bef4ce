/*
 * Tests the cleaner classes in a fresh environment for each test. The constructor points
 * XDG_CONFIG_HOME and windir into a new TestFolder, and Dispose removes the Software\CATest
 * registry tree and the folder. ScanJunk writes the shared definitions, creates files and registry
 * values for them, then scans. The tests check that definitions are created, parsed and saved,
 * what a scan finds, that only checked items are deleted, that newer definitions fetched over HTTP
 * through a local proxy are merged, and that the trash folder is measured and emptied.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CleanupAssistantClasses.Cleaner;
using Microsoft.Win32;
using Xunit;

namespace CleanupAssistantClasses.Tests
{
    /// <summary>
    /// Each test gets its own %APPDATA% (XDG_CONFIG_HOME), %WINDIR% and registry key.
    /// </summary>
    public class CleanerTests : IDisposable
    {
        /// <summary>
        /// There are four items. cache takes any extension ("*") plus .tmp in the cache folder
        /// under every apps subfolder, including subfolders, and every value of the MRU key. logs
        /// is unchecked, takes .log in %WINDIR%\logs at top level only, and one named value.
        /// missing points at a key that is never created. ghost names the group nogroup, which is
        /// not declared.
        /// </summary>
        private const string Definitions = @"<?xml version=""1.0"" encoding=""iso-8859-1"" ?>
<trash><version>2020010101</version>
<groups><group id=""tmp"">Temporary files</group></groups>
<items>
<item id=""cache"" group=""tmp""><name>Caches</name><checked>1</checked>
<extensions><extension>*</extension><extension>.tmp</extension></extensions>
<folders><folder>%APPDATA%\apps\%ANY%\cache</folder></folders><scansubfolders>1</scansubfolders>
<regkeys><regkey id=""HKCU"" subkey=""Software\CATest\MRU"">*</regkey></regkeys></item>
<item id=""logs"" group=""tmp""><name>Logs</name><checked>0</checked>
<extensions><extension>.log</extension></extensions>
<folders><folder>%WINDIR%\logs</folder></folders><scansubfolders>0</scansubfolders>
<regkeys><regkey id=""HKCU"" subkey=""Software\CATest\Settings"">lastfile</regkey></regkeys></item>
<item id=""missing"" group=""tmp""><name>Missing</name><checked>1</checked>
<extensions /><folders /><scansubfolders>0</scansubfolders>
<regkeys><regkey id=""HKCU"" subkey=""Software\CATest\Missing"">*</regkey></regkeys></item>
<item id=""ghost"" group=""nogroup""><name>Ghost</name><checked>1</checked>
<extensions /><folders /><scansubfolders>0</scansubfolders><regkeys /></item>
</items></trash>";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder, and its
        /// own environment values through the constructor.
        /// </summary>
        private readonly TestFolder Dir = new TestFolder();
        private readonly string DataFile;

        public CleanerTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Dir.Path + "/config");
            Environment.SetEnvironmentVariable("windir", Dir.Path + "/windows");
            // This is where the definitions are read and saved. ScanJunk writes it, and the first
            // test expects CheckForDefinitions to create it when it is absent.
            DataFile = Dir.Path + "/config/CleanupAssistant/trash.xml";
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Registry.CurrentUser.DeleteSubKeyTree("Software\\CATest", false);
            Dir.Dispose();
        }

        /// <summary>
        /// Expected matches: cache should find 600 bytes of files, one of them in a sub folder and
        /// one with a .dat extension. d.tmp lies in apps/three/other, not in a cache folder, so it
        /// is outside. For logs only x.log qualifies, since x.txt has another extension and
        /// sub/y.log is in a subfolder.
        /// </summary>
        private CleanerObject ScanJunk()
        {
            Dir.File("config/CleanupAssistant/trash.xml", Definitions);
            Dir.File("config/apps/one/cache/a.tmp", new string('a', 100));
            Dir.File("config/apps/one/cache/sub/b.dat", new string('b', 200));
            Dir.File("config/apps/two/cache/c.tmp", new string('c', 300));
            Dir.File("config/apps/three/other/d.tmp", "d");
            Dir.File("windows/logs/x.log", new string('x', 50));
            Dir.File("windows/logs/x.txt", "x");
            Dir.File("windows/logs/sub/y.log", "y");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\CATest\\MRU"))
            {
                key.SetValue("first", "12345");
                key.SetValue("second", "xy");
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\CATest\\Settings"))
            {
                // The value is stored as LastFile while the definition names lastfile. The scan
                // test expects a match regardless of case and reports the stored spelling.
                key.SetValue("LastFile", "/x/y");
                key.SetValue("Other", "z");
            }
            CleanerObject cleaner = new CleanerObject();
            cleaner.Scan();
            return cleaner;
        }

        /// <summary>
        /// Returns the bare names of all files below a folder, sorted, so the assertions depend
        /// neither on listing order nor on depth.
        /// </summary>
        private string[] FileNames(string folder)
        {
            return Directory.GetFiles(Dir.Path + "/" + folder, "*", SearchOption.AllDirectories).Select(Path.GetFileName).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void DefinitionsAreCreatedReadAndSaved()
        {
            // With no definitions file present, a file with version 2007010101 and no items is
            // expected to be written.
            new VersionChecker().CheckForDefinitions();
            CleanerDefinitions created = new CleanerDefinitions(DataFile);
            Assert.Equal("2007010101", created.Version);
            Assert.Empty(created.Items);

            Dir.File("config/CleanupAssistant/trash.xml", Definitions);
            CleanerDefinitions read = new CleanerDefinitions(DataFile);
            Assert.Equal("Temporary files", read.Groups.Single().GroupName);
            CleanerDefinitions.ItemDefinition cache = read.FindItem("cache");
            Assert.Equal(new[] { "*", ".tmp" }, cache.Extensions);
            Assert.Equal(@"%APPDATA%\apps\%ANY%\cache", cache.Folders.Single());
            Assert.Equal(1, cache.Scansubfolders);
            Assert.Equal("Software\\CATest\\MRU", cache.RegKeys.Single().SubKey);

            // The name and subkey hold &, <, >, quotes and an accented letter. The round trip only
            // passes if saving writes them in a form that reads back unchanged.
            cache.Name = "Caches & <Cachés> \"1\"";
            cache.RegKeys[0].SubKey = "Software\\\"Café\" & co";
            read.SaveToDisk();
            CleanerDefinitions saved = new CleanerDefinitions(DataFile);
            // Each item is compared as one string of its fields, so the order, count and content
            // of all items must survive the save.
            Assert.Equal(read.Items.Select(i => i.ID + i.Group + i.Name + i.Checked + string.Join("|", i.Extensions) + string.Join("|", i.Folders) + string.Join("|", i.RegKeys.Select(r => r.SubKey))),
                saved.Items.Select(i => i.ID + i.Group + i.Name + i.Checked + string.Join("|", i.Extensions) + string.Join("|", i.Folders) + string.Join("|", i.RegKeys.Select(r => r.SubKey))));
        }

        [Fact]
        public void ScanFindsFilesOnceAndRegistryValues()
        {
            CleanerObject cleaner = ScanJunk();

            // ghost's group is not declared, and FindItem is expected to return null for it.
            Assert.Null(cleaner.FindItem("ghost"));
            CleanerItem cache = cleaner.FindItem("cache");
            // b.dat is found through the "*" extension, and it is reached in its sub folder
            // because scansubfolders is 1.
            Assert.Equal(new[] { "a.tmp", "b.dat", "c.tmp" }, cache.FoundFiles.Select(f => Path.GetFileName(f.Name)).OrderBy(n => n));
            // 100 + 200 + 300 bytes of files plus the lengths of the two MRU value strings,
            // "12345" (5) and "xy" (2).
            Assert.Equal(600 + 5 + 2, cache.GetTotalSize());
            // "*" selects every value of the key. The Value members hold the value names, not
            // their data.
            Assert.Equal(new[] { "first", "second" }, cache.RegKeyValues.Select(v => v.Value).OrderBy(n => n));
            CleanerItem logs = cleaner.FindItem("logs");
            Assert.Equal("x.log", Path.GetFileName(logs.FoundFiles.Single().Name));
            Assert.Equal("LastFile", logs.RegKeyValues.Single().Value);
            CleanerItem missing = cleaner.FindItem("missing");
            // The Missing key does not exist and the item has no folders, so neither files nor
            // registry values are detected.
            Assert.False(missing.Detected || missing.RegDetected);
        }

        [Fact]
        public void DeleteRemovesCheckedItemsOnly()
        {
            CleanerObject cleaner = ScanJunk();

            // Only checked items go. cache gives 607 bytes, logs is unchecked, and missing has
            // nothing, so d.tmp, never matched, is the only file left under apps.
            Assert.Equal(607, cleaner.Delete("delete"));
            Assert.Equal(new[] { "d.tmp" }, FileNames("config/apps"));
            Assert.Empty(Registry.CurrentUser.OpenSubKey("Software\\CATest\\MRU").GetValueNames());
            // x.log, x.txt and sub/y.log are all still there.
            Assert.Equal(3, FileNames("windows").Length);

            cleaner.FindItem("cache").Checked = false;
            cleaner.FindItem("logs").Checked = true;
            // No new scan is made, so the earlier results are used. logs gives x.log's 50 bytes
            // plus 4 for the LastFile data "/x/y".
            Assert.Equal(54, cleaner.Delete("shred"));
            Assert.Equal(new[] { "x.txt", "y.log" }, FileNames("windows"));
            // Only the named value is removed, and Other stays.
            Assert.Equal(new[] { "Other" }, Registry.CurrentUser.OpenSubKey("Software\\CATest\\Settings").GetValueNames());
        }

        [Fact]
        public void UpdateAddsNewGroupsAndItemsFromTheServer()
        {
            Dir.File("config/CleanupAssistant/trash.xml", Definitions);
            // newer raises the version, renames the tmp group and the cache item, adds the group
            // web, and turns ghost into cookies in that group. The assertions below expect
            // existing ids to keep their local data and only new groups and items to be added.
            string newer = Definitions.Replace("2020010101", "2021010101")
                .Replace("<group id=\"tmp\">Temporary files</group>", "<group id=\"tmp\">Renamed</group><group id=\"web\">Browsers</group>")
                .Replace("<name>Caches</name>", "<name>Renamed</name>")
                .Replace("id=\"ghost\" group=\"nogroup\"", "id=\"cookies\" group=\"web\"");
            // A server on a free loopback port serves three connections one after another, then
            // its thread ends. It is set as the default proxy, so every plain HTTP request reaches
            // it whatever host its URL names.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            Thread serving = new Thread(() =>
            {
                for (int i = 0; i < 3; i++)
                {
                    using (TcpClient client = server.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        StreamReader request = new StreamReader(stream);
                        // Through a proxy the request line carries the absolute URL as its second
                        // word, and only its ending decides the answer.
                        string path = request.ReadLine().Split(' ')[1];
                        // Skips the headers up to the blank line that ends them.
                        while (request.ReadLine().Length > 0) { }
                        // A path ending in trashver.xml gets a version document with a newer
                        // version and a download address. Any other path gets the newer
                        // definitions.
                        string body = path.EndsWith("trashver.xml")
                            ? "<trashver><version>2021010101</version><download1>http://updates.example/definitions/trash-new.xml</download1></trashver>"
                            : newer;
                        // Content-Length and Connection: close let the client read exactly the
                        // body, and the connection ends after this one answer.
                        byte[] answer = Encoding.UTF8.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\nConnection: close\r\n\r\n" + body);
                        stream.Write(answer, 0, answer.Length);
                    }
                }
            });
            // A background thread still waiting in AcceptTcpClient cannot keep the test process
            // alive if fewer than three requests arrive.
            serving.IsBackground = true;
            serving.Start();
            // DefaultWebProxy is process-wide, so the previous value is restored in finally.
            IWebProxy before = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port);
            try
            {
                VersionChecker checker = new VersionChecker();
                Assert.True(checker.CheckIfNewVersion());
                Assert.Equal("http://updates.example/definitions/trash-new.xml", checker.DownloadURL);

                CleanerDefinitions definitions = new CleanerDefinitions(DataFile);
                definitions.AppendFromInternet();
            }
            finally
            {
                WebRequest.DefaultWebProxy = before;
                server.Stop();
            }
            // The definitions are reread from disk, so the assertions see what was saved rather
            // than an object in memory.
            CleanerDefinitions saved = new CleanerDefinitions(DataFile);
            Assert.Equal("2021010101", saved.Version);
            // The local name Temporary files is kept and Browsers is appended. ghost keeps its
            // place and cookies comes last.
            Assert.Equal(new[] { "Temporary files", "Browsers" }, saved.Groups.Select(g => g.GroupName));
            Assert.Equal(new[] { "cache", "logs", "missing", "ghost", "cookies" }, saved.Items.Select(i => i.ID));
            // The existing item keeps its local name, not the server's Renamed.
            Assert.Equal("Caches", saved.FindItem("cache").Name);
            // No trash-temp.xml may be left in the data folder after the update.
            Assert.False(File.Exists(Dir.Path + "/config/CleanupAssistant/trash-temp.xml"));
        }

        [Fact]
        public void RecycleBinIsMeasuredAndEmptied()
        {
            // The trash is set up under XDG_DATA_HOME/Trash, and the old value is restored in
            // finally.
            string before = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Dir.Path);
            try
            {
                Dir.File("Trash/files/a.txt", new string('a', 1000));
                Dir.File("Trash/files/folder/b.txt", new string('b', 500));
                // The .trashinfo file does not count. The size is only the 1000 + 500 bytes under
                // files, including its sub folder, yet emptying must clear info as well.
                Dir.File("Trash/info/a.txt.trashinfo", "[Trash Info]");
                CleanerObject cleaner = new CleanerObject();

                Assert.Equal(1500, cleaner.CalculateRecycleBinSize());
                // EmptyRecycleBinSize returns the bytes it removed, and measuring again afterwards
                // gives 0.
                Assert.Equal(1500, cleaner.EmptyRecycleBinSize());
                Assert.Empty(Directory.GetFileSystemEntries(Dir.Path + "/Trash/files"));
                Assert.Empty(Directory.GetFileSystemEntries(Dir.Path + "/Trash/info"));
                Assert.Equal(0, cleaner.CalculateRecycleBinSize());
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", before);
            }
        }
    }
}
