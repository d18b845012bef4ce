/*
 * Renames files in a set of folders by applying text replacements to their names in turn.
 * RenameFiles lowercases FileExtensions and lists each folder's files, recursively when
 * IncludeSubFolders is set. It keeps files whose extension is listed, or every file when the list
 * is empty, and runs each ReplaceObject on the current name, moving the file whenever a
 * replacement changes it. Progress advances once per folder, and Cancelled stops the loops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CleanupAssistantClasses.Common;

namespace CleanupAssistantClasses.FileManagement
{
    public class FileRenameObject
    {
        public class ReplaceObject
        {
            /// <summary>
            /// 1 acts on the name without extension, 2 on the extension without its dot, and 3 on
            /// the whole file name.
            /// </summary>
            public int SearchType = 1;
            public String SourceTxt="";
            public String ReplaceTxt = "";

            public ReplaceObject(int Type, String Source, String Replace)
            {
                    SearchType = Type;
                SourceTxt = Source;
                ReplaceTxt = Replace;
            }


        }

        public List<String> SearchFolders = new List<String>();
        public Boolean IncludeSubFolders = true;
        /// <summary>
        /// Entries are compared lowercased and without a dot, so "jpg" matches but ".jpg" never
        /// does.
        /// </summary>
        public List<String> FileExtensions = new List<String>();
        public List<ReplaceObject> Replacers = new List<ReplaceObject>();

        public Boolean Cancelled=false;
        public Boolean IsBusy = false;
        public int Progress=0;
        /// <summary>
        /// Counts moves, so a file changed by two replacers counts twice.
        /// </summary>
        public int FilesRenamed = 0;

        public FileRenameObject()
        {
            SearchFolders.Clear();
            FileExtensions.Clear();
            Replacers.Clear();
        }

        public void RenameFiles()
        {
            Cancelled = false;
            Progress = 0;
            int i = 0;
            LowerExtensions();
            FilesRenamed = 0;
            IsBusy = true;
            String[] files;

            //Loop through folders
            foreach (String folder in SearchFolders)
            {
                if (Cancelled == true) break;
                //Loop through source files
                if (IncludeSubFolders == true)
                {
                    // A subfolder that can't be read is passed over.
                    files = Functions.GetFiles(folder, "*.*", SearchOption.AllDirectories);
                }
                else
                {
                    // This call is outside the try below, so when subfolders are not included, a
                    // missing or unreadable folder ends RenameFiles with an exception.
                    files = Directory.GetFiles(folder, "*.*", SearchOption.TopDirectoryOnly);
                }
                // The list is taken before any rename, so renamed files are not picked up again.
                foreach (String sourcefile in files)
                {
                    if (Cancelled == true) break;
                    try
                    {
                        String newfilename = sourcefile;
                        FileInfo f = new FileInfo(sourcefile);
                        String sExt = f.Extension.Replace(".", "").Trim().ToLower();
                        if (FileExtensions.Contains(sExt) | FileExtensions.Count == 0)
                        {
                            //Loop through Replacers
                            foreach (ReplaceObject rep in Replacers)
                            {
                                // Each replacer starts from the name left by the previous one.
                                FileInfo fNew = new FileInfo(newfilename);
                                String sFullFilename = fNew.Name;
                                String sDir = fNew.DirectoryName;
                                // The extension is rebuilt lowercased, so a type 1 replacement of
                                // "Photo" by "Pic" turns Photo.JPG into Pic.jpg.
                                String sExtension = fNew.Extension.Replace(".", "").Trim().ToLower();
                                String sFilename = Path.GetFileNameWithoutExtension(fNew.Name).Trim();
                                String sSource = "";
                                switch (rep.SearchType)
                                {
                                    case 1: //Filename
                                        sSource = sFilename;
                                        break;
                                    case 2: //Extension
                                        sSource = sExtension;
                                        break;
                                    case 3: //Filename + Extension
                                        sSource = sFullFilename;
                                        break;
                                }
                                // Replace is case-sensitive, and an empty SourceTxt makes it
                                // throw. A SearchType outside 1 to 3 leaves sSource empty, so the
                                // move below fails. Either way, the catch leaves the file with
                                // whatever renames were already done.
                                sSource = sSource.Replace(rep.SourceTxt, rep.ReplaceTxt);
                                switch (rep.SearchType)
                                {
                                    case 1: //Filename
                                        // A file with no extension gets no trailing dot.
                                        sSource = sDir + "\\" + sSource + (sExtension.Length > 0 ? "." + sExtension : "");
                                        break;
                                    case 2: //Extension
                                        sSource = sDir + "\\" + sFilename + (sSource.Length > 0 ? "." + sSource : "");
                                        break;
                                    case 3: //Filename + Extension
                                        sSource = sDir + "\\" + sSource;
                                        break;
                                }
                                // Only an actual change triggers a move. File.Move throws if the
                                // target name already exists, which also skips this file's
                                // remaining replacers.
                                if (sDir + "\\" + sFullFilename != sSource)
                                {
                                    File.Move(newfilename, sSource);
                                    newfilename = sSource;
                                    FilesRenamed++;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                i++;
                // For 2 of 3 folders, 66.67 rounds to 67.
                Progress = Convert.ToInt32(Math.Round(((double)i / (double)SearchFolders.Count) * 100, 0));
            }
            IsBusy = false;
            Progress = 0;
        }

        public void LowerExtensions()
        {
            if (FileExtensions.Count > 0)
            {
                for (int i = 0; i < FileExtensions.Count; i++)
                {
                    FileExtensions[i] = FileExtensions[i].ToLower().Trim();
                }
            }
        }

    }

}
