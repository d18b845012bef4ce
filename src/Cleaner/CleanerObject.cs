/*
 * Builds a tree of cleaner groups and items from CleanerDefinitions, then scans and deletes over
 * that tree. The constructor copies the group definitions into Groups and attaches each item
 * definition, with its registry-key entries, to the group whose GroupID matches. Scan asks every
 * item to look for its folders, files and registry values. Delete acts on items that are checked
 * and report a total size above zero, removing their FoundFiles and RegKeyValues. Both loops share
 * IsBusy, Progress and Cancelled with whoever polls or sets them, and the recycle bin is queried
 * and emptied through shell32.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using CleanupAssistantClasses;
using System.IO;

namespace CleanupAssistantClasses.Cleaner
{
    public class CleanerObject
    {
        /// <summary>
        /// True while Scan or Delete runs; both set it back to false at the end.
        /// </summary>
        public bool IsBusy = false;
        /// <summary>
        /// Percentage from 0 to 100 of items handled by the running Scan or Delete; set back to 0
        /// when either finishes.
        /// </summary>
        public int Progress = 0;

        /// <summary>
        /// Called only by EmptyRecycleBinSize, which passes a null root path so the bins on every
        /// drive are emptied.
        /// </summary>
        [DllImport("Shell32.dll", CharSet = CharSet.Unicode)]
        static extern uint SHEmptyRecycleBin(IntPtr hwnd, string pszRootPath, RecycleFlags dwFlags);

        /// <summary>
        /// Fills SHQUERYRBINFO with size and item count; both callers pass a null root path, which
        /// asks for the bins on all drives taken together.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHQueryRecycleBin
        (string pszRootPath, ref SHQUERYRBINFO pSHQueryRBInfo);

        /// <summary>
        /// Bit flags combined with | for SHEmptyRecycleBin; only NOCONFIRMATION and NOSOUND are
        /// passed, so the shell may still show its progress window.
        /// </summary>
        [Flags]
        enum RecycleFlags : uint
        {
            SHERB_NOCONFIRMATION = 0x00000001,
            SHERB_NOPROGRESSUI = 0x00000002,
            SHERB_NOSOUND = 0x00000004
        }

        /// <summary>
        /// The native struct is packed to 1 in a 32-bit process and naturally aligned in a 64-bit
        /// one. cbSize is pointer-sized so that, with Pack = 4, i64Size follows at offset 4 or 8
        /// and Marshal.SizeOf gives 20 or 24 as the native size. cbSize must hold that size before
        /// the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
        public struct SHQUERYRBINFO
        {
            public IntPtr cbSize;
            public ulong i64Size;
            public ulong i64NumItems;
        };

        /// <summary>
        /// Filled once by the constructor; Scan, Delete and the Find methods walk the groups, and
        /// the items within each, in this order.
        /// </summary>
        public List<CleanerGroup> Groups = new List<CleanerGroup>();
        /// <summary>
        /// Initialised before the constructor body runs, so AddGroups and AddItems can read its
        /// definitions.
        /// </summary>
        public CleanerDefinitions Definitions = new CleanerDefinitions();

        /// <summary>
        /// Setting it true ends Scan between groups and items, and Delete between groups, items and
        /// an item's file and registry stages; both reset it to false on entry.
        /// </summary>
        public bool Cancelled = false;
        /// <summary>
        /// Recycle bin size in bytes, updated only by Scan(true).
        /// </summary>
        public double RecycleSize = 0;

        /// <summary>
        /// Groups must exist before AddItems runs, because each item is placed by looking up its
        /// group.
        /// </summary>
        public CleanerObject()
        {

            AddGroups();

            AddItems();

        }
        /// <summary>
        /// One CleanerGroup per group definition, in definition order, with only ID and name
        /// copied; AddItems fills the items later.
        /// </summary>
        private void AddGroups()
        {
            CleanerGroup group;

            // go through definitions
            foreach (CleanerDefinitions.GroupDefinition definition in Definitions.Groups)
            {
                group = new CleanerGroup();
                group.GroupID = definition.GroupID;
                group.Name = definition.GroupName;
                // add group
                Groups.Add(group);
            }
        }
        /// <summary>
        /// An item whose Group value matches no GroupID is dropped without notice; if two groups
        /// share an ID, FindGroup returns the first, so every such item lands there.
        /// </summary>
        private void AddItems()
        {
            String groupID;
            CleanerGroup group;
            CleanerItem item;

            RegKeyValue regKeyValue;

            // go through all item definitions
            foreach (CleanerDefinitions.ItemDefinition itemDefinition in Definitions.Items)
            {
                groupID = itemDefinition.Group;
                // find group to add item to
                group = FindGroup(groupID);
                if (group != null)
                {
                    // create item
                    item = new CleanerItem();
                    // assign values item
                    item.ItemID = itemDefinition.ID;
                    item.Name = itemDefinition.Name;
                    item.Checked = Convert.ToBoolean(itemDefinition.Checked);
                    item.ScanExtensions = itemDefinition.Extensions;
                    item.ScanFolders = itemDefinition.Folders;
                    item.ScanSubFolders = Convert.ToBoolean(itemDefinition.Scansubfolders);


                    // go through ALL regkey definitions of this item and add regkey values to item
                    foreach (CleanerDefinitions.RegKeyDefinition regKeyDefinition in itemDefinition.RegKeys)
                    {
                        // assign values to regkey
                        regKeyValue = new RegKeyValue();
                        regKeyValue.RegKey = regKeyDefinition.ID;
                        regKeyValue.SubKey = regKeyDefinition.SubKey;
                        regKeyValue.Value = regKeyDefinition.Content;
                        // add regkeyvalue to item
                        item.ScanRegKeyValues.Add(regKeyValue);
                    }

                    // add item to group
                    group.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Scans with the recycle bin size refreshed.
        /// </summary>
        public void Scan()
        {
            Scan(true);
        }

        /// <summary>
        /// DelMode "delete" removes files with File.Delete and "shred" passes them to
        /// SecureShredder; any other value removes no files but still removes registry values. A
        /// file that throws keeps its Deleted value and adds nothing. Returns the bytes of removed
        /// files plus the Size of each registry value removed.
        /// </summary>
        public double Delete(string DelMode)
        {
            double SizeCleaned = 0;
            Cancelled = false;
            IsBusy = true;

            CleanupAssistantClasses.Shredder.SecureShredder Shredder = new CleanupAssistantClasses.Shredder.SecureShredder();

            double Total = Convert.ToDouble(CountItems());
            double Count = 0;
            double Perc = 0;

            // go through all groups

            foreach (CleanerGroup group in Groups)
            {
                if (!Cancelled)
                {
                    // go through all items
                    foreach (CleanerItem item in group.Items)
                    {
                        // Only checked items that report a total size above zero are handled, and
                        // only they advance Count.
                        if (item.GetTotalSize() > 0 & item.Checked)
                        {
                            if (!Cancelled)
                            {
                                // go through all files
                                foreach (CleanerFile file in item.FoundFiles)
                                {
                                    if (DelMode == "delete")
                                    {
                                        try
                                        {
                                            File.Delete(file.Name);
                                            file.Deleted = true;
                                            SizeCleaned += file.Size;
                                        }
                                        catch (Exception ex)
                                        {
                                        }
                                    }
                                    if (DelMode == "shred")
                                    {

                                        try
                                        {
                                            Shredder.ShredFile(file.Name, 1);

                                            file.Deleted = true;
                                            SizeCleaned += file.Size;
                                        }
                                        catch (Exception ex)
                                        {
                                        }
                                    }
                                }
                            }

                            // Registry values are removed after the item's files; a value whose
                            // Remove throws is skipped and its Size is not added.
                            if (!Cancelled)
                            {
                                // go through ALL regkey items
                                foreach (RegKeyValue regValue in item.RegKeyValues)
                                {
                                    try
                                    {
                                        regValue.Remove();
                                        SizeCleaned = SizeCleaned + regValue.Size;
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }
                            }

                            Count += 1;

                            // update percentage
                            Perc = (Count / Total) * 100;
                            Perc = Math.Round(Perc, 0);
                            Progress = Convert.ToInt32(Perc);
                        }
                    }
                }
            }
            // Progress and IsBusy are reset whether the loop finished or was cancelled.
            Progress = 0;
            IsBusy = false;

            return SizeCleaned;

        }

        /// <summary>
        /// Each item looks for files only when FindFolders has set Detected, and for registry
        /// values only when FindRegKeys has set RegDetected. Cancelled is reset to false both on
        /// entry and on return.
        /// </summary>
        public void Scan(bool ScanRecycler)
        {
            if (ScanRecycler)
            {
                // Queried before IsBusy becomes true and before the item loop.
                RecycleSize = CalculateRecycleBinSize();
            }
            // reset cancelled
            Cancelled = false;
            IsBusy = true;
            Progress = 0;

            // Zero groups or items leaves the loops empty, so no division by this total happens.
            double Total = Convert.ToDouble(CountItems());
            double Count = 0;
            double Perc = 0;

            // go through all groups

            foreach (CleanerGroup group in Groups)
            {
                if (!Cancelled)
                {
                    // go through all items
                    foreach (CleanerItem item in group.Items)
                    {
                        if (!Cancelled)
                        {

                            // do the scan

                            // -> files

                            item.FindFolders();
                            if (item.Detected)
                            {
                                item.FindFiles();

                            }
                            // -> registration

                            item.FindRegKeys();
                            if (item.RegDetected)
                            {
                                item.FindRegKeysValues();
                            }

                            Count += 1;

                            // update percentage
                            Perc = (Count / Total) * 100;
                            Perc = Math.Round(Perc, 0);
                            Progress = Convert.ToInt32(Perc);
                        }
                    }
                }
            }

            IsBusy = false;
            Cancelled = false;
            Progress = 0;
        }

        /// <summary>
        /// cbSize must hold the marshalled size before the call. If the call throws, the error is
        /// shown in a message box and the zero from the new struct is returned. The size is in
        /// bytes.
        /// </summary>
        public double CalculateRecycleBinSize()
        {
            SHQUERYRBINFO SHQueryRBInfo = new SHQUERYRBINFO();
            SHQueryRBInfo.cbSize = (IntPtr)Marshal.SizeOf(typeof(SHQUERYRBINFO));
            try
            {
                SHQueryRecycleBin(null, ref SHQueryRBInfo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return Convert.ToDouble(SHQueryRBInfo.i64Size);
        }

        /// <summary>
        /// Reads the size before emptying, so the return value is the bin size just before it was
        /// emptied. Unlike CalculateRecycleBinSize, exceptions from either call reach the caller.
        /// </summary>
        public double EmptyRecycleBinSize()
        {
            SHQUERYRBINFO SHQueryRBInfo = new SHQUERYRBINFO();
            SHQueryRBInfo.cbSize = (IntPtr)Marshal.SizeOf(typeof(SHQUERYRBINFO));
            SHQueryRecycleBin(null, ref SHQueryRBInfo);
            double RecycleSize = Convert.ToDouble(SHQueryRBInfo.i64Size);


            SHEmptyRecycleBin(IntPtr.Zero, null, RecycleFlags.SHERB_NOCONFIRMATION | RecycleFlags.SHERB_NOSOUND);
            return RecycleSize;
        }
        /// <summary>
        /// Counts every item in every group, checked or not; Scan and Delete use it as the progress
        /// total.
        /// </summary>
        public int CountItems()
        {
            int Count = 0;

            // go through all groups

            foreach (CleanerGroup group in Groups)
            {
                // go through all items
                foreach (CleanerItem item in group.Items)
                {
                    Count++;
                }
            }
            return Count;
        }

        /// <summary>
        /// Case-sensitive string comparison; returns the first match in Groups, or null.
        /// </summary>
        public CleanerGroup FindGroup(String SearchGroupID)
        {
            foreach (CleanerGroup group in Groups)
            {
                if (group.GroupID == SearchGroupID)
                {
                    return group;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches groups in order and returns the first item with that ItemID, or null.
        /// </summary>
        public CleanerItem FindItem(String SearchItemID)
        {
            foreach (CleanerGroup group in Groups)
            {
                foreach (CleanerItem item in group.Items)
                {
                    if (item.ItemID == SearchItemID)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

    }
}
