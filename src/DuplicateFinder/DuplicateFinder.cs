/*
 * Finds files with identical content, or with matching ID3 tags when CompareMP3 is set, among a
 * list built by AddFolder and AddFile, then deletes or moves the extra copies. ScanForDuplicates
 * compares every unremoved file with every other file of the same size, attaches matches to the
 * first file as Duplicates and marks them Removed, then keeps only files that have duplicates.
 * KeepOldest then adds each remaining file to its own list and checks every entry except the
 * oldest. DeleteDuplicates and MoveDuplicates act on those checked entries. IsBusy, Progress and
 * Message report state while a call runs, and setting Cancelled during a run stops the loops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HundredMilesSoftware.UltraID3Lib;
using CleanupAssistantClasses.Common;

namespace CleanupAssistantClasses.DuplicateFinder
{
    public class DuplicateFinder
    {
        /// <summary>
        /// Bytes of every file added, including files later filtered out or found to be unique.
        /// </summary>
        public double TotalSize = 0;
        public double TotalDuplicateSize = 0;
        public double NumberOfDuplicates = 0;
        public List<ListFile> Files = new List<ListFile>();
        /// <summary>
        /// Maximum number of bytes FileCompare reads; equal-length files that agree over the first
        /// 10485760 bytes count as identical.
        /// </summary>
        public long CompareRange = 10485760; //10MB
        public String ScanReport = "";
        /// <summary>
        /// Checked between files in the scan, delete and move loops; each of those calls resets it
        /// to false when it starts.
        /// </summary>
        public bool Cancelled = false;
        public bool IsBusy = false;
        public int Progress = 0;
        public String Message = "";
        /// <summary>
        /// Newline-separated extensions; when this is non-empty, ScanForDuplicates marks files with
        /// any other extension as Removed before comparing.
        /// </summary>
        public String FileTypes = "";
        public bool AccessDenied = false;
        public bool CompareMP3 = false;
        public CompareTags Tags = new CompareTags();

        /// <summary>
        /// Cancelled, AccessDenied, CompareRange, CompareMP3 and Tags keep their values.
        /// </summary>
        public void Clear()
        {
            TotalSize = 0;
            TotalDuplicateSize = 0;
            NumberOfDuplicates = 0;
            ScanReport = "";
            FileTypes = "";

            Files.Clear();
        }

        public void AddFolder(String DirectoryName) //Walk folder tree
        {
            try
            {
                // A folder's own files are added before its subfolders are walked; a folder that
                // can't be read is passed over without notice.
                String[] files = Directory.GetFiles(DirectoryName);
                ListFile NewFile;
                foreach (String file in files)
                {
                    NewFile = new ListFile(file);
                    Files.Add(NewFile);
                    TotalSize += NewFile.FileSize;
                }
            }
            catch (Exception)
            {
            }

            try
            {
                String[] dirs = Directory.GetDirectories(DirectoryName);
                foreach (String dir in dirs)
                {
                    AddFolder(dir);
                }
            }
            catch (Exception)
            {
            }
        }

        public void AddFile(String BestandsNaam)
        {
            ListFile NewFile = new ListFile(BestandsNaam);
            Files.Add(NewFile);
            TotalSize += NewFile.FileSize;
        }

        /// <summary>
        /// The streams are closed even when a read throws.
        /// </summary>
        private Boolean FileCompare(String file1, String file2)
        {
            // The same path counts as identical without opening the file.
            if (file1 == file2) return true;
            int file1byte;
            int file2byte;
            using (FileStream fs1 = new FileStream(file1, FileMode.Open, FileAccess.Read))
            using (FileStream fs2 = new FileStream(file2, FileMode.Open, FileAccess.Read))
            {
                if (fs1.Length != fs2.Length)
                {
                    return false;
                }

                long counter = 0;
                long filesize = CompareRange;
                // Reads both streams in step until a byte differs, CompareRange bytes have been
                // read, or the end (-1) is reached. For two empty files, the first read gives -1
                // on both.
                do
                {
                    file1byte = fs1.ReadByte();
                    file2byte = fs2.ReadByte();
                    counter++;
                }
                while (file1byte == file2byte & counter < filesize & file1byte != -1);
            }

            // The last pair read decides: a mismatch stops the loop with unequal values, while
            // reaching the end or the range limit leaves them equal.
            return ((file1byte - file2byte) == 0);
        }

        private Boolean CompareMP3Files(String file1, String file2)
        {
            // Starts as equal, so the files match unless an enabled tag differs.
            Boolean Gelijk = true;
            try
            {
                UltraID3 ID3A = new UltraID3();
                ID3A.Read(file1);
                String c1 = ID3A.Artist.Trim().ToLower();
                String c2 = ID3A.Title.Trim().ToLower();
                String c3 = ID3A.Album.Trim().ToLower();
                String c4 = ID3A.Year.ToString().Trim().ToLower();
                String c5 = ID3A.TrackNum.ToString().Trim().ToLower();
                UltraID3 ID3B = new UltraID3();
                ID3B.Read(file2);
                String c6 = ID3B.Artist.Trim().ToLower();
                String c7 = ID3B.Title.Trim().ToLower();
                String c8 = ID3B.Album.Trim().ToLower();
                String c9 = ID3B.Year.ToString().Trim().ToLower();
                String c10 = ID3B.TrackNum.ToString().Trim().ToLower();
                // A tag counts against a match only when both files have it non-empty, so a tag
                // missing on either side is treated as agreeing.
                if (Tags.Artist == true)
                {
                    if (c1.Length > 0 & c6.Length > 0 & c1 != c6) Gelijk = false;
                }
                if (Tags.Title == true)
                {
                    if (c2.Length > 0 & c7.Length > 0 & c2 != c7) Gelijk = false;
                }
                if (Tags.Album == true)
                {
                    if (c3.Length > 0 & c8.Length > 0 & c3 != c8) Gelijk = false;
                }
                if (Tags.Year == true)
                {
                    if (c4.Length > 0 & c9.Length > 0 & c4 != c9) Gelijk = false;
                }
                if (Tags.Track == true)
                {
                    if (c5.Length > 0 & c10.Length > 0 & c5 != c10) Gelijk = false;
                }
            }
            catch (Exception)
            {
                // If either file's tags can't be read, the byte comparison decides instead.
                Gelijk = FileCompare(file1, file2);
            }
            return Gelijk;
        }

        public bool ContainsDuplicate(String BestandsNaam)
        {
            // Searches every group's Duplicates list, so each call costs time in proportion to all
            // duplicates found so far.
            foreach (ListFile file in Files)
            {
                foreach (DuplicateFile df in file.Duplicates)
                {
                    if (df.FileName == BestandsNaam) return true;
                }
            }
            return false;
        }

        public void ScanForDuplicates()
        {
            Cancelled = false;
            AccessDenied = false;
            IsBusy = true;
            Progress = 0;
            NumberOfDuplicates = 0;
            TotalDuplicateSize = 0;
            Message = "Finding duplicates ...";
            DateTime TimeStart = DateTime.Now;
            double percentage = 0;
            double pctvalue = 0;
            // Counted before filtering, so the report's file total includes filtered-out files.
            double Itotalfiles = Convert.ToDouble(Files.Count);

            //Remove not applicable files
            if (FileTypes.Trim().Length > 0)
            {
                Message = "Filtering file extensions ...";
                FilterFileTypes();
                Message = "Finding duplicates ...";
            }

            //Check Files to Files
            foreach (ListFile fromfile in Files)
            {
                if (Cancelled == true) break;
                if (fromfile.Removed == false)
                {
                    if (ContainsDuplicate(fromfile.FileName) == true)
                    {
                        fromfile.Removed = true;
                    }
                    else
                    {
                        foreach (ListFile tofile in Files)
                        {
                            if (Cancelled == true) break;
                            // Skipping Removed files keeps each file in at most one group, and the
                            // path check stops a file from matching itself.
                            if (tofile.Removed == false && fromfile.FileName != tofile.FileName)
                            {
                                // Size equality is required in MP3 mode too, so tag-identical
                                // files of different sizes are never paired.
                                if (fromfile.FileSize == tofile.FileSize)
                                {
                                    try
                                    {
                                        if (CompareMP3 == true)
                                        {
                                            if (CompareMP3Files(fromfile.FileName, tofile.FileName) == true)
                                            {
                                                DuplicateFile dup = new DuplicateFile(tofile.FileName);
                                                fromfile.Duplicates.Add(dup);
                                                tofile.Removed = true;
                                                TotalDuplicateSize += dup.FileSize;
                                                NumberOfDuplicates++;
                                            }
                                        }
                                        else
                                        {
                                            if (FileCompare(fromfile.FileName, tofile.FileName) == true)
                                            {
                                                DuplicateFile dup = new DuplicateFile(tofile.FileName);
                                                fromfile.Duplicates.Add(dup);
                                                tofile.Removed = true;
                                                TotalDuplicateSize += dup.FileSize;
                                                NumberOfDuplicates++;
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // A read failure in either comparison marks AccessDenied,
                                        // and the pair is treated as different.
                                        AccessDenied = true;
                                    }
                                }
                            }
                        }
                    }
                }
                pctvalue++;
                // Message shows two decimals and Progress a whole number: for 3 of 8 files this is
                // 37.5 %, and Math.Round's round-half-to-even gives 38.
                percentage = Math.Round((pctvalue / Itotalfiles) * 100, 2);
                Message = "Finding duplicates ... " + percentage.ToString() + " %";
                percentage = Math.Round(percentage, 0);
                Progress = Convert.ToInt32(percentage);
            }

            //Sorting files
            Message = "Sorting results ...";

            //Remove cleaned files
            List<ListFile> RemList = new List<ListFile>();
            // Removals are collected first because removing from Files inside its own foreach
            // would throw. Removed and unmatched files are dropped, leaving one head per group; a
            // cancelled scan stops this loop early as well.
            foreach (ListFile file in Files)
            {
                if (Cancelled == true) break;
                if (file.Removed == true)
                {
                    RemList.Add(file);
                }
                else if (file.Duplicates.Count == 0)
                {
                    RemList.Add(file);
                }
            }
            foreach (ListFile file in RemList)
            {
                Files.Remove(file);
            }

            //Keep oldest files, create originele list
            if (Cancelled == false)
            {
                Message = "Finding original files ...";
                pctvalue = 0;
                double Iaantallen = Convert.ToDouble(Files.Count);
                foreach (ListFile file in Files)
                {
                    // A foreach variable can't be passed by ref, so it is copied into a local
                    // first.
                    ListFile lfile = file;
                    KeepOldest(ref lfile);
                    pctvalue++;
                    percentage = Math.Round((pctvalue / Iaantallen) * 100, 0);
                    Progress = Convert.ToInt32(percentage);
                }
            }

            // Uses ListFile's own comparison, and runs even after cancellation.
            Files.Sort();
            DateTime TimeStop = DateTime.Now;

            TimeSpan t = TimeStop - TimeStart;
            ScanReport = "Scan time: " + Functions.TimeSpanToString(t) + "\n\n";
            ScanReport += "Total number of files scanned: " + Itotalfiles.ToString() + "\n";
            ScanReport += "Total size scanned: " + Functions.DoubleToFileSizeString(TotalSize) + "\n\n";
            ScanReport += "Total number of duplicates found: " + NumberOfDuplicates.ToString() + "\n";
            ScanReport += "Total size of duplicate files: " + Functions.DoubleToFileSizeString(TotalDuplicateSize);

            IsBusy = false;
            Progress = 0;
            Message = "";
        }

        public void FilterFileTypes()
        {
            String sFt = FileTypes;
            // Trim also strips the '\r' of Windows line endings. Entries are lowercased and
            // compared with ListFile.Extension exactly, so they must be written in that property's
            // form.
            String[] temp = sFt.Split(new Char[] { '\n' });
            List<String> activeFt = new List<String>();
            foreach (String ft in temp)
            {
                if (ft.Trim().Length > 0)
                {
                    activeFt.Add(ft.ToLower().Trim());
                }
            }

            foreach (ListFile file in Files)
            {
                // Files are marked rather than removed, which keeps the list intact while it is
                // enumerated; the scan skips Removed files.
                if (!activeFt.Contains(file.Extension))
                {
                    file.Removed = true;
                }
            }
        }

        private void KeepOldest(ref ListFile lfile)
        {
            // The group head is added as a DuplicateFile too, so the list holds every copy,
            // including the first.
            DuplicateFile oldest = new DuplicateFile(lfile.FileName);
            lfile.Duplicates.Add(oldest);

            foreach (DuplicateFile dup in lfile.Duplicates)
            {
                // Strict < keeps the head when creation times tie.
                if (dup.DateCreated < oldest.DateCreated)
                {
                    oldest = dup;
                }
            }

            foreach (DuplicateFile dup in lfile.Duplicates)
            {
                // Only the oldest copy is left unchecked, so deleting or moving the checked
                // entries leaves one copy per group in place.
                if (dup.FileName == oldest.FileName)
                {
                    dup.Checked = false;
                }
                else
                {
                    dup.Checked = true;
                }
            }
            // Sorted by DuplicateFile's own comparison after the check flags are set.
            lfile.Duplicates.Sort();
        }

        public void DeleteDuplicates()
        {
            Cancelled = false;
            IsBusy = true;
            Message = "Deleting files ...";
            this.Progress = 0;
            double pctvalue = 0;
            double Ipctvalue = 0;
            double Iaantal = Convert.ToDouble(Files.Count);
            foreach (ListFile file in Files)
            {
                if (Cancelled == true) break;
                foreach (DuplicateFile file2 in file.Duplicates)
                {
                    if (Cancelled == true) break;
                    // Every checked entry is deleted, and a failed delete is ignored; the Files
                    // and Duplicates lists are not updated afterwards.
                    if (file2.Checked == true)
                    {
                        try
                        {
                            File.Delete(file2.FileName);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                pctvalue++;
                // Progress advances once per group, not once per file deleted.
                Ipctvalue = (pctvalue / Iaantal) * 100;
                Ipctvalue = Math.Round(Ipctvalue, 0);
                this.Progress = Convert.ToInt32(Ipctvalue);
            }
            this.Progress = 0;
            Message = "";
            IsBusy = false;
        }
        public void MoveDuplicates(String NewFolder)
        {
            Cancelled=false;
            IsBusy = true;
            Message = "Deleting files ...";
            this.Progress = 0;
            double pctvalue = 0;
            double Ipctvalue = 0;
            double Iaantal = Convert.ToDouble(Files.Count);
            String path=NewFolder.Trim();
            // A trailing backslash is ensured so the short file name can be appended directly.
            if (!path.EndsWith("\\")) path += "\\";
            foreach (ListFile file in Files)
            {
                if (Cancelled == true) break;
                foreach (DuplicateFile file2 in file.Duplicates)
                {
                    if (Cancelled == true) break;
                    if (file2.Checked == true)
                    {
                        try
                        {
                            int i=0;
                            String FileDest = path + file2.ShortFileName;
                            // A name already taken in the target folder gets a counter prefix:
                            // name.txt, then (1) name.txt, then (2) name.txt, and so on.
                            while (File.Exists(FileDest))
                            {
                                i++;
                                FileDest = path + "(" + i.ToString() + ") " + file2.ShortFileName;
                            }
                            // A failed move is ignored, and the loop continues with the next
                            // checked entry.
                            File.Move(file2.FileName, FileDest);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                pctvalue++;
                Ipctvalue = (pctvalue / Iaantal) * 100;
                Ipctvalue = Math.Round(Ipctvalue, 0);
                this.Progress = Convert.ToInt32(Ipctvalue);
            }
            this.Progress = 0;
            Message = "";
            IsBusy = false;
        }


    }
}
