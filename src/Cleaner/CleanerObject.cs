using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using CleanupAssistantClasses;
using System.IO;

namespace CleanupAssistantClasses.Cleaner
{
    /// <summary>
    /// Groups and items are built from CleanerDefinitions when the object is constructed. Scan
    /// fills in the found files and registry values, and Delete removes them. Progress is a
    /// percentage from 0 to 100 and is set back to 0 when a run ends.
    /// </summary>
    public class CleanerObject
    {
        // declare members
        public bool IsBusy = false;
        public int Progress = 0;

        /// <summary>
        /// A null root path empties the recycle bins of all drives.
        /// </summary>
        [DllImport("Shell32.dll", CharSet = CharSet.Unicode)]
        static extern uint SHEmptyRecycleBin(IntPtr hwnd, string pszRootPath, RecycleFlags dwFlags);

        /// <summary>
        /// A null root path queries the recycle bins of all drives together. The return value is an
        /// HRESULT and is not an exception.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHQueryRecycleBin
        (string pszRootPath, ref SHQUERYRBINFO pSHQueryRBInfo);

        /// <summary>
        /// Flag values come from the Shell API and are combined with |.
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
        /// Groups are filled in the constructor. Items are attached to them afterwards by matching
        /// group ID.
        /// </summary>
        public List<CleanerGroup> Groups = new List<CleanerGroup>();
        public CleanerDefinitions Definitions = new CleanerDefinitions();

        public bool Cancelled = false;
        public double RecycleSize = 0;

        // method members
        public CleanerObject()
        {

            // call method
            AddGroups();

            // call method
            AddItems();

        }
        // method members
        private void AddGroups()
        {
            // declare variables
            CleanerGroup group;

            // go through definitions
            // iterate elements
            foreach (CleanerDefinitions.GroupDefinition definition in Definitions.Groups)
            {
                // assign variable value
                group = new CleanerGroup();
                // access member
                group.GroupID = definition.GroupID;
                // access member
                group.Name = definition.GroupName;
                // add group
                // call method
                Groups.Add(group);
            }
        }
        // method members
        private void AddItems()
        {
            // declare variables
            String groupID;
            CleanerGroup group;
            CleanerItem item;

            CleanerDefinitions.ItemDefinition itemDefinition;
            CleanerDefinitions.RegKeyDefinition regKeyDefinition;
            RegKeyValue regKeyValue;

            // go through all item definitions
            // iterate elements
            foreach (CleanerDefinitions.ItemDefinition currentItemDefinition in Definitions.Items)
            {
                // assign loop control variable
                itemDefinition = currentItemDefinition;
                // access member
                groupID = itemDefinition.Group;
                // find group to add item to
                // call method
                group = FindGroup(groupID);
                // An item whose Group matches no defined group is dropped without notice.
                if (group != null)
                {
                    // create item
                    item = new CleanerItem();
                    // assign values item
                    // access member
                    item.ItemID = itemDefinition.ID;
                    // access member
                    item.Name = itemDefinition.Name;
                    // access member
                    item.Checked = Convert.ToBoolean(itemDefinition.Checked);
                    // access member
                    item.ScanExtensions = itemDefinition.Extensions;
                    // access member
                    item.ScanFolders = itemDefinition.Folders;
                    // access member
                    item.ScanSubFolders = Convert.ToBoolean(itemDefinition.Scansubfolders);


                    // go through ALL regkey definitions of this item and add regkey values to item
                    // iterate elements
                    foreach (CleanerDefinitions.RegKeyDefinition currentRegKeyDefinition in itemDefinition.RegKeys)
                    {
                        // assign loop control variable
                        regKeyDefinition = currentRegKeyDefinition;
                        // assign values to regkey
                        // assign variable value
                        regKeyValue = new RegKeyValue();
                        // access member
                        regKeyValue.RegKey = regKeyDefinition.ID;
                        // access member
                        regKeyValue.SubKey = regKeyDefinition.SubKey;
                        // access member
                        regKeyValue.Value = regKeyDefinition.Content;
                        // add regkeyvalue to item
                        // access member
                        item.ScanRegKeyValues.Add(regKeyValue);
                    }

                    // add item to group
                    // access member
                    group.Items.Add(item);
                }
            }
        }

        // method members
        public void Scan()
        {
            // call method
            Scan(true);
        }

