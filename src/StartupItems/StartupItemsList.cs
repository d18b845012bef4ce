using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;

namespace CleanupAssistantClasses.StartupItems
{
    /// <summary>
    /// Startup entries collected from four Run keys or from a backup file. New entries are always
    /// appended, so the same entry appears twice unless the list is flushed first.
    /// </summary>
    public class StartupItemsList : List<StartupItem>
    {

        // method members
        public void FillFromRegistry(bool FlushBeforeFill)
        {
            // With FlushBeforeFill false, calling this twice lists every Run value twice.
            if (FlushBeforeFill)
            {
                // call method
                Clear();
            }
            // declare variables
            RegistryKey rkey = default(RegistryKey);

            // declare variables
            StartupItem item = default(StartupItem);
            // Each key is read in its own try block. When a key is missing, OpenSubKey returns
            // null and GetValueNames throws, which skips only that key. A value that has no
            // content is read as an empty string.
            try
            {
                // access member
                rkey = Registry.LocalMachine;
                // assign variable value
                rkey = rkey.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", false);

                // declare variables
                string key;
                // iterate elements
                foreach (object _key in rkey.GetValueNames())
                {
                    // assign loop control variable
                    key = Convert.ToString(_key);
                    // assign variable value
                    item = new StartupItem(key, Convert.ToString(rkey.GetValue(key)));
                    // access member
                    item.TopKey = Registry.LocalMachine;
                    // access member
                    item.SubKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
                    // call method
                    Add(item);
                }
                rkey.Close();
            }
            catch (Exception ex)
            {
            }
            // Same read as above for the current user's Run key. Keys are opened read-only, so
            // nothing here changes the registry.
            try
            {
                // access member
                rkey = Registry.CurrentUser;
                // assign variable value
                rkey = rkey.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", false);

                // declare variables
                string key;
                // iterate elements
                foreach (object _key in rkey.GetValueNames())
                {
                    // assign loop control variable
                    key = Convert.ToString(_key);
                    // assign variable value
                    item = new StartupItem(key, Convert.ToString(rkey.GetValue(key)));
                    // access member
                    item.TopKey = Registry.CurrentUser;
                    // access member
                    item.SubKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
                    // call method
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
                // access member
                rkey = Registry.LocalMachine;
                // assign variable value
                rkey = rkey.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Run");

                // declare variables
                string key;
                // iterate elements
                foreach (object _key in rkey.GetValueNames())
                {
                    // assign loop control variable
                    key = Convert.ToString(_key);
                    // assign variable value
                    item = new StartupItem(key, Convert.ToString(rkey.GetValue(key)));
                    // access member
                    item.TopKey = Registry.LocalMachine;
                    // access member
                    item.SubKey = "SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Run";
                    // call method
                    Add(item);
                }
                rkey.Close();
            }
            catch (Exception ex)
            {
            }
            // On machines without a Wow6432Node under this root, OpenSubKey returns null and this
            // block adds nothing.
            try
            {
                // access member
                rkey = Registry.CurrentUser;
                // assign variable value
                rkey = rkey.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Run");

                // declare variables
                string key;
                // iterate elements
                foreach (object _key in rkey.GetValueNames())
                {
                    // assign loop control variable
                    key = Convert.ToString(_key);
                    // assign variable value
                    item = new StartupItem(key, Convert.ToString(rkey.GetValue(key)));
                    // access member
                    item.TopKey = Registry.CurrentUser;
                    // access member
                    item.SubKey = "SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Run";
                    // call method
                    Add(item);
                }
                rkey.Close();
            }
            catch (Exception ex)
            {
            }
        }

        // method members
        public void FillFromBackup(bool FlushBeforeFill)
        {
            // With FlushBeforeFill false, backup entries are added after any entries already read
            // from the registry.
            if (FlushBeforeFill)
            {
                // call method
                Clear();
            }

            // declare variables temp
            string outerfilename = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CleanupAssistant\\StartupItems.csv";

            // call method
            if (File.Exists(outerfilename))
            {
                // Each line must be root;subkey;name;value. A line with fewer than four fields is
                // passed over. A value containing ';' is cut at the first one.
                TextReader tr = null;
                try
                {

                    // assign variable value
                    tr = new StreamReader(outerfilename);
                    // declare variables text
                    string line;
                    // assign variable value
                    while ((line = tr.ReadLine()) != null)
                    {

                        // declare variables
                        List<string> allparts = new List<string>(line.Split(';'));
                        if (allparts.Count < 4)
                        {
                            continue;
                        }

                        // declare variables
                        StartupItem item = new StartupItem(allparts[2], allparts[3]);

                        // declare variables text
                        string innerrootname;
                        // assign variable value
                        innerrootname = allparts[0];
                        // Any root name other than these two leaves TopKey null.
                        switch (innerrootname)
                        {
                            case "HKEY_LOCAL_MACHINE":

                                // access member
                                item.TopKey = Registry.LocalMachine;
                                break;
                            case "HKEY_CURRENT_USER":

                                // access member
                                item.TopKey = Registry.CurrentUser;
                                break;
                        }

                        // access member
                        item.SubKey = allparts[1];
                        // access member
                        item.ExistsInRegistry = false;
                        // call method
                        Add(item);

                    }


                }
                catch (Exception ex)
                {
                }
                finally
                {
                    if (tr != null)
                    {
                        tr.Close();
                    }
                }
            }
        }

    }
}
