/*
 * Builds chart data for a folder: one slice per subfolder, plus optional slices for the drive's
 * free space and for files held directly in the folder. CountFolders fills four parallel
 * collections, numbers[0], explode, legend and valuecaptions, in the same slice order. It sets
 * IsBusy and Progress while it runs so a caller can read them. Setting Cancelled makes the
 * file-size helpers stop early and return partial totals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CleanupAssistantClasses.Common;
using CleanupAssistantClasses.FolderClasses;

namespace CleanupAssistantClasses.Media.Charting
{
    public class FolderUsageObject
    {
        public bool Cancelled = false;
        public bool IsBusy = false;
        public int Progress = 0;
        public string SelectedFolder = "";
        public bool IncludeEmptySpace = false;
        public string SelectedComboItem = "";
        /// <summary>
        /// Holds one series of values in megabytes; only index 0 is used.
        /// </summary>
        public System.Collections.ArrayList[] numbers = new System.Collections.ArrayList[1];
        public List<string> explode = new List<string>();
        public List<string> legend = new List<string>();
        public List<string> valuecaptions = new List<string>();

        public FolderUsageObject()
        {
        }

        public FolderUsageObject(string _SelectedFolder, bool _IncludeEmptySpace, string _SelectedComboItem)
        {
            this.SelectedFolder = _SelectedFolder;
            this.IncludeEmptySpace = _IncludeEmptySpace;
            this.SelectedComboItem = _SelectedComboItem;
        }

        #region CountFolders

        /// <summary>
        /// Function to count the size of each of the first level folders
        /// </summary>
        public void CountFolders()
        {
            double DirSize;
            double FreeSpace;
            double FilesSize;
            int items;
            int maxitems;

            IsBusy = true;
            Progress = 0;

            // A folder that does not exist leaves the previous chart data unchanged; only IsBusy
            // and Progress are reset.
            if (Directory.Exists(this.SelectedFolder))
            {
                // Fresh collections are created on each run, so earlier results are replaced
                // rather than extended.
                numbers = new System.Collections.ArrayList[1];
                explode = new List<string>();
                legend = new List<string>();
                valuecaptions = new List<string>();
                // This header entry makes valuecaptions one element longer than the other lists,
                // so slice n has caption n+1.
                valuecaptions.Add("captions");
                numbers[0] = new System.Collections.ArrayList();                

                if (this.IncludeEmptySpace)
                {
                    // Free space is the first slice and the only one marked in explode; it is left
                    // out when the drive cannot be read or has no free space.
                    FreeSpace = this.GetFreeDriveSpace(this.SelectedFolder);
                    if (FreeSpace > 0)
                    {
                        valuecaptions.Add("Free space" + System.Environment.NewLine + Functions.DoubleToFileSizeStringWin(FreeSpace));
                        // Converts bytes to megabytes: 3,145,728 bytes become 3.0.
                        FreeSpace = FreeSpace / 1048576;
                        numbers[0].Add(FreeSpace);
                        explode.Add("1"); //explode this slice
                        legend.Add("Free space");
                    }                    
                }

                items = 0;
                maxitems = -1;

                // An unrecognised combo text leaves maxitems at -1, which is the same as showing
                // all folders.
                switch (SelectedComboItem)
                {
                    case "Show all items":
                        maxitems = -1;
                        break;
                    case "Show top 5 largest items":
                        maxitems = 5;
                        break;
                    case "Show top 10 largest items":
                        maxitems = 10;
                        break;
                    case "Show top 15 largest items":
                        maxitems = 15;
                        break;
                    case "Show top 20 largest items":
                        maxitems = 20;
                        break;
                }

                FolderList Folders = new FolderList();
                Folders.GetFolders(this.SelectedFolder);
                // Takes folders in the order FolderList enumerates them and stops after maxitems;
                // with -1 the break never fires.
                foreach (FolderObject Folder in Folders)
                {
                    DirSize = Folder.Size / 1048576;
                    numbers[0].Add(DirSize);
                    explode.Add("");
                    legend.Add(Folder.Name);
                    valuecaptions.Add(Folder.Name + System.Environment.NewLine + Folder.SizeStr);

                    items += 1;
                    // Progress is the percentage of the folders that will be charted. For example,
                    // 12 folders with a limit of 5 give 60 after the third; with no limit and 8
                    // folders, it is 25 after the second.
                    Progress = Convert.ToInt32(Math.Round((double)items / (double)(maxitems > 0 ? Math.Min(maxitems, Folders.Count) : Folders.Count) * 100, 0));
                    if (items == maxitems)
                    {
                        break;
                    }
                }                

                // Files directly in the folder form the last slice, which is added only when their
                // total is above zero.
                FilesSize = this.CountFilesInFolder(this.SelectedFolder);
                if (FilesSize > 0)
                {
                    valuecaptions.Add("Files in folder" + System.Environment.NewLine + Functions.DoubleToFileSizeStringWin(FilesSize));
                    FilesSize = FilesSize / 1048576;
                    numbers[0].Add(FilesSize);
                    explode.Add("");
                    legend.Add("Files in folder");
                }
            }
            IsBusy = false;
            Progress = 0;
        }

        #endregion

        #region helpers

        /// <summary>
        /// Function to count the total size of files in a folder with all subfolders
        /// </summary>
        /// <param name="INDir">The full path to the folder to check</param>
        private double GetDirSize(string INDir)
        {
            string[] files;
            double TotalSize = 0;

            if (!this.Cancelled)
            {
                try
                {
                    // With AllDirectories, one unreadable subfolder makes GetFiles throw, so the
                    // result is 0; a cancel during the loop returns the partial sum.
                    files = Directory.GetFiles(INDir, "*.*", SearchOption.AllDirectories);
                    foreach (string file in files)
                    {
                        if (this.Cancelled)
                        {
                            break;
                        }
                        else
                        {
                            FileInfo FI = new FileInfo(file);
                            TotalSize += FI.Length;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return TotalSize;
        }

        /// <summary>
        /// Function to count the total size of files in a folder
        /// </summary>
        /// <param name="INDir">The full path to the folder to check</param>
        private double CountFilesInFolder(string INDir)
        {
            string[] files;
            double TotalSize = 0;

            if (!this.Cancelled)
            {
                try
                {
                    // Only files directly in INDir are summed.
                    files = Directory.GetFiles(INDir);
                    foreach (string file in files)
                    {
                        if (this.Cancelled)
                        {
                            break;
                        }
                        else
                        {
                            FileInfo FI = new FileInfo(file);
                            TotalSize += FI.Length;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return TotalSize;
        }

        /// <summary>
        /// Function to count the total free space on the drive of a folder
        /// </summary>
        /// <param name="INDir">The full path to the folder</param>
        private double GetFreeDriveSpace(string INDir)
        {
            double FreeSpace = 0;

            try
            {
                // The first character is used as the drive letter, so D:\Music reads drive D; a
                // path without a drive letter makes DriveInfo throw, and the result is 0.
                DriveInfo DI = new DriveInfo(INDir.Substring(0, 1));
                FreeSpace += DI.AvailableFreeSpace;
            }
            catch (Exception)
            {
            }

            return FreeSpace;
        }

        #endregion

    }
}
