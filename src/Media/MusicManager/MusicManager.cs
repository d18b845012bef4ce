using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using HundredMilesSoftware.UltraID3Lib;
using CleanupAssistantClasses.DuplicateFinder;

namespace CleanupAssistantClasses.Media.MusicManager
{
    /// <summary>
    /// Sorts music under MusicFolder into the Sorted, Unsorted and Duplicates subfolders. RunJob
    /// runs the steps in a fixed order: gather into Unsorted, take out duplicates, rename, move,
    /// then tidy up.
    /// </summary>
    public class MusicManager
    {

        // declare members
        public bool IsBusy = false;

        // declare members
        public int Progress = 0;

        // declare members
        public bool Cancelled = false;

        // declare members
        public int UnsortedFilesRemaining = 0;

        // declare members
        public string Message = "";
        /// <summary>
        /// CreateBaseFolders trims this value and gives it a trailing backslash. If the folder does
        /// not exist, the three derived folder fields keep their previous values.
        /// </summary>
        public string MusicFolder = "";

        // declare members
        public string RenamePattern = "";
        /// <summary>
        /// Each holds Artist, Title, Album, Year, Decade or "(None)". MoveFolder1 is always
        /// applied, even when it is "(None)", and then files go straight into Sorted. An unknown
        /// code adds no level.
        /// </summary>
        public string MoveFolder1 = "";
        public string MoveFolder2 = "";
        public string MoveFolder3 = "";
        public string MoveFolder4 = "";

        public bool ScanForDuplicates = true;
        public bool RenameFiles = true;
        /// <summary>
        /// When false, everything in Unsorted is moved to Sorted unchanged.
        /// </summary>
        public bool MoveFiles = false;

        /// <summary>
        /// These are set only by CreateBaseFolders, and only when MusicFolder exists.
        /// </summary>
        public string SortedFolder = "";
        public string UnsortedFolder = "";
        public string DuplicatesFolder = "";

        /// <summary>
        /// Full paths of every file under Unsorted, including subfolders.
        /// </summary>
        private List<String> Bestanden = new List<String>();

        // method members
        public MusicManager()
        {

        }

        // method members
        public void RunJob()
        {

            // access member
            IsBusy = true;

            // access member
            Progress = 0;

            // access member
            Message = "Creating base folders ...";

            // call method
            CreateBaseFolders();

            // access member
            Progress = 20;

            // access member
            Message = "Scanning for duplicate files ...";

            // Duplicates are moved out before the file list is built, so they are neither renamed
            // nor sorted. FileTypes is a newline-separated list of extensions.
            if (ScanForDuplicates)
            {

                // declare variables
                DuplicateFinder.DuplicateFinder df = new DuplicateFinder.DuplicateFinder();
                // access member
                df.FileTypes = "aac\naif\nmid\nmp3\nmpa\nra\nwav\nwma";
                // call method
                df.AddFolder(UnsortedFolder);
                // call method
                df.ScanForDuplicates();
                // call method
                df.MoveDuplicates(DuplicatesFolder);

            }
            // access member
            Progress = 40;

            // access member
            Message = "Building list of files ...";

            // access member
            Bestanden.Clear();
            // call method
            CreateFileList(UnsortedFolder);

            // access member
            Progress = 60;

            // access member
            Message = "Renaming files ...";

            // Renaming changes file paths, so the list is rebuilt below before the move step reads
            // it.
            if (RenameFiles)
            {
                // call method
                RenameFilesInList();
            }
            // access member
            Bestanden.Clear();
            // call method
            CreateFileList(UnsortedFolder);

            // access member
            Progress = 80;

            // access member
            Message = "Moving files ...";

            // Files that MoveFilesInList cannot place stay in Unsorted and are counted afterwards
            // by CountUnsorted.
            if (MoveFiles)
            {
                // call method
                MoveFilesInList();
            }
            else
            {
                // call method
                MoveAllUnsorted();
            }

            // access member
            Progress = 100;

            // cleanup the trash

            // call method
            RemoveEmptyFolders(UnsortedFolder);

            // call method
            CountUnsorted(UnsortedFolder);

            // access member
            Progress = 0;
            // access member
            Message = "";
            // access member
            IsBusy = false;

        }

