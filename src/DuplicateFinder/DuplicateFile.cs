/*
 * Holds one file's path, name, length and creation time for duplicate listings, and orders files
 * by creation time.
 */
using System;
using System.IO;

namespace CleanupAssistantClasses.DuplicateFinder
{
    public class DuplicateFile : IComparable<DuplicateFile>
    {
        public double FileSize = 0.0;
        public string FileName = "";
        public string ShortFileName = "";
        public DateTime DateCreated = DateTime.Now;
        public bool Checked = false;        

        public DuplicateFile()
        {
        }

        /// <summary>
        /// Reads the file's metadata once; for a missing file, FileInfo.Length throws.
        /// </summary>
        public DuplicateFile(string FullFileName)
        {
            FileInfo FI = new FileInfo(FullFileName);
            this.FileName = FullFileName;
            this.ShortFileName = FI.Name;
            this.FileSize = FI.Length;
            this.DateCreated = FI.CreationTime;
            FI = null;
        }
        
        /// <summary>
        /// Compares creation times in ascending order, so sorting puts the oldest file first.
        /// </summary>
        public int CompareTo(DuplicateFile other)
        {
            int Result;
            Result = DateCreated.CompareTo(other.DateCreated);
            return Result;
        }
    }
}
