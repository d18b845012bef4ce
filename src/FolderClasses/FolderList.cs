using System;
using System.Collections.Generic;
using System.IO;

namespace CleanupAssistantClasses.FolderClasses
{
    public class FolderList : List<FolderObject>
    {
        public FolderList()
        {
        }

        /// <summary>
        /// Replaces the list contents with the immediate subfolders of ParentFolder, ordered by
        /// FolderObject.CompareTo.
        /// </summary>
        public void GetFolders(string ParentFolder)
        {
            Clear();
            try
            {
                String[] folders = Directory.GetDirectories(ParentFolder);
                FolderObject fObj;
                foreach (String folder in folders)
                {
                    // This constructor sets only FullPath, so Size stays 0 here and the sort below
                    // does not order by real size unless SetFolder has been called.
                    fObj = new FolderObject(folder);
                    Add(fObj);
                }
            }
            catch (Exception)
            {
            }
            // Sort runs even when GetDirectories throws, so an unreadable parent yields an empty
            // list.
            Sort();
        }

    }

}
