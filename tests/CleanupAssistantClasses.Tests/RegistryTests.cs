/*
 * Writes startup entries into the Run keys and uninstall entries under a test key, then checks how
 * StartupItemsList and AppItemsList read them back, along with a CSV backup of startup items.
 * XDG_CONFIG_HOME points the backup lookup at a temporary folder. The finally blocks remove the
 * registry values and keys the tests created and reset that variable.
 */
using System;
using System.IO;
using System.Linq;
using CleanupAssistantClasses.InstalledApps;
using CleanupAssistantClasses.StartupItems;
using Microsoft.Win32;
using Xunit;

namespace CleanupAssistantClasses.Tests
{
    public class RegistryTests
    {
        private const string Run = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
        /// <summary>
        /// The Run path under Wow6432Node, read as a separate source of machine-wide entries.
        /// </summary>
        private const string Run32 = "SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Run";

        /// <summary>
        /// Only CATest entries are kept, so startup items already on the machine don't change the
        /// result; a null TopKey prints as an empty hive.
        /// </summary>
        private static string[] Describe(StartupItemsList items)
        {
            return items.Where(i => i.Name.StartsWith("CATest"))
                .Select(i => i.Name + "=" + i.Value + "|" + (i.TopKey == null ? "" : i.TopKey.Name) + "|" + i.SubKey + "|" + i.ExistsInRegistry).ToArray();
        }

        [Fact]
        public void StartupItemsAreReadFromTheRunKeysAndTheBackup()
        {
            using (TestFolder dir = new TestFolder())
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Run)) key.SetValue("CATestUser", "user-app --tray");
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Run)) key.SetValue("CATestMachine", "machine.exe");
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Run32)) key.SetValue("CATest32", "x86.exe");
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir.Path);
                try
                {
                    StartupItemsList items = new StartupItemsList();
                    items.FillFromRegistry(true);
                    Assert.Equal(new[] {
                        "CATestMachine=machine.exe|HKEY_LOCAL_MACHINE|" + Run + "|True",
                        "CATestUser=user-app --tray|HKEY_CURRENT_USER|" + Run + "|True",
                        "CATest32=x86.exe|HKEY_LOCAL_MACHINE|" + Run32 + "|True" }, Describe(items));
                    // A second read with false yields six items, so false keeps the three already
                    // listed and appends them again.
                    items.FillFromRegistry(false);
                    Assert.Equal(6, Describe(items).Length);

                    // Each row is hive;subkey;name;value; the HKEY_CLASSES_ROOT row is expected to
                    // come back with a null TopKey.
                    dir.File("CleanupAssistant/StartupItems.csv", "HKEY_CURRENT_USER;" + Run + ";CATestSaved;app.exe -x\n"
                        + "HKEY_LOCAL_MACHINE;" + Run32 + ";CATestOld;b.exe\nHKEY_CLASSES_ROOT;x;CATestOdd;c\n");
                    // With true, the six registry items are dropped first, leaving the three
                    // backup rows, each marked as not in the registry.
                    items.FillFromBackup(true);
                    Assert.Equal(new[] {
                        "CATestSaved=app.exe -x|HKEY_CURRENT_USER|" + Run + "|False",
                        "CATestOld=b.exe|HKEY_LOCAL_MACHINE|" + Run32 + "|False",
                        "CATestOdd=c||x|False" }, Describe(items));
                    // The backup is closed again once it has been read.
                    File.Open(dir.Path + "/CleanupAssistant/StartupItems.csv", FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
                }
                finally
                {
                    Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
                    Registry.CurrentUser.OpenSubKey(Run, true).DeleteValue("CATestUser");
                    Registry.LocalMachine.OpenSubKey(Run, true).DeleteValue("CATestMachine");
                    Registry.LocalMachine.OpenSubKey(Run32, true).DeleteValue("CATest32");
                }
            }
        }

        [Fact]
        public void InstalledProgramsAreReadLargestFirst()
        {
            using (TestFolder dir = new TestFolder())
            {
                // Viewer has no EstimatedSize, and its expected size, 4000, equals the total of
                // these two files, including the one in the bin subfolder.
                dir.File("viewer/bin/a.bin", new string('a', 3000));
                dir.File("viewer/b.bin", new string('b', 1000));
                try
                {
                    using (RegistryKey uninstall = Registry.CurrentUser.CreateSubKey("Software\\CATest\\Uninstall"))
                    {
                        using (RegistryKey app = uninstall.CreateSubKey("Editor"))
                        {
                            // The expected name "Editor" shows the surrounding spaces are trimmed.
                            app.SetValue("DisplayName", " Editor ");
                            app.SetValue("Comments", "Text editor");
                            app.SetValue("UninstallString", "\"C:\\Program Files\\Editor\\uninst.exe\" /S");
                            app.SetValue("InstallDate", "20200101");
                            app.SetValue("Publisher", "Acme");
                            // 2048 KB times 1024 gives the expected 2097152 bytes, shown as 2.00
                            // MB; for Viewer, 4000 / 1024 is 3.906, and the expected text is 3.90
                            // KB.
                            app.SetValue("EstimatedSize", 2048, RegistryValueKind.DWord);
                        }
                        using (RegistryKey app = uninstall.CreateSubKey("Viewer"))
                        {
                            app.SetValue("DisplayName", "Viewer");
                            app.SetValue("InstallLocation", dir.Path + "/viewer");
                        }
                        AppItemsList apps = new AppItemsList();
                        apps.FillFromTopRegKey(uninstall, true);
                        // After sorting, Editor at 2097152 bytes comes before Viewer at 4000.
                        apps.Sort();

                        // EstimatedSize is in KB.
                        Assert.Equal(new[] { "Editor|Text editor|\"C:\\Program Files\\Editor\\uninst.exe\" /S||20200101|Acme|2097152|2.00 MB",
                            "Viewer|||" + dir.Path + "/viewer|||4000|3.90 KB" },
                            apps.Select(a => string.Join("|", a.Name, a.Comments, a.UninstallString, a.InstallLocation, a.InstallDate, a.Publisher, a.Size, a.SizeString)));
                        // A second read with false is expected to leave two apps.
                        apps.FillFromTopRegKey(uninstall, false);
                        Assert.Equal(2, apps.Count);
                    }
                }
                finally
                {
                    // With false, DeleteSubKeyTree does not throw if the key is already gone, so
                    // cleanup also works when setup failed early.
                    Registry.CurrentUser.DeleteSubKeyTree("Software\\CATest", false);
                }
            }
        }

        [Fact]
        public void UninstallNeedsAnExe()
        {
            // An empty item is expected to return true, while an msiexec command, which names no
            // .exe, returns false.
            Assert.True(new AppItem().Uninstall());
            AppItem msi = new AppItem();
            msi.UninstallString = "msiexec /x {12345}";
            Assert.False(msi.Uninstall());
        }
    }
}
