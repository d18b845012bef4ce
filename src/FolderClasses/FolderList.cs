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
        /// Replaces the list contents with the immediate subfolders of ParentFolder, with their
        /// sizes, ordered by FolderObject.CompareTo.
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
                    // SetFolder fills the size, so the sort below orders by real size.
                    fObj = new FolderObject();
                    fObj.SetFolder(folder);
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
