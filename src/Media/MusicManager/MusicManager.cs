/*
 * Reorganises a music folder into Sorted, Unsorted and Duplicates subfolders in one pass run by
 * RunJob. Everything already in the folder is first moved into Unsorted, and if asked,
 * DuplicateFinder moves duplicate audio files found there to Duplicates. Files are then renamed
 * from their ID3 tags by RenamePattern and moved into Sorted, either into nested folders built
 * from tags or all at once. The private Bestanden list carries file paths between steps and is
 * rebuilt after renaming because the names change. Empty folders left in Unsorted are removed and
 * the remaining files counted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using HundredMilesSoftware.UltraID3Lib;
using CleanupAssistantClasses.DuplicateFinder;

namespace CleanupAssistantClasses.Media.MusicManager
{
    public class MusicManager
    {

        /// <summary>
        /// True for the whole of RunJob.
        /// </summary>
        public bool IsBusy = false;

        /// <summary>
        /// Set in steps of 20 between RunJob's stages, not within them.
        /// </summary>
        public int Progress = 0;

        /// <summary>
        /// Checked before each file in the rename and tag-move loops only; RunJob does not reset
        /// it.
        /// </summary>
        public bool Cancelled = false;

        /// <summary>
        /// Files left anywhere under Unsorted after RunJob; 0 if Unsorted was removed as empty.
        /// </summary>
        public int UnsortedFilesRemaining = 0;

        public string Message = "";
        /// <summary>
        /// CreateBaseFolders trims it and adds a trailing backslash.
        /// </summary>
        public string MusicFolder = "";

        /// <summary>
        /// The words Artist, Title, Album and Year and the text .Extension are replaced with tag
        /// values and the file's extension.
        /// </summary>
        public string RenamePattern = "";
        /// <summary>
        /// Folder levels under Sorted, outermost first, each Artist, Title, Album, Year, Decade or
        /// (None). (None) in levels 2 to 4 ends the chain; any value matching no folder code adds
        /// no level.
        /// </summary>
        public string MoveFolder1 = "";
        public string MoveFolder2 = "";
        public string MoveFolder3 = "";
        public string MoveFolder4 = "";

        public bool ScanForDuplicates = true;
        public bool RenameFiles = true;
        /// <summary>
        /// When false, RunJob moves Unsorted's contents into Sorted unchanged instead of building
        /// tag folders.
        /// </summary>
        public bool MoveFiles = false;

        /// <summary>
        /// Set from MusicFolder by CreateBaseFolders, overwriting any earlier value when
        /// MusicFolder exists.
        /// </summary>
        public string SortedFolder = "";
        public string UnsortedFolder = "";
        public string DuplicatesFolder = "";

        /// <summary>
        /// Paths collected by CreateFileList and read by the rename and move loops.
        /// </summary>
        private List<String> Bestanden = new List<String>();

        public MusicManager()
        {

        }

        /// <summary>
        /// MusicFolder must name an existing folder; otherwise CreateBaseFolders sets no paths and
        /// the later steps use whatever the folder fields already held.
        /// </summary>
        public void RunJob()
        {

            IsBusy = true;

            Progress = 0;

            Message = "Creating base folders ...";

            CreateBaseFolders();

            Progress = 20;

            // The message is shown even when ScanForDuplicates is false.
            Message = "Scanning for duplicate files ...";

            if (ScanForDuplicates)
            {

                DuplicateFinder.DuplicateFinder df = new DuplicateFinder.DuplicateFinder();
                // Newline-separated list of extensions.
                df.FileTypes = "aac\naif\nmid\nmp3\nmpa\nra\nwav\nwma";
                // Only Unsorted is searched, after CreateBaseFolders has moved everything there.
                df.AddFolder(UnsortedFolder);
                df.ScanForDuplicates();
                df.MoveDuplicates(DuplicatesFolder);

            }
            Progress = 40;

            Message = "Building list of files ...";

            Bestanden.Clear();
            CreateFileList(UnsortedFolder);

            Progress = 60;

            Message = "Renaming files ...";

            if (RenameFiles)
            {
                RenameFilesInList();
            }
            // Listed again because renaming changed the paths that the move step needs.
            Bestanden.Clear();
            CreateFileList(UnsortedFolder);

            Progress = 80;

            Message = "Moving files ...";

            if (MoveFiles)
            {
                MoveFilesInList();
            }
            else
            {
                MoveAllUnsorted();
            }

            Progress = 100;

            // cleanup the trash

            RemoveEmptyFolders(UnsortedFolder);

            CountUnsorted(UnsortedFolder);

            Progress = 0;
            Message = "";
            IsBusy = false;

        }

        /// <summary>
        /// Moves every top-level file, and every folder other than sorted, unsorted and duplicates
        /// in any case, from MusicFolder into Unsorted. These moves are not caught, so a name
        /// already taken in Unsorted throws out of RunJob.
        /// </summary>
        private void CreateBaseFolders()
        {

            MusicFolder = MusicFolder.Trim();
            if (!MusicFolder.EndsWith("\\"))
            {
                MusicFolder += "\\";
            }
            if (Directory.Exists(MusicFolder))
            {

                SortedFolder = MusicFolder + "Sorted";
                UnsortedFolder = MusicFolder + "Unsorted";
                DuplicatesFolder = MusicFolder + "Duplicates";

                // create folders if they don't exist
                if (!Directory.Exists(SortedFolder))
                {
                    Directory.CreateDirectory(SortedFolder);
                }
                if (!Directory.Exists(UnsortedFolder))
                {
                    Directory.CreateDirectory(UnsortedFolder);
                }
                if (!Directory.Exists(DuplicatesFolder))
                {
                    Directory.CreateDirectory(DuplicatesFolder);
                }

                string[] files = Directory.GetFiles(MusicFolder);
                FileInfo fi;
                // move files to unsorted
                foreach (string file in files)
                {
                    fi = new FileInfo(file);
                    File.Move(file, UnsortedFolder + "\\" + fi.Name);
                }
                string[] folders = Directory.GetDirectories(MusicFolder);
                DirectoryInfo di;
                string fname;
                // move folders to unsorted
                foreach (string folder in folders)
                {
                    di = new DirectoryInfo(folder);
                    fname = di.Name.ToLower();
                    // Names are lowercased first, so Sorted, SORTED and sorted all stay in place.
                    if (fname != "sorted" & fname != "unsorted" & fname != "duplicates")
                    {
                        Directory.Move(folder, UnsortedFolder + "\\" + di.Name);
                    }
                }
            }
        }
        /// <summary>
        /// Appends and never clears, so callers clear Bestanden first; a folder's files come before
        /// those of its subfolders.
        /// </summary>
        private void CreateFileList(string INDir)
        {
            string[] files = Directory.GetFiles(INDir);
            foreach (string file in files)
            {
                Bestanden.Add(file);
            }
            string[] folders = Directory.GetDirectories(INDir);
            // recursively iterate subfolders for files.
            foreach (string folder in folders)
            {
                CreateFileList(folder);
            }
        }
        /// <summary>
        /// Files keep their folder and change only their name. A file lacking an artist or a title
        /// tag, one whose tags can't be read, or one whose new name is taken keeps its name.
        /// </summary>
        private void RenameFilesInList()
        {
            FileInfo fi;
            UltraID3 ID3;
            string Artist;
            string Title;
            string Album;
            string Year;
            string Name;

            foreach (string filename in Bestanden)
            {

                if (Cancelled) {
                    break;
                }
                try
                {

                    fi = new FileInfo(filename);
                    ID3 = new UltraID3();
                    ID3.Read(filename);

                    // load tags
                    Artist = ID3.Artist.Trim();
                    Title = ID3.Title.Trim();
                    Album = ID3.Album.Trim();
                    Year = ID3.Year.ToString().Trim();
                    Name = RenamePattern;

                    if (Artist.Length > 0 & Title.Length > 0)
                    {
                        // fill in the pattern
                        Name = Name.Replace("Artist", Artist);
                        Name = Name.Replace("Title", Title);
                        Name = Name.Replace("Album", Album);
                        Name = Name.Replace("Year", Year);
                        Name = Name.Replace(".Extension", fi.Extension);

                        // remove invalid chars
                        Name = RemoveInvalidChars(Name);

                        // combine path
                        Name = fi.DirectoryName + "\\" + Name;

                        try
                        {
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

        /// <summary>
        /// Example: Band/Other - Song ().mp3 becomes Band &amp; Other - Song .mp3 after the slash
        /// and () rules, then Band &amp; Other - Song.mp3 after the .mp3 rule. Every character from
        /// Path.GetInvalidFileNameChars, the backslash among them, becomes a space, so the result
        /// is a single name and never a path; runs of spaces and of &amp; are then collapsed.
        /// </summary>
        private String RemoveInvalidChars(string Filename)
        {

            string outerfilename = Filename.Trim();

            // special for music manager
            outerfilename = outerfilename.Replace("/", " & ");
            outerfilename = outerfilename.Replace(";", " & ");
            outerfilename = outerfilename.Replace("--", "-");
            outerfilename = outerfilename.Replace("- -", "-");
            outerfilename = outerfilename.Replace("()", "");
            outerfilename = outerfilename.Replace("( )", "");
            outerfilename = outerfilename.Replace(" .mp3", ".mp3");
            outerfilename = outerfilename.Replace("- .mp3", ".mp3");

            char[] InvalidChars = Path.GetInvalidFileNameChars();
            // Now we have an array of invalid chars

            foreach (char InvalidChar in InvalidChars)
            {
                outerfilename = outerfilename.Replace(InvalidChar, ' ');
            }
            while (outerfilename.Contains("  "))
            {
                outerfilename = outerfilename.Replace("  ", " ");
            }
            while (outerfilename.Contains("&&"))
            {
                outerfilename = outerfilename.Replace("&&", "&");
            }

            return outerfilename;
        }

        /// <summary>
        /// Starts at SortedFolder and adds one tag-named level per MoveFolder setting. AddNewFolder
        /// returns an empty string when the needed tag is empty, which stops the chain and leaves
        /// the file in place; levels created before that point stay on disk.
        /// </summary>
        private void MoveFilesInList()
        {

            FileInfo fi;
            UltraID3 ID3;

            string Artist;
            string Title;
            string Album;
            string Year;
            string Decade;
            string NewFolder;

            foreach (string filename in Bestanden)
            {

                if (Cancelled) {
                    break;
                }
                try
                {
                    fi = new FileInfo(filename);
                    ID3 = new UltraID3();
                    ID3.Read(filename);

                    // read all relevant properties
                    Artist = ID3.Artist.Trim();
                    Title = ID3.Title.Trim();
                    Album = ID3.Album.Trim();
                    Year = ID3.Year.ToString().Trim();
                    Decade = GetDecade(Year);

                    // move file according to rule
                    NewFolder = SortedFolder;
                    // Example: MoveFolder1 Artist, MoveFolder2 Decade, MoveFolder3 (None), artist
                    // Band and year 1987 give Sorted\Band\1981-1990.
                    NewFolder = AddNewFolder(NewFolder, MoveFolder1, Artist, Title, Album, Year, Decade);
                    if (NewFolder.Length > 0)
                    {
                        if (MoveFolder2 != "(None)")
                        {
                            NewFolder = AddNewFolder(NewFolder, MoveFolder2, Artist, Title, Album, Year, Decade);
                            if (NewFolder.Length > 0)
                            {
                                if (MoveFolder3 != "(None)")
                                {
                                    NewFolder = AddNewFolder(NewFolder, MoveFolder3, Artist, Title, Album, Year, Decade);
                                    if (NewFolder.Length > 0)
                                    {
                                        if (MoveFolder4 != "(None)")
                                        {
                                            NewFolder = AddNewFolder(NewFolder, MoveFolder4, Artist, Title, Album, Year, Decade);
                                        }
                                    }
                                }
                            }
                        }
                        if (NewFolder.Length > 0)
                        {
                            // NewFolder is now path to file split
                            NewFolder = NewFolder + "\\" + fi.Name;
                            try
                            {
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

        /// <summary>
        /// Moves only the top level of Unsorted; each subfolder goes with all of its contents.
        /// </summary>
        private void MoveAllUnsorted()
        {

            string[] files = Directory.GetFiles(UnsortedFolder);
            FileInfo fi;
            // move files to sorted
            foreach (string file in files)
            {
                fi = new FileInfo(file);
                // A name that Sorted already holds fails the move, and the file stays in Unsorted.
                try
                {
                    File.Move(file, SortedFolder + "\\" + fi.Name);
                }
                catch (Exception ex)
                {
                }
            }
            string[] folders = Directory.GetDirectories(UnsortedFolder);
            DirectoryInfo di;
            // move folders to sorted
            foreach (string folder in folders)
            {
                di = new DirectoryInfo(folder);
                // A name that Sorted already holds fails the move, and the folder stays in Unsorted.
                try
                {
                    Directory.Move(folder, SortedFolder + "\\" + di.Name);
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Example: 1987 gives 198 plus 1-, that is 1981-, then 198 + 1 = 199 adds 1990, giving
        /// 1981-1990. A year not four characters long gives an empty string; when the first three
        /// characters are not a number, as in 19xx, the result ends in XXXX.
        /// </summary>
        private String GetDecade(String Year)
        {
            string outerdecade = "";
            if (Year.Length == 4)
            {
                outerdecade = Year.Substring(0, 3) + "1-";
                try
                {
                    int year = Convert.ToInt32(Year.Substring(0, 3));
                    // increase decade #
                    year++;
                    outerdecade = outerdecade + year.ToString() + "0";
                }
                catch (Exception ex)
                {
                    outerdecade += "XXXX";
                }
            }
            return outerdecade;
        }
        /// <summary>
        /// Appends the cleaned tag value named by FolderCode to BaseFolder and creates that folder.
        /// An empty tag value returns an empty string, and a FolderCode matching no case returns
        /// BaseFolder unchanged.
        /// </summary>
        private string AddNewFolder(String BaseFolder, String FolderCode, String Artist, String Title, String Album, String Year, String Decade)
        {
            string outerfoldername = BaseFolder;

            switch (FolderCode)
            {
                case "Artist":

                    if (Artist.Length > 0)
                    {
                        outerfoldername = outerfoldername + "\\" + RemoveInvalidChars(Artist);
                    }
                    else
                    {

                        outerfoldername = "";
                    }
                    break;

                case "Title":

                    if (Title.Length > 0)
                    {
                        outerfoldername = outerfoldername + "\\" + RemoveInvalidChars(Title);
                    }
                    else
                    {

                        outerfoldername = "";
                    }
                    break;

                case "Album":

                    if (Album.Length > 0)
                    {
                        outerfoldername = outerfoldername + "\\" + RemoveInvalidChars(Album);
                    }
                    else
                    {

                        outerfoldername = "";
                    }
                    break;
                case "Year":

                    if (Year.Length > 0)
                    {
                        outerfoldername = outerfoldername + "\\" + RemoveInvalidChars(Year);
                    }
                    else
                    {

                        outerfoldername = "";
                    }
                    break;

                case "Decade":

                    if (Decade.Length > 0)
                    {
                        outerfoldername = outerfoldername + "\\" + RemoveInvalidChars(Decade);
                    }
                    else
                    {

                        outerfoldername = "";
                    }
                    break;

            }

            // create folder if it doesn't exist
            if (outerfoldername.Length > 0)
            {
                if (!Directory.Exists(outerfoldername))
                {
                    Directory.CreateDirectory(outerfoldername);
                }
            }

            return outerfoldername;

        }
        /// <summary>
        /// Works bottom-up, handling subfolders before INDir, so a folder whose only contents were
        /// empty subfolders is removed as well. INDir itself is deleted when empty.
        /// </summary>
        private void RemoveEmptyFolders(string INDir)
        {

            String[] subfolders = Directory.GetDirectories(INDir);
            // call other subs

            foreach (string Folder in subfolders)
            {
                RemoveEmptyFolders(Folder);
            }

            // Listed again because the recursion may have removed subfolders.
            subfolders = Directory.GetDirectories(INDir);
            string[] subfiles = Directory.GetFiles(INDir);

            int count = subfolders.Length + subfiles.Length;

            if (count == 0)
            {
                try
                {
                    Directory.Delete(INDir);
                }
                catch (Exception ex)
                {
                }
            }
        }
        private void CountUnsorted(string INDir)
        {
            string[] files;
            // Counts the files in INDir and its subfolders. If the folder was just removed,
            // GetFiles throws and none remain.
            try
            {
                files = Directory.GetFiles(INDir, "*.*", SearchOption.AllDirectories);
                UnsortedFilesRemaining = files.Length;
            }
            catch (Exception ex)
            {
                UnsortedFilesRemaining = 0;
            }

        }

    }
}
