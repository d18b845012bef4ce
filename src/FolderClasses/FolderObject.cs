/*
 * Holds a folder's path, its name and the total size of all files beneath it, formatted for
 * display, and orders folders largest first.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CleanupAssistantClasses.Common;

namespace CleanupAssistantClasses.FolderClasses
{
    public class FolderObject : IComparable<FolderObject>
    {
        public String FullPath = "";
        public String Name = "";
        public Double Size = 0;
        public String SizeStr = "";

        public FolderObject()
        {
        }

        public FolderObject(String folder)
        {
            FullPath = folder;
        }

        public void SetFolder(String folder)
        {
            try
            {
                // FullPath is set before anything can fail; fields after a failing step keep their
                // previous values.
                FullPath = folder;
                DirectoryInfo dir = new DirectoryInfo(folder);
                Name = dir.Name;
                Size = GetFolderSize(folder);
                SizeStr = Functions.DoubleToFileSizeStringWin(Size);
            }
            catch (Exception)
            {
            }
        }

        private Double GetFolderSize(string INDir)
        {
            Double Size = 0;
            try
            {
                // If any subfolder can't be listed, the whole call throws and the size stays 0; a
                // file that fails inside the loop leaves the sum of the files before it.
                String[] Files = Directory.GetFiles(INDir, "*.*", SearchOption.AllDirectories);
                FileInfo f_info;
                foreach (String Filename in Files)
                {
                    f_info = new FileInfo(Filename);
                    Size += f_info.Length;
                }
            }
            catch (Exception)
            {
            }
            return Size;
        }

        public int CompareTo(FolderObject other)
        {
            // Negated so Sort puts larger folders first: sizes 5 and 20 sort as 20, then 5.
            return -Size.CompareTo(other.Size);
        }

    }

}
