using System;
using System.Collections.Generic;
using System.IO;

namespace CleanupAssistantClasses.DuplicateFinder
{
    #region CLASS ListFile
    /// <summary>
    /// A class represent a FileListItem
    /// An FileListItem holds a List of duplicate files
    /// </summary>
    public class ListFile : IComparable<ListFile>
    {
        public double FileSize = 0.0;
        public string FileName = "";
        public string ShortFileName = "";
        public string Extension = "";
        public DateTime DateCreated = DateTime.Now;
        public List<DuplicateFile> Duplicates = new List<DuplicateFile>();
        public bool Removed = false;
        
                
        public ListFile()
        {
        }


        /// <summary>
        /// This ListFile constructor takes a full filename and
        /// calculates the filesize and date created
        /// </summary>
        /// <param name="FullFileName">The FullFileName.ext string</param>
        public ListFile(string FullFileName)
        {
            // Extension is stored lower-case without its dot: "Photo.JPG" gives "jpg", and a name
            // without an extension gives "".
            FileInfo FI = new FileInfo(FullFileName);
            this.FileName = FullFileName;
            this.ShortFileName = FI.Name;
            this.FileSize = FI.Length;
            this.DateCreated = FI.CreationTime;
            this.Extension = FI.Extension.ToLower().Trim();
            // The length check leaves a lone "." as it is rather than reducing it to "".
            if (this.Extension.Length > 1 & this.Extension.StartsWith("."))
            {
                this.Extension = this.Extension.Substring(1);
            }
            FI = null;                        

            this.Duplicates.Clear();
        }

        /// <summary>
        /// Orders by short name with a culture-sensitive comparison, so files with the same name
        /// sort next to each other.
        /// </summary>
        public int CompareTo(ListFile other)
        {
            int Result;
            Result = ShortFileName.CompareTo(other.ShortFileName);
            return Result;
        }
    }
    #endregion
}
