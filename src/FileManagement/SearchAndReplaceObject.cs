/*
 * Counts or replaces text in files found under a set of folders. SearchAndReplace lists all files
 * first and keeps those whose extension is in FileExtensions, or every file when that list is
 * empty. It runs each ReplaceJob on each kept file: FindText only counts matches, while
 * ReplaceText also rewrites the file. Both read through ReadText, whose chosen encoding is reused
 * for writing. Progress, Message and IsBusy change during the run, setting Cancelled stops it
 * before the next file, and Results gets one entry per file with any message.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using System.Text.RegularExpressions;
using CleanupAssistantClasses.Common;

namespace CleanupAssistantClasses.FileManagement
{
    public class SearchAndReplaceObject
    {
        /// <summary>
        /// FindOnly is not set by the constructor and stays false, so a job replaces unless the
        /// caller sets it.
        /// </summary>
        public class ReplaceJob
        {
            public string SourceTxt = "";
            public string ReplaceTxt = "";
            public bool CaseSensitive = false;
            public bool FindOnly = false;
            public ReplaceJob(string Source, string Replace, bool CaseSens)
            {
                this.CaseSensitive = CaseSens;
                this.SourceTxt = Source;
                this.ReplaceTxt = Replace;
            }
        }
        public class JobResult
        {
            public string Filename = "";
            public string Message = "";
            public JobResult()
            {
            }
        }
        public bool Cancelled = false;
        public bool IsBusy = false;
        public int Progress = 0;
        public List<string> SearchFolders = new List<string>();
        public bool IncludeSubFolders = true;
        public List<string> FileExtensions = new List<string>();
        public List<ReplaceJob> Jobs = new List<ReplaceJob>();
        public List<JobResult> Results = new List<JobResult>();
        public string Message = "";

        public SearchAndReplaceObject()
        {
            this.SearchFolders.Clear();
            this.FileExtensions.Clear();
            this.Jobs.Clear();
            this.Results.Clear();
        }

        /// <summary>
        /// The full file list is built before any file is touched, so Progress is the share of
        /// listed files visited: with 200 files, the 50th gives 25. Filtered-out files still count
        /// in FilesDone. An unreadable search folder throws out of the method with IsBusy still
        /// true.
        /// </summary>
        public void SearchAndReplace()
        {
            this.Results.Clear();
            this.Cancelled = false;
            this.IsBusy = true;
            this.Progress = 0;
            this.Message = "";
            this.LowerExtensions();
            // Lijst met te bezoeken bestanden samenstellen
            List<string> FolderFiles = new List<string>();
            foreach (string Folder in this.SearchFolders)
            {
                string[] TmpFiles = null;
                if(this.IncludeSubFolders)
                {
                    // The guarded recursive lister skips unreadable subfolders; the top-level-only
                    // branch calls Directory.GetFiles directly.
                    TmpFiles = Functions.GetFiles(Folder, "*.*", SearchOption.AllDirectories);
                }
                else
                {
                    TmpFiles = System.IO.Directory.GetFiles(Folder, "*.*", SearchOption.TopDirectoryOnly);
                }
                foreach(string Bestand in TmpFiles)
                {
                    FolderFiles.Add(Bestand);
                }
            }
            // bestanden overlopen en fouten opsporen
            int FilesDone = 0;
            foreach (string Bestand in FolderFiles)
            {
                if (this.Cancelled)
                {
                    break;
                }
                this.Message = "Scanning " + Bestand;
                FilesDone++;
                FileInfo Fileinfo = new FileInfo(Bestand);
                string FileExtension = Fileinfo.Extension.Replace(".", "").Trim().ToLower();
                // The file extension is compared without its dot and in lower case, so entries in
                // FileExtensions must also be given without a dot.
                if (this.FileExtensions.Contains(FileExtension) | this.FileExtensions.Count == 0)
                {
                    JobResult JResult = new JobResult();
                    JResult.Filename = Bestand;
                    JResult.Message = "";
                    // Each job reads the file anew, so a later job sees what an earlier replace
                    // wrote.
                    foreach (ReplaceJob Job in this.Jobs)
                    {
                        if (Job.FindOnly)
                        {
                            this.FindText(Bestand, Job, ref JResult);
                        }
                        else
                        {
                            this.ReplaceText(Bestand, Job, ref JResult);
                        }
                    }
                    if (JResult.Message.Length > 0)
                    {
                        this.Results.Add(JResult);
                    }
                    this.Progress = Convert.ToInt32(Math.Round(((double)FilesDone / (double)FolderFiles.Count) * 100.0, 0));
                }
            }
            this.Progress = 0;
            this.IsBusy = false;
            this.Message = "";
        }

        /// <summary>
        /// Each search resumes just past the previous match, so matches are non-overlapping: 'aa'
        /// in 'aaaa' counts 2. An empty term counts nothing. Errors are added to the file's message
        /// instead of thrown.
        /// </summary>
        private void FindText(string Bestand, ReplaceJob Job, ref JobResult result)
        {
            try
            {
                System.Text.Encoding Codering;
                string tekst = this.ReadText(Bestand, out Codering);


                System.StringComparison Comparer = StringComparison.CurrentCultureIgnoreCase;
                if(Job.CaseSensitive)
                {
                    Comparer = StringComparison.CurrentCulture;
                }
                int Teller = 0;
                int index = 0;
                while (Job.SourceTxt.Length > 0 && (index = tekst.IndexOf(Job.SourceTxt, index, Comparer)) != -1)
                {
                    index += Job.SourceTxt.Length;
                    Teller++;
                }
                if (Teller > 0)
                {
                    result.Message += "Found " + Teller.ToString() + " occurence(s) of the term '" + Job.SourceTxt +
                     "'." + System.Environment.NewLine;
                }
            }
            catch (Exception ex)
            {
                result.Message += "Could not search for the term '" + Job.SourceTxt + "': " + ex.Message + System.Environment.NewLine;
            }
        }

        /// <summary>
        /// Counts matches as FindText does and rewrites the file only when there is at least one.
        /// Case-sensitive jobs use String.Replace. Case-insensitive jobs use an escaped regex with
        /// '$' doubled in the replacement, so it is inserted literally.
        /// </summary>
        private void ReplaceText(string Bestand, ReplaceJob Job, ref JobResult result)
        {
            try
            {
                System.Text.Encoding Codering;
                string tekst = this.ReadText(Bestand, out Codering);


                System.StringComparison Comparer = StringComparison.CurrentCultureIgnoreCase;
                if(Job.CaseSensitive)
                {
                    Comparer = StringComparison.CurrentCulture;
                }
                int Teller = 0;
                int index = 0;
                while (Job.SourceTxt.Length > 0 && (index = tekst.IndexOf(Job.SourceTxt, index, Comparer)) != -1)
                {
                    index += Job.SourceTxt.Length;
                    Teller++;
                }
                if (Teller > 0)
                {
                    if (Job.CaseSensitive)
                    {
                        tekst = tekst.Replace(Job.SourceTxt, Job.ReplaceTxt);
                    }
                    else
                    {
                        tekst = Regex.Replace(tekst, Regex.Escape(Job.SourceTxt), Job.ReplaceTxt.Replace("$", "$$"), RegexOptions.IgnoreCase);
                    }
                    System.IO.File.WriteAllText(Bestand, tekst, Codering);

                    result.Message += "Replaced " + Teller.ToString() + " occurence(s) of the term '" + Job.SourceTxt +
                        "' replaced into '" + Job.ReplaceTxt + "'." + System.Environment.NewLine;
                }
            }
            catch (Exception ex)
            {
                result.Message += "Could not replace the term '" + Job.SourceTxt + "': " + ex.Message + System.Environment.NewLine;
            }
        }

        /// <summary>
        /// Reads a file as UTF-8 or, when it is not valid UTF-8, as Latin-1, which keeps every
        /// byte, so that writing it back with Codering changes only what was replaced.
        /// </summary>
        private string ReadText(string Bestand, out System.Text.Encoding Codering)
        {
            // The decoder is built with throwOnInvalidBytes set, so bytes that are not valid UTF-8
            // raise DecoderFallbackException and lead to the second read.
            try
            {
                Codering = new System.Text.UTF8Encoding(false, true);
                return System.IO.File.ReadAllText(Bestand, Codering);
            }
            catch (System.Text.DecoderFallbackException)
            {
                Codering = System.Text.Encoding.GetEncoding(28591);
                return System.IO.File.ReadAllText(Bestand, Codering);
            }
        }

        /// <summary>
        /// Trims and lowercases the filter entries in place so they compare equal to the extensions
        /// built in SearchAndReplace.
        /// </summary>
        private void LowerExtensions()
        {
            if (this.FileExtensions.Count > 0)
            {
                for (int I = 0; I < this.FileExtensions.Count; I++)
                {
                    this.FileExtensions[I] = this.FileExtensions[I].ToLower().Trim();
                }
            }
        }
    }
}