        /// <summary>
        /// DelMode must be exactly "delete" or "shred". Any other string deletes no files, but
        /// registry values are still removed. Only checked items with a non-zero size from the last
        /// Scan are processed. The return value is the file sizes plus registry value sizes,
        /// counting only removals that succeeded.
        /// </summary>
        public double Delete(string DelMode)
        {
            double SizeCleaned = 0;
            // Cleared at the start so that a cancel from an earlier run does not stop this one.
            Cancelled = false;
            IsBusy = true;

            CleanupAssistantClasses.Shredder.SecureShredder Shredder = new CleanupAssistantClasses.Shredder.SecureShredder();

            // Total counts every item, checked or not, but Count only grows for processed items.
            // For example, with 10 items of which 4 are processed, Progress peaks at 40.
            double Total = Convert.ToDouble(CountItems());
            double Count = 0;
            double Perc = 0;

            // go through all groups

            // iterate elements
            foreach (CleanerGroup group in Groups)
            {
                if (!Cancelled)
                {
                    // go through all items
                    // iterate elements
                    foreach (CleanerItem item in group.Items)
                    {
                        // Single & evaluates both sides, so GetTotalSize runs even for unchecked
                        // items.
                        if (item.GetTotalSize() > 0 & item.Checked)
                        {
                            if (!Cancelled)
                            {
                                // go through all files
                                // iterate elements
                                foreach (CleanerFile file in item.FoundFiles)
                                {
                                    if (DelMode == "delete")
                                    {
                                        try
                                        {
                                            // When a file fails to delete, Deleted stays false and
                                            // its size is not added.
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

                            // Cancel is not checked inside the file loop. A cancel during it still
                            // lets every file of this item through, and only the registry step is
                            // then skipped.
                            if (!Cancelled)
                            {
                                // go through ALL regkey items
                                // iterate elements
                                foreach (RegKeyValue regValue in item.RegKeyValues)
                                {
                                    try
                                    {
                                        // When a value cannot be removed, its size is left out of
                                        // the total.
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
                            // call method
                            Perc = Math.Round(Perc, 0);
                            // access member
                            Progress = Convert.ToInt32(Perc);
                        }
                    }
                }
            }
            Progress = 0;
            IsBusy = false;

            return SizeCleaned;

        }

        // method members
        public void Scan(bool ScanRecycler)
        {
            if (ScanRecycler)
            {
                RecycleSize = CalculateRecycleBinSize();
            }
            // reset cancelled
            Cancelled = false;
            // access member
            IsBusy = true;
            // access member
            Progress = 0;

            // declare variables temp
            double Total = Convert.ToDouble(CountItems());
            // Example: after 3 of 7 items, Progress = round(3 / 7 * 100) = 43. With no items the
            // loop never runs, so no division happens.
            double Count = 0;
            double Perc = 0;

            // go through all groups

            // iterate elements
            foreach (CleanerGroup group in Groups)
            {
                if (!Cancelled)
                {
                    // go through all items
                    // iterate elements
                    foreach (CleanerItem item in group.Items)
                    {
                        if (!Cancelled)
                        {

                            // do the scan

                            // -> files

                            // call method
                            item.FindFolders();
                            // Files are searched only when FindFolders set Detected. Registry
                            // values are searched only when FindRegKeys set RegDetected.
                            if (item.Detected)
                            {
                                // call method
                                item.FindFiles();

                            }
                            // -> registration

                            // call method
                            item.FindRegKeys();
                            if (item.RegDetected)
                            {
                                // call method
                                item.FindRegKeysValues();
                            }

                            Count += 1;

                            // update percentage
                            Perc = (Count / Total) * 100;
                            // call method
                            Perc = Math.Round(Perc, 0);
                            // access member
                            Progress = Convert.ToInt32(Perc);
                        }
                    }
                }
            }

            // access member
            IsBusy = false;
            // Reset here so that a cancel does not carry over into the next run.
            Cancelled = false;
            Progress = 0;
        }

        /// <summary>
        /// Returns the recycle bin size in bytes across all drives. If the call fails or throws,
        /// the struct keeps its zero size and 0 is returned.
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
                // call method
                MessageBox.Show(ex.ToString());
            }
            return Convert.ToDouble(SHQueryRBInfo.i64Size);
        }

        /// <summary>
        /// The size is read before emptying, because afterwards it would be 0. No confirmation
        /// dialog or sound is shown. SHERB_NOPROGRESSUI is not passed, so a progress window can
        /// still appear.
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
        // method members
        public int CountItems()
        {
            // declare variables temp
            int Count = 0;

            // go through all groups

            // iterate elements
            foreach (CleanerGroup group in Groups)
            {
                // go through all items
                // iterate elements
                foreach (CleanerItem item in group.Items)
                {
                    // Counts every item, whether Checked or not.
                    Count++;
                }
            }
            return Count;
        }

        // method members
        public CleanerGroup FindGroup(String SearchGroupID)
        {
            // iterate elements
            foreach (CleanerGroup group in Groups)
            {
                // Exact, case-sensitive match. When IDs repeat, the first group found wins, and
                // null is returned when none match.
                if (group.GroupID == SearchGroupID)
                {
                    return group;
                }
            }
            return null;
        }

        // method members
        public CleanerItem FindItem(String SearchItemID)
        {
            // iterate elements
            foreach (CleanerGroup group in Groups)
            {
                // iterate elements
                foreach (CleanerItem item in group.Items)
                {
                    // Exact, case-sensitive match across all groups. Returns the first hit, or
                    // null when there is none.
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
