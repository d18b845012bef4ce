/*
 * Collects startup entries as StartupItem objects, read either from four Run keys in the registry
 * or from a semicolon-separated backup file in the user's roaming application data folder. Each
 * item records its root key and subkey so the entry can be located again. Both fill methods append
 * to what the list already holds unless told to clear it first, so registry and backup entries can
 * be merged into one list. Items from the backup are marked as not present in the registry.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;

namespace CleanupAssistantClasses.StartupItems
{
    public class StartupItemsList : List<StartupItem>
    {

        /// <summary>
        /// Reads HKLM Run, HKCU Run, then the same two under Wow6432Node, appending in that order;
        /// one name under two keys gives two items.
        /// </summary>
        public void FillFromRegistry(bool FlushBeforeFill)
        {
            if (FlushBeforeFill)
            {
                Clear();
            }
            RegistryKey rkey = default(RegistryKey);

            StartupItem item = default(StartupItem);
            // Each key is read in its own try block. When a key is missing, OpenSubKey returns
            // null and GetValueNames throws, which skips only that key. A value that has no
            // content is read as an empty string.
            try
            {
                rkey = Registry.LocalMachine;
                // Opened read-only: false here is the writable flag, and the one-argument calls
                // below also open read-only.
                rkey = rkey.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", false);

                foreach (string key in rkey.GetValueNames())
                {
                    // Convert.ToString gives the value as text, so a DWORD value becomes its
                    // decimal form.
                    item = new StartupItem(key, Convert.ToString(rkey.GetValue(key)));
                    item.TopKey = Registry.LocalMachine;
                    item.SubKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
                    Add(item);
                }
                rkey.Close();
            }
            catch (Exception ex)
            {
            }
            try
            {
                rkey = Registry.CurrentUser;
                rkey = rkey.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", false);

                foreach (string key in rkey.GetValueNames())
                {
                    item = new StartupItem(key, Convert.ToString(rkey.GetValue(key)));
                    item.TopKey = Registry.CurrentUser;
                    item.SubKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
                    Add(item);
                }
                rkey.Close();
            }
            catch (Exception ex)
            {
            }
            // the following reads are only for 64 bit windows

            try
            {
                rkey = Registry.LocalMachine;
                rkey = rkey.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Run");

                foreach (string key in rkey.GetValueNames())
                {
                    item = new StartupItem(key, Convert.ToString(rkey.GetValue(key)));
                    item.TopKey = Registry.LocalMachine;
                    item.SubKey = "SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Run";
                    Add(item);
                }
                rkey.Close();
            }
            catch (Exception ex)
            {
            }
            try
            {
                rkey = Registry.CurrentUser;
                rkey = rkey.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Run");

                foreach (string key in rkey.GetValueNames())
                {
                    item = new StartupItem(key, Convert.ToString(rkey.GetValue(key)));
                    item.TopKey = Registry.CurrentUser;
                    item.SubKey = "SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Run";
                    Add(item);
                }
                rkey.Close();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Items read here get ExistsInRegistry false even when the same entry is also in the
        /// registry.
        /// </summary>
        public void FillFromBackup(bool FlushBeforeFill)
        {
            if (FlushBeforeFill)
            {
                Clear();
            }

            // ApplicationData is the per-user roaming folder, so each user has their own backup.
            string BackupFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CleanupAssistant\\StartupItems.csv";

            if (File.Exists(BackupFile))
            {
                // Each line must be root;subkey;name;value. A line with fewer than four fields is
                // passed over. A value containing ';' is cut at the first one.
                TextReader tr = null;
                // A read error ends the loop; items added before it stay in the list.
                try
                {

                    tr = new StreamReader(BackupFile);
                    string line;
                    while ((line = tr.ReadLine()) != null)
                    {

                        List<string> allparts = new List<string>(line.Split(';'));
                        if (allparts.Count < 4)
                        {
                            continue;
                        }

                        StartupItem item = new StartupItem(allparts[2], allparts[3]);

                        // Root names must match exactly in capitals; any other root, such as HKLM,
                        // leaves TopKey null.
                        switch (allparts[0])
                        {
                            case "HKEY_LOCAL_MACHINE":

                                item.TopKey = Registry.LocalMachine;
                                break;
                            case "HKEY_CURRENT_USER":

                                item.TopKey = Registry.CurrentUser;
                                break;
                        }

                        item.SubKey = allparts[1];
                        item.ExistsInRegistry = false;
                        Add(item);

                    }


                }
                catch (Exception ex)
                {
                }
                finally
                {
                    // Closed in finally so the file is released after an error as well.
                    if (tr != null)
                    {
                        tr.Close();
                    }
                }
            }
        }

    }
}
