/*
 * Detects and measures one cleanup target: folders given as patterns with %TOKEN% placeholders and
 * %ANY% wildcards, the files inside those folders, and registry values. FindFolders expands the
 * patterns into FoundFolders. FindFiles then lists matching files from those folders into
 * FoundFiles, so it must run after FindFolders. FindRegKeysValues collects matching values named
 * in ScanRegKeyValues into RegKeyValues, and RecurseScanKey can fill ScanRegKeyValues with a whole
 * key tree beforehand. GetTotalSize adds up both result lists; directory and file listing failures
 * set AccessDenied instead of throwing, and registry failures are ignored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using CleanupAssistantClasses.Common;

namespace CleanupAssistantClasses.Cleaner
{
    public class CleanerItem
    {
        public Boolean Checked = false;
        /// <summary>
        /// Set by FindFolders once FoundFolders holds at least one folder; nothing in this class
        /// sets it back to false.
        /// </summary>
        public Boolean Detected = false;
        /// <summary>
        /// Set by FindRegKeysValues when a value matches, or by FindRegKeys when a listed key
        /// exists.
        /// </summary>
        public Boolean RegDetected = false;
        public Boolean ScanSubFolders = false;
        /// <summary>
        /// Set whenever a directory or file listing throws; the scan carries on past the failure.
        /// </summary>
        public Boolean AccessDenied = false;

        public String ItemID = "";
        public String Name = "";

        /// <summary>
        /// Patterns for FindFolders; they may contain the tokens FilterEnVar replaces and any
        /// number of %ANY% segments.
        /// </summary>
        public List<String> ScanFolders = new List<String>();
        /// <summary>
        /// Compared case-insensitively by GetFiles with a file's extension including its dot
        /// (".tmp") or its whole name; "*" and "*.*" take every file.
        /// </summary>
        public List<String> ScanExtensions = new List<String>();

        public List<String> FoundFolders = new List<String>();
        public List<CleanerFile> FoundFiles = new List<CleanerFile>();

        /// <summary>
        /// Lookups to run: RegKey is a hive abbreviation such as HKCU, and Value is a value name or
        /// "*".
        /// </summary>
        public List<RegKeyValue> ScanRegKeyValues = new List<RegKeyValue>();
        /// <summary>
        /// Filled by FindRegKeysValues with one entry per concrete value found.
        /// </summary>
        public List<RegKeyValue> RegKeyValues = new List<RegKeyValue>();

        public CleanerItem()
        {
        }

        public void FindFolders()
        {
            // FoundFolders is appended to without being cleared, so a second call lists the same
            // folders again.
            foreach (String folder in ScanFolders)
            {
                String fFolder = FilterEnVar(folder);
                // Wildcard patterns are expanded by walking the directory tree; plain paths only
                // need an existence check.
                if (fFolder.Contains("%ANY%"))
                {
                    RemoveAny(fFolder);
                }
                else
                {
                    try
                    {
                        if (Directory.Exists(fFolder))
                        {
                            FoundFolders.Add(fFolder);
                        }
                    }
                    catch (Exception)
                    {
                        this.AccessDenied = true;
                    }
                }                
            }
            if (FoundFolders.Count > 0)
            {
                Detected = true;
            }
        }

        public String FilterEnVar(String INDir)
        {
            // Every token ends in '%', so a shorter token such as %APPDATA% never matches inside
            // %APPDATALOCAL%. String.Replace is case-sensitive, so lowercase tokens stay
            // unexpanded.
            String Dir = INDir.Trim();
            Dir = Dir.Replace("%APPDATA%", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            Dir = Dir.Replace("%APPDATALOCAL%", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            Dir = Dir.Replace("%APPDATACOMMON%", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            Dir = Dir.Replace("%PROGRAMFILES%", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
            Dir = Dir.Replace("%PROGRAMFILESCOMMON%", Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles));
            Dir = Dir.Replace("%WINSYSDIR%", Environment.GetFolderPath(Environment.SpecialFolder.System));
            Dir = Dir.Replace("%WINDIR%", Environment.GetEnvironmentVariable("windir").ToString().Trim());
            Dir = Dir.Replace("%IECACHE%", Environment.GetFolderPath(Environment.SpecialFolder.InternetCache));
            Dir = Dir.Replace("%IECOOKIES%", Environment.GetFolderPath(Environment.SpecialFolder.Cookies));
            Dir = Dir.Replace("%IEHISTORY%", Environment.GetFolderPath(Environment.SpecialFolder.History));
            Dir = Dir.Replace("%MYDOCUMENTS%", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            Dir = Dir.Replace("%MYPICTURES%", Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
            Dir = Dir.Replace("%MYMUSIC%", Environment.GetFolderPath(Environment.SpecialFolder.MyMusic));
            Dir = Dir.Replace("%RECENT%", Environment.GetFolderPath(Environment.SpecialFolder.Recent));
            Dir = Dir.Replace("%DESKTOP%", Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            // A folder value ending in a backslash, followed by the pattern's own backslash, would
            // give a doubled separator, which is collapsed here.
            Dir = RemoveDoubleBackSlash(Dir);
            return Dir;
        }

        public void RemoveAny(String INDir)
        {
            // Splits at the first %ANY% only (5 is its length): for C:\Data\%ANY%\Cache, BeforeAny
            // is C:\Data\ and AfterAny is \Cache, so each subfolder x of C:\Data is tested as
            // C:\Data\x\Cache.
            int i = INDir.IndexOf("%ANY%");
            String BeforeAny = INDir.Substring(0, i);
            String AfterAny = INDir.Substring(i + 5);
            try
            {
                // GetDirectories returns paths without a trailing backslash, so AfterAny has to
                // supply the separator.
                String[] Folders = Directory.GetDirectories(BeforeAny);
                String tempf;
                foreach (String folder in Folders)
                {
                    tempf = folder + AfterAny;
                    // A remaining %ANY% is resolved by recursion on the partly expanded path. The
                    // added backslash stays on the folders found when the last %ANY% ends the
                    // pattern, so A\%ANY%\%ANY% yields A\x\y\.
                    if (tempf.Contains("%ANY%"))
                    {
                        tempf += "\\";
                        tempf = RemoveDoubleBackSlash(tempf);
                        RemoveAny(tempf);
                    }
                    else
                    {
                        if (Directory.Exists(tempf))
                        {
                            FoundFolders.Add(tempf);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A listing failure abandons the remaining subfolders at this level only; outer
                // recursive calls continue with their own loops.
                AccessDenied = true;
            }
        }

        public void FindFiles()
        {
                // Relies on FindFolders having filled FoundFolders; with no folders, nothing is
                // listed.
                foreach (String folder in FoundFolders)
                {
                    GetFiles(folder);
                }
        }

        /// <summary>
        /// A file is added once, at the first extension entry it matches, so overlapping entries
        /// such as "*" and ".tmp" do not add it twice.
        /// </summary>
        protected void GetFiles(String INDir)
        {
            try
            {
                String[] files = Directory.GetFiles(INDir);
                CleanerFile fx;
                FileInfo fi;
                foreach (String file in files)
                {
                    fi = new FileInfo(file);
                    foreach (String ext in ScanExtensions)
                    {
                        // FileInfo.Extension includes the dot and is empty for names without one,
                        // so an entry "tmp" only matches a file named tmp. An entry like
                        // "thumbs.db" matches by whole name.
                        if (ext.ToLower().Trim() == fi.Extension.ToLower().Trim()
                            | ext == "*"
                            | ext == "*.*"
                            | ext.ToLower().Trim() == fi.Name.ToLower().Trim())
                        {
                            fx = new CleanerFile();
                            fx.Name = file;
                            // Length in bytes, which GetTotalSize sums.
                            fx.Size = fi.Length;
                            fx.NiceSize = Functions.DoubleToFileSizeString(fi.Length);
                            FoundFiles.Add(fx);
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A failed file listing does not stop the subfolder walk below.
                AccessDenied = true;
            }

            // The same extension rules apply at every depth, and each level's failure is caught
            // separately.
            if (ScanSubFolders == true)
            {
                try
                {
                    String[] dirs = Directory.GetDirectories(INDir);
                    foreach (String dir in dirs)
                    {
                        GetFiles(dir);
                    }
                }
                catch (Exception)
                {
                    AccessDenied = true;
                }
            }
        }

        public String RemoveDoubleBackSlash(String INDir)
        {
            String returnval = INDir;
            // One Replace pass turns three backslashes into two, so it repeats until no pair is
            // left.
            while (returnval.Contains("\\\\"))
            {
                returnval = returnval.Replace("\\\\", "\\");
            }
            return returnval;
        }

        public void FindRegKeysValues()
        {
            RegistryKey MasterKey;
            String[] Names;
            RegKeyValue rghk;
            foreach (RegKeyValue v in ScanRegKeyValues)
            {
                // Hive abbreviations not listed fall back to HKEY_CURRENT_USER.
                switch (v.RegKey)
                {
                    case "HKCR":
                        MasterKey = Registry.ClassesRoot;
                        break;
                    case "HKCU":
                        MasterKey = Registry.CurrentUser;
                        break;
                    case "HKLM":
                        MasterKey = Registry.LocalMachine;
                        break;
                    case "HKUS":
                        MasterKey = Registry.Users;
                        break;
                    case "HKCC":
                        MasterKey = Registry.CurrentConfig;
                        break;
                    default:
                        MasterKey = Registry.CurrentUser;
                        break;
                }

                try
                {
                    // Opened read-only. OpenSubKey returns null for a missing key, so
                    // GetValueNames then throws and the empty catch moves on to the next entry.
                    MasterKey = MasterKey.OpenSubKey(v.SubKey);
                    Names = MasterKey.GetValueNames();
                    foreach (String name in Names)
                    {
                        // "*" takes every value name; otherwise the match ignores case and
                        // surrounding spaces.
                        if (v.Value == "*" | v.Value.Trim().ToLower() == name.ToLower().Trim())
                        {
                            rghk = new RegKeyValue();
                            rghk.RegKey = v.RegKey;
                            rghk.SubKey = v.SubKey;
                            rghk.Value = name;
                            // Size is the character count of the value data's text form, not its
                            // stored byte size, yet GetTotalSize adds it to file bytes.
                            rghk.Size = MasterKey.GetValue(name).ToString().Length;
                            RegKeyValues.Add(rghk);
                            RegDetected = true;
                        }
                    }
                    MasterKey.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        public void FindRegKeys()
        {
            RegistryKey MasterKey;
            foreach (RegKeyValue v in ScanRegKeyValues)
            {
                switch (v.RegKey)
                {
                    case "HKCR":
                        MasterKey = Registry.ClassesRoot;
                        break;
                    case "HKCU":
                        MasterKey = Registry.CurrentUser;
                        break;
                    case "HKLM":
                        MasterKey = Registry.LocalMachine;
                        break;
                    case "HKUS":
                        MasterKey = Registry.Users;
                        break;
                    case "HKCC":
                        MasterKey = Registry.CurrentConfig;
                        break;
                    default:
                        MasterKey = Registry.CurrentUser;
                        break;
                }

                try
                {
                    // A missing key returns null without an exception, so only a key that exists
                    // sets RegDetected.
                    MasterKey = MasterKey.OpenSubKey(v.SubKey);
                    if (MasterKey != null)
                    {
                        RegDetected = true;
                        MasterKey.Close();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public double GetTotalSize()
        {
            // Files of 1000 and 2048 bytes plus a 10-character registry value give 3058.
            double returnval = 0;
            foreach (CleanerFile x in FoundFiles)
            {
                returnval += x.Size;
            }
            foreach (RegKeyValue rghk in RegKeyValues)
            {
                returnval += rghk.Size;
            }
            return returnval;
        }

        public String GetTotalSizeNice()
        {
            return Functions.DoubleToFileSizeString(GetTotalSize());
        }

        public void RecurseScanKey(String INKey, String INSubKey, String INValue)
        {
            RegistryKey MasterKey;
            RegKeyValue rghk;

            switch (INKey)
            {
                case "HKCR":
                    MasterKey = Registry.ClassesRoot;
                    break;
                case "HKCU":
                    MasterKey = Registry.CurrentUser;
                    break;
                case "HKLM":
                    MasterKey = Registry.LocalMachine;
                    break;
                case "HKUS":
                    MasterKey = Registry.Users;
                    break;
                case "HKCC":
                    MasterKey = Registry.CurrentConfig;
                    break;
                default:
                    MasterKey = Registry.CurrentUser;
                    break;
            }
            // Each key is listed before its subkeys, giving depth-first pre-order: Software\X with
            // child A and grandchild B yields Software\X, Software\X\A, Software\X\A\B, all with
            // the same INValue.
            rghk = new RegKeyValue();
            rghk.RegKey = INKey;
            rghk.SubKey = INSubKey;
            rghk.Value = INValue;
            ScanRegKeyValues.Add(rghk);

            try
            {
                // Opened writable. A key that is missing or can't be opened that way keeps the
                // entry added above, but its subkeys are not visited.
                MasterKey = MasterKey.OpenSubKey(INSubKey, true);
                String[] SubKeyNames = MasterKey.GetSubKeyNames();
                String sSubKey;
                foreach (String subname in SubKeyNames)
                {
                    // Paths stay relative to the hive, so each recursive call starts again from
                    // the hive root.
                    sSubKey = INSubKey + "\\" + subname;
                    RecurseScanKey(INKey, sSubKey, INValue);
                }
                MasterKey.Close();
            }
            catch (Exception)
            {
            }
        }

    }
}
