/*
 * Wipes a drive in up to three stages run by WipeDrive: optionally deleting every file and folder
 * under the path, then filling free space with copies of a junk file until the disk reports full,
 * then deleting those junk files. Each stage writes Progress and Message for a caller to poll and
 * checks Cancelled, which also skips the later stages. Disk size and free space come from WMI's
 * Win32_LogicalDisk. In the first stage, an error on one file or folder is swallowed so the rest
 * are still tried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Management;
using CleanupAssistantClasses.Common;

namespace CleanupAssistantClasses.DriveWiper
{
    public class DriveWiperObject
    {
        /// <summary>
        /// Set true to stop the running stage and skip the rest; WipeDrive resets it on entry.
        /// </summary>
        public bool Cancelled = false;
        public bool IsBusy;
        public int Progress = 0;
        /// <summary>
        /// Status text for the current stage; empty when idle.
        /// </summary>
        public string Message = "";

        public DriveWiperObject() { 
        }
        /// <summary>
        /// DrivePath must begin with the drive letter and colon, because ShredEmptySpace takes its
        /// first two characters as the WMI device ID. With RemoveAllFiles false, existing data is
        /// kept and only free space is filled and cleared.
        /// </summary>
        public void WipeDrive(string DrivePath, bool RemoveAllFiles)
        {
            Cancelled = false;
            IsBusy = true;
            Progress = 0;

            if (RemoveAllFiles)
            {
                this.Message = "Shredding files and folders ...";
                ShredFolder(DrivePath);
            }

            if (!Cancelled)
            {
                this.Message = "Shredding empty space ... (initialising)";
                ShredEmptySpace(DrivePath);
            }

            if (!Cancelled)
            {
                this.Message = "Finalising ... ";
                RemoveAllJunk(DrivePath);
            }
            this.Message = "";
            IsBusy = false;
            Progress = 0;
        }
        /// <summary>
        /// Files go through File.Delete. Folders are removed only when empty, since
        /// Directory.Delete is called without recursion; the list from AddFolderRecursive puts each
        /// folder after its contents so they are gone first.
        /// </summary>
        private void ShredFolder(string DrivePath)
        {

            // list all files and subfolders recursively
            List<String> Bestanden = new List<String>();
            AddFolderRecursive(DrivePath, ref Bestanden);

            double Perc = 0;
            double Count = 0;
            // Never zero, because AddFolderRecursive always adds DrivePath itself.
            double Cnt = Convert.ToDouble(Bestanden.Count);

            foreach (string filename in Bestanden)
            {

                if (Cancelled)
                {
                    break;
                }

                // check if File exists
                if (File.Exists(filename))
                {
                    try
                    {
                        // delete the file
                        File.Delete(filename);
                    }
                    catch (Exception ex)
                    {
                    }
                }

                // check if folder exists
                if (Directory.Exists(filename))
                {

                    // delete the folder
                    try
                    {
                        // rename
                        string sourcePath = filename;
                        // For a drive root Parent is null, so the next line throws and the outer
                        // catch leaves the root in place.
                        DirectoryInfo parentDirectory = new DirectoryInfo(sourcePath).Parent;
                        string destinationPath = parentDirectory.FullName;
                        if (!destinationPath.EndsWith("\\"))
                        {
                            destinationPath += "\\";
                        }
                        // The folder is moved to this new name under the same parent and deleted
                        // there; if the move fails nothing is deleted.
                        destinationPath += RandomPassword.Generate(20);
                        try
                        {
                            Directory.Move(sourcePath, destinationPath);
                            Directory.Delete(destinationPath);
                        }
                        catch
                        {
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }

                // An entry that could not be removed is not reported as removed.
                if (!File.Exists(filename) && !Directory.Exists(filename))
                {
                    this.Message = "Removed " + Functions.NiceFileName(filename);
                }

                Count += 1;

                // update percentage
                Perc = (Count / Cnt) * 100;
                Perc = Math.Round(Perc, 0);
                Progress = Convert.ToInt32(Perc);
            }

        }

        /// <summary>
        /// Appends the files, then each subfolder's contents, then the folder itself, so every
        /// folder comes after everything inside it. Only the subfolder listings are guarded; an
        /// error listing the starting folder reaches the caller.
        /// </summary>
        private void AddFolderRecursive(string Folder, ref List<String> FolderItems)
        {
            string[] Files = Directory.GetFiles(Folder);

            foreach (string filename in Files)
            {
                FolderItems.Add(filename);
            }

            string[] Folders = Directory.GetDirectories(Folder);

            foreach (string foldername in Folders)
            {
                // A folder that can't be listed, such as a protected system folder, is left out.
                try
                {
                    AddFolderRecursive(foldername, ref FolderItems);
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            FolderItems.Add(Folder);
        }
        private void ShredEmptySpace(string DrivePath)
        {
            // DrivePath D:\ gives the device ID D:.
            ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + DrivePath.Substring(0, 2) + "\"");

            long TotalSize;
            long FreeSize;
            long UsedSize;
            decimal PercUsed;
            long count;

            string filename;
            string sourcefilename;


            Random Rand = new Random();
            // Rand.Next(254) returns 0 to 253; the one value is reused for the whole file.
            byte RandomByte = (byte)Rand.Next(254);

            disk.Get();
            TotalSize = Convert.ToInt64(disk["Size"]);
            FreeSize = Convert.ToInt64(disk["FreeSpace"]);
            UsedSize = TotalSize - FreeSize;
            // Example: 75 GB used of 100 GB gives 75.0; the fill loop below runs until this
            // reaches 100.
            PercUsed = (decimal)UsedSize / (decimal)TotalSize * 100;
            PercUsed = Math.Round(PercUsed, 1);

            // With DrivePath D:\ the doubled backslash is collapsed, giving D:\CA_JUNK.
            sourcefilename = DrivePath + "\\CA_JUNK";
            sourcefilename = sourcefilename.Replace("\\\\", "\\");

            // create the source file
            try
            {
                using (TextWriter sourcefile = new StreamWriter(sourcefilename))
                {
                    // TextWriter.Write(int) writes the number as decimal text, so the file holds
                    // 341335 repeats of one to three digits; byte 200 gives 1,024,005 characters.
                    for (int i = 0; i < 341335; i++)
                    {
                        sourcefile.Write((int)RandomByte);
                    }
                    sourcefile.Flush();
                }

                count = 0;
                // Copying continues until used space rounds to 100%, a copy throws, as it does
                // once no space remains, or Cancelled is set.
                while (PercUsed < 100)
                {
                    count++;
                    // count 12 gives CA_JUNK followed by 48 zeros and 12, so every copy name has
                    // the same length.
                    filename = DrivePath + "\\CA_JUNK" + count.ToString().PadLeft(50, '0');
                    filename = filename.Replace("\\\\", "\\");
                    try
                    {
                        File.Copy(sourcefilename, filename);
                    }
                    catch (Exception ex)
                    {
                        // Clipboard.SetText needs an STA thread; if it throws, the outer catch
                        // ends the method.
                        Clipboard.SetText(ex.ToString());
                        break;
                    }
                    disk.Get();
                    TotalSize = Convert.ToInt64(disk["Size"]);
                    FreeSize = Convert.ToInt64(disk["FreeSpace"]);
                    UsedSize = TotalSize - FreeSize;
                    PercUsed = (decimal)UsedSize / (decimal)TotalSize * 100;
                    PercUsed = Math.Round(PercUsed, 2);
                    // Progress in this stage is the disk's used percentage, not a share of the
                    // work, so it starts at the current usage.
                    Progress = Convert.ToInt32(Math.Round(PercUsed, 0));
                    this.Message = "Overwriting data : " + Functions.DoubleToFileSizeString((double)UsedSize) + "/" + Functions.DoubleToFileSizeString((double)TotalSize) + " (" + PercUsed.ToString() + "%)";
                    if (Cancelled)
                    {
                        break;
                    }

                }
            }
            catch (Exception)
            {
            }
            disk.Dispose();
        }

        /// <summary>
        /// Deletes the source file and the numbered copies, looking in the top level of INDir only.
        /// A delete that throws ends the loop through the outer catch, and later junk files stay on
        /// disk.
        /// </summary>
        private void RemoveAllJunk(String INDir)
        {

            String[] files;
            try
            {
                files = Directory.GetFiles(INDir, "CA_JUNK*.*");
                double Total = Convert.ToDouble(files.Length);
                double Count = 0;

                double Perc = 0;

                foreach (string filename in files)
                {
                    if (Cancelled)
                    {
                        break;
                    }
                    File.Delete(filename);

                    Count += 1;

                    // update percentage
                    Perc = (Count / Total) * 100;
                    // Example: 10 of 40 files gives 25.
                    Progress = Convert.ToInt32(Math.Round(Perc, 0));
                    this.Message = "Finalizing ... " + Math.Round(Perc, 2).ToString() + "%";
                }
            }
            catch (Exception ex)
            {
            }
        }

    }
}