        // method members
        private void CreateBaseFolders()
        {

            // access member
            MusicFolder = MusicFolder.Trim();
            // call method
            if (!MusicFolder.EndsWith("\\"))
            {
                // access member
                MusicFolder += "\\";
            }
            // call method
            if (Directory.Exists(MusicFolder))
            {

                // access member
                SortedFolder = MusicFolder + "Sorted";
                // access member
                UnsortedFolder = MusicFolder + "Unsorted";
                // access member
                DuplicatesFolder = MusicFolder + "Duplicates";

                // create folders if they don't exist
                if (!Directory.Exists(SortedFolder))
                {
                    // call method
                    Directory.CreateDirectory(SortedFolder);
                }
                if (!Directory.Exists(UnsortedFolder))
                {
                    // call method
                    Directory.CreateDirectory(UnsortedFolder);
                }
                if (!Directory.Exists(DuplicatesFolder))
                {
                    // call method
                    Directory.CreateDirectory(DuplicatesFolder);
                }

                // declare variables
                string[] files = Directory.GetFiles(MusicFolder);
                // declare variables
                FileInfo fi;
                // move files to unsorted
                // iterate elements
                foreach (string file in files)
                {
                    // assign variable value
                    fi = new FileInfo(file);
                    // call method
                    File.Move(file, UnsortedFolder + "\\" + fi.Name);
                }
                // declare variables
                string[] folders = Directory.GetDirectories(MusicFolder);
                // declare variables
                DirectoryInfo di;
                // declare variables text
                string fname;
                // move folders to unsorted
                // iterate elements
                foreach (string folder in folders)
                {
                    // assign variable value
                    di = new DirectoryInfo(folder);
                    // call method
                    fname = di.Name.ToLower();
                    // Names are compared in lower case, so the three working folders are never
                    // moved into Unsorted, whatever their case. Directory.Move throws if the name
                    // already exists in Unsorted, and that exception leaves RunJob.
                    if (fname != "sorted" & fname != "unsorted" & fname != "duplicates")
                    {
                        // call method
                        Directory.Move(folder, UnsortedFolder + "\\" + di.Name);
                    }
                }
            }
        }
        // method members
        private void CreateFileList(string INDir)
        {
            // declare variables
            string[] files = Directory.GetFiles(INDir);
            // iterate elements
            foreach (string file in files)
            {
                // call method
                Bestanden.Add(file);
            }
            // declare variables
            string[] folders = Directory.GetDirectories(INDir);
            // recursively iterate subfolders for files.
            // iterate elements
            foreach (string folder in folders)
            {
                // call method
                CreateFileList(folder);
            }
        }
        // method members
        private void RenameFilesInList()
        {
            // declare variables
            FileInfo fi;
            // declare variables
            UltraID3 ID3;
            // declare variables
            string Artist;
            // declare variables
            string Title;
            // declare variables
            string Album;
            // declare variables
            string Year;
            // declare variables
            string Name;

            // iterate elements
            foreach (string filename in Bestanden)
            {

                // Cancel is checked only between files. The file in progress is always finished.
                if (Cancelled) {
                    break;
                }
                // If the tags cannot be read, the file is skipped and keeps its name.
                try
                {

                    // initialize members
                    // assign variable value
                    fi = new FileInfo(filename);
                    // assign variable value
                    ID3 = new UltraID3();
                    // call method
                    ID3.Read(filename);

                    // load tags
                    // assign variable value
                    Artist = ID3.Artist.Trim();
                    // assign variable value
                    Title = ID3.Title.Trim();
                    // assign variable value
                    Album = ID3.Album.Trim();
                    // assign variable value
                    Year = ID3.Year.ToString().Trim();
                    // assign variable value
                    Name = RenamePattern;

                    // Files lacking Artist or Title keep their name. Tokens are replaced in order
                    // as plain text, so an Artist value containing the word "Title" gets the title
                    // put into it. Example: pattern "Artist - Title.Extension" with Artist "A" and
                    // Title "B" on an .mp3 gives "A - B.mp3".
                    if (Artist.Length > 0 & Title.Length > 0)
                    {
                        // fill in the pattern
                        // call method
                        Name = Name.Replace("Artist", Artist);
                        // call method
                        Name = Name.Replace("Title", Title);
                        // call method
                        Name = Name.Replace("Album", Album);
                        // call method
                        Name = Name.Replace("Year", Year);
                        // call method
                        Name = Name.Replace(".Extension", fi.Extension);

                        // remove invalid chars
                        // call method
                        Name = RemoveInvalidChars(Name);

                        // combine path
                        // assign variable value
                        Name = fi.DirectoryName + "\\" + Name;

                        // If the move fails, for example because the target name already exists,
                        // the file keeps its old name.
                        try
                        {
                            // call method
                            File.Move(filename, Name);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        // method members
        private String RemoveInvalidChars(string Filename)
        {

            // declare variables temp
            string outerfilename = Filename.Trim();

            // special for music manager
            // call method
            outerfilename = outerfilename.Replace("/", " & ");
            // call method
            outerfilename = outerfilename.Replace(";", " & ");
            // call method
            outerfilename = outerfilename.Replace("--", "-");
            // call method
            outerfilename = outerfilename.Replace("- -", "-");
            // call method
            outerfilename = outerfilename.Replace("()", "");
            // call method
            outerfilename = outerfilename.Replace("( )", "");
            // call method
            outerfilename = outerfilename.Replace(" .mp3", ".mp3");
            // call method
            outerfilename = outerfilename.Replace("- .mp3", ".mp3");

            // call method
            char[] InvalidChars = Path.GetInvalidFileNameChars(); ;
            // Now we have an array of invalid chars

            // iterate elements
            foreach (char InvalidChar in InvalidChars)
            {
                // call method
                outerfilename = outerfilename.Replace(InvalidChar, ' ');
            }
            // "/" and ";" were turned into " & " before the invalid-character pass, which would
            // otherwise make them spaces. That pass also removes "\" and ":", so a tag can never
            // add path levels. Runs of spaces are collapsed to one, e.g. "X  Y" becomes "X Y".
            while (outerfilename.Contains("  "))
            {
                // call method
                outerfilename = outerfilename.Replace("  ", " ");
            }
            // Collapses doubled ampersands, e.g. "X && Y" becomes "X & Y".
            while (outerfilename.Contains("&&"))
            {
                // call method
                outerfilename = outerfilename.Replace("&&", "&");
            }

            return outerfilename;
        }

        // method members
        private void MoveFilesInList()
        {

            // declare variables
            FileInfo fi;
            // declare variables
            UltraID3 ID3;

            // declare variables
            string Artist;
            // declare variables
            string Title;
            // declare variables
            string Album;
            // declare variables
            string Year;
            // declare variables
            string Decade;
            // declare variables
            string NewFolder;

            // iterate elements
            foreach (string filename in Bestanden)
            {

                // Cancel is checked only between files.
                if (Cancelled) {
                    break;
                }
                // If the tags cannot be read, the file stays in Unsorted.
                try
                {
                    // initialize members
                    // assign variable value
                    fi = new FileInfo(filename);
                    // assign variable value
                    ID3 = new UltraID3();
                    // call method
                    ID3.Read(filename);

                    // read all relevant properties
                    // assign variable value
                    Artist = ID3.Artist.Trim();
                    // assign variable value
                    Title = ID3.Title.Trim();
                    // assign variable value
                    Album = ID3.Album.Trim();
                    // assign variable value
                    Year = ID3.Year.ToString().Trim();
                    // assign variable value
                    Decade = GetDecade(Year);

                    // move file according to rule
                    // assign variable value
                    NewFolder = SortedFolder;
                    // assign variable value
                    NewFolder = AddNewFolder(NewFolder, MoveFolder1, Artist, Title, Album, Year, Decade);
                    // An empty path means the tag needed for that level was empty, so the file
                    // stays in Unsorted.
                    if (NewFolder.Length > 0)
                    {
                        if (MoveFolder2 != "(None)")
                        {
                            // assign variable value
                            NewFolder = AddNewFolder(NewFolder, MoveFolder2, Artist, Title, Album, Year, Decade);
                            if (NewFolder.Length > 0)
                            {
                                if (MoveFolder3 != "(None)")
                                {
                                    // assign variable value
                                    NewFolder = AddNewFolder(NewFolder, MoveFolder3, Artist, Title, Album, Year, Decade);
                                    if (NewFolder.Length > 0)
                                    {
                                        if (MoveFolder4 != "(None)")
                                        {
                                            // assign variable value
                                            NewFolder = AddNewFolder(NewFolder, MoveFolder4, Artist, Title, Album, Year, Decade);
                                        }
                                    }
                                }
                            }
                        }
                        // File.Move fails if the name already exists in the target folder, and the
                        // file then stays in Unsorted.
                        if (NewFolder.Length > 0)
                        {
                            // NewFolder is now path to file split
                            // assign variable value
                            NewFolder = NewFolder + "\\" + fi.Name;
                            try
                            {
                                // call method
                                File.Move(filename, NewFolder);
                            }
                            catch (Exception ex)
                            {
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        // method members
        private void MoveAllUnsorted()
        {

            // declare variables
            string[] files = Directory.GetFiles(UnsortedFolder);
            // declare variables
            FileInfo fi;
            // move files to sorted
            // iterate elements
            foreach (string file in files)
            {
                // assign variable value
                fi = new FileInfo(file);
                // A name that Sorted already holds fails the move, and the file stays in Unsorted.
                try
                {
                    // call method
                    File.Move(file, SortedFolder + "\\" + fi.Name);
                }
                catch (Exception ex)
                {
                }
            }
            // declare variables
            string[] folders = Directory.GetDirectories(UnsortedFolder);
            // declare variables
            DirectoryInfo di;
            // move folders to sorted
            // iterate elements
            foreach (string folder in folders)
            {
                // assign variable value
                di = new DirectoryInfo(folder);
                // A name that Sorted already holds fails the move, and the folder stays in Unsorted.
                try
                {
                    // call method
                    Directory.Move(folder, SortedFolder + "\\" + di.Name);
                }
                catch (Exception ex)
                {
                }
            }
        }

        // method members
        private String GetDecade(String Year)
        {
            // declare variables temp
            string outerdecade = "";
            // call method
            if (Year.Length == 4)
            {
                // assign variable value
                outerdecade = Year.Substring(0, 3) + "1-";
                // Example: "1987" gives "198" + "1-" and then 198 + 1 = 199 + "0", so "1981-1990".
                // A year whose length is not 4 gives "", and sorting by Decade then leaves the
                // file unsorted.
                try
                {
                    // declare variables
                    int year = Convert.ToInt32(Year.Substring(0, 3));
                    // increase decade #
                    year++;
                    // call method
                    outerdecade = outerdecade + year.ToString() + "0";
                }
                catch (Exception ex)
                {
                    // call method
                    outerdecade += "XXXX";
                }
            }
            return outerdecade;
        }
        // method members
        private string AddNewFolder(String BaseFolder, String FolderCode, String Artist, String Title, String Album, String Year, String Decade)
        {
            // declare variables temp
            string outerfoldername = BaseFolder;

            // Returns BaseFolder plus one level for FolderCode, or "" when that tag is empty. An
            // unknown code returns BaseFolder unchanged.
            switch (FolderCode)
            {
                case "Artist":

                    if (Artist.Length > 0)
                    {
                        // call method
                        outerfoldername = outerfoldername + "\\" + RemoveInvalidChars(Artist);
                    }
                    else
                    {

                        // assign variable value
                        outerfoldername = "";
                    }
                    break;

                case "Title":

                    if (Title.Length > 0)
                    {
                        // call method
                        outerfoldername = outerfoldername + "\\" + RemoveInvalidChars(Title);
                    }
                    else
                    {

                        // assign variable value
                        outerfoldername = "";
                    }
                    break;

                case "Album":

                    if (Album.Length > 0)
                    {
                        // call method
                        outerfoldername = outerfoldername + "\\" + RemoveInvalidChars(Album);
                    }
                    else
                    {

                        // assign variable value
                        outerfoldername = "";
                    }
                    break;
                case "Year":

                    if (Year.Length > 0)
                    {
                        // call method
                        outerfoldername = outerfoldername + "\\" + RemoveInvalidChars(Year);
                    }
                    else
                    {

                        // assign variable value
                        outerfoldername = "";
                    }
                    break;

                case "Decade":

                    if (Decade.Length > 0)
                    {
                        // call method
                        outerfoldername = outerfoldername + "\\" + RemoveInvalidChars(Decade);
                    }
                    else
                    {

                        // assign variable value
                        outerfoldername = "";
                    }
                    break;

            }

            // create folder if it doesn't exist
            if (outerfoldername.Length > 0)
            {
                // Each level is created as soon as it is built. When a deeper level then comes
                // back empty, this folder is left behind empty inside Sorted.
                if (!Directory.Exists(outerfoldername))
                {
                    // call method
                    Directory.CreateDirectory(outerfoldername);
                }
            }

            return outerfoldername;

        }
        // method members
        private void RemoveEmptyFolders(string INDir)
        {

            // declare variables
            String[] subfolders = Directory.GetDirectories(INDir);
            // call other subs

            // iterate elements
            foreach (string Folder in subfolders)
            {
                // call method
                RemoveEmptyFolders(Folder);
            }

            // assign variable value
            subfolders = Directory.GetDirectories(INDir);
            // declare variables
            string[] subfiles = Directory.GetFiles(INDir);

            // declare variables
            int count = subfolders.Length + subfiles.Length;

            // Children are handled first, and the listing is read again, so a folder emptied by
            // removing its subfolders is removed too. This includes INDir itself, so an empty
            // Unsorted is deleted, and CreateBaseFolders recreates it on the next run.
            if (count == 0)
            {
                try
                {
                    // call method
                    Directory.Delete(INDir);
                }
                catch (Exception ex)
                {
                }
            }
        }
        // method members
        private void CountUnsorted(string INDir)
        {
            // declare variables
            string[] files;
            // Counts the files in INDir and its subfolders. If the folder was just removed,
            // GetFiles throws and none remain.
            try
            {
                // assign variable value
                files = Directory.GetFiles(INDir, "*.*", SearchOption.AllDirectories);
                // access member
                UnsortedFilesRemaining = files.Length;
            }
            catch (Exception ex)
            {
                UnsortedFilesRemaining = 0;
            }

        }

    }
}
