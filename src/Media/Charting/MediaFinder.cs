/*
 * Scans every fixed drive for documents, audio, video, images and archives by file extension. Each
 * file's size goes into a category total and into that category's per-folder MediaFolderList.
 * FindMedia resets all totals and lists, then gathers each fixed drive's root and top-level
 * subfolders as search units. A root is searched without recursion and a subfolder with it, so no
 * file is counted twice. Progress is the share of units done, and setting Cancelled stops the scan
 * at the next unit or file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using CleanupAssistantClasses.Common;

namespace CleanupAssistantClasses.Media.Charting
{
    public class MediaFinder
    {
        public bool IsBusy = false;
        public int Progress = 0;
        public bool Cancelled = false;
        public string Message = "";
        /// <summary>
        /// Totals are sums of file lengths in bytes.
        /// </summary>
        public double TotalDocs = 0;
        public double TotalAudio = 0;
        public double TotalVideo = 0;
        public double TotalImages = 0;
        public double TotalArchives = 0;

        public MediaFolderList FolderListDocs = new MediaFolderList();
        public MediaFolderList FolderListAudio = new MediaFolderList();
        public MediaFolderList FolderListVideo = new MediaFolderList();
        public MediaFolderList FolderListImages = new MediaFolderList();
        public MediaFolderList FolderListArchives = new MediaFolderList();

        /// <summary>
        /// Entries are lower case without a dot, matching how FindMedia trims each file's
        /// extension. A file goes to the first list holding its extension, checked in the order
        /// docs, audio, video, images, archives.
        /// </summary>
        private List<string> DocsList = new List<string>() {"doc", "docx", "msg", "rtf", "pps", "ppt",
            "pptx", "vcf", "xml", "xls", "xlsx", "accdb", "mdb","txt", "log", "rtf"};
        private List<string> AudioList = new List<string>() {"aac", "aif", "mid", "mp3", "mpa", "ra",
            "wav", "wma"};
        private List<string> VideoList = new List<string>() {"3g2", "3gp","asf", "asx", "avi", 
            "flv", "mov", "mp4", "mpg", "mts","rm", "swf", "vob", "wmv"};
        private List<string> ImgList = new List<string>() { "bmp", "gif", "jpg", "png", "psd", "tif",
            "ai", "eps", "ps", "svg", "3fr", "ari", "arw", "srf", "sr2", "bay", "crw","cr2", "cap", "iiq", 
            "eip", "dcs", "dcr", "drf", "k25", "kdc", "dng", "erf", "fff", "mef", "mos", "mrw", "nef", "nrw", 
            "orf", "ptx", "pef", "pxn", "r3d", "raf", "raw", "rw2", "raw", "rwl", "dng","rwz", "x3f"};
        private List<string> ArchiveList = new List<string>() {"7z", "gz", "rar", "sit", "zip", "zipx", 
            "iso", "dmg"};

        private List<string> SearchFolders = new List<string>();
        public MediaFinder()
        {
        }

        public void FindMedia()
        {
            this.IsBusy = true;
            this.Progress = 0;
            this.Cancelled = false;
            this.Message = "Scanning computer for media files ...";
            this.TotalDocs = 0;
            this.TotalAudio = 0;
            this.TotalVideo = 0;
            this.TotalImages = 0;
            this.TotalArchives = 0;
            this.FolderListDocs.Clear();
            this.FolderListAudio.Clear();
            this.FolderListVideo.Clear();
            this.FolderListImages.Clear();
            this.FolderListArchives.Clear();
            this.SearchFolders.Clear();
            DriveInfo[] DriveList = System.IO.DriveInfo.GetDrives();
            foreach (DriveInfo Drive in DriveList)
            {
                // Cancelling here leaves SearchFolders partly built, and the search loop below
                // then stops at once on the same flag.
                if (this.Cancelled)
                {
                    break;
                }
                // Only fixed drives are scanned; removable, network and optical drives are left
                // out.
                if (Drive.DriveType == DriveType.Fixed)
                {
                    this.SearchFolders.Add(Drive.RootDirectory.FullName);
                    // If the root's subfolders can't be listed, the drive is still covered through
                    // its root entry, which holds only the files directly in the root.
                    try
                    {
                        string[] DeelFolders = System.IO.Directory.GetDirectories(Drive.RootDirectory.FullName);
                        foreach (string Folder in DeelFolders)
                        {
                            this.SearchFolders.Add(Folder);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // In alle gevonden root folders doorzoeken naar media files
            double TotalParts = Convert.ToDouble(this.SearchFolders.Count);
            double Part = 0.0;
            foreach (string RootFolder in this.SearchFolders)
            {
                if (this.Cancelled)
                {
                    break;
                }
                try
                {
                    // A drive root is searched for its own files only, as its subfolders are searched
                    // on their own. A subfolder that can't be read is passed over.
                    SearchOption Depth = DriveList.Any(Drive => Drive.RootDirectory.FullName == RootFolder) ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories;
                    string[] FoundFiles = Functions.GetFiles(RootFolder, "*.*", Depth);
                    foreach (string File in FoundFiles)
                    {
                        if (this.Cancelled)
                        {
                            break;
                        }
                        FileInfo Fileinfo = new FileInfo(File);
                        string Extension = Fileinfo.Extension.Replace(".","").ToLower().Trim();
                        if (this.DocsList.Contains(Extension))
                        {
                            this.TotalDocs += Fileinfo.Length;
                            this.FolderListDocs.AddFolder(Fileinfo.DirectoryName, Fileinfo.Length);
                        }
                        else if (this.AudioList.Contains(Extension))
                        {
                            this.TotalAudio += Fileinfo.Length;
                            this.FolderListAudio.AddFolder(Fileinfo.DirectoryName, Fileinfo.Length);
                        }
                        else if (this.VideoList.Contains(Extension))
                        {
                            this.TotalVideo += Fileinfo.Length;
                            this.FolderListVideo.AddFolder(Fileinfo.DirectoryName, Fileinfo.Length);
                        }
                        else if (this.ImgList.Contains(Extension))
                        {
                            this.TotalImages += Fileinfo.Length;
                            this.FolderListImages.AddFolder(Fileinfo.DirectoryName, Fileinfo.Length);
                        }
                        else if (this.ArchiveList.Contains(Extension))
                        {
                            this.TotalArchives += Fileinfo.Length;
                            this.FolderListArchives.AddFolder(Fileinfo.DirectoryName, Fileinfo.Length);
                        }
                    }
                }
                catch (Exception)
                {
                    
                }
                // Part grows even when a unit failed, so Progress reaches 100 after the last unit.
                // With 40 units, the first gives 2.5, which Convert.ToInt32 rounds to even, 2.
                Part++;
                this.Progress = Convert.ToInt32((Part / TotalParts) * 100);
            }
            this.IsBusy = false;
            this.Progress = 0;
            this.Cancelled = false;
            this.Message = "";
        }
    }
}
