/*
 * Collects media folders with their sizes, keeping one entry per path.
 */
using System.Collections.Generic;
using CleanupAssistantClasses.Media.Charting;

namespace CleanupAssistantClasses.Media.Charting
{
    public class MediaFolderList : List<MediaFolder>
    {
        /// <summary>
        /// Adds the size to an entry with the exact, case-sensitive path, or appends a new entry:
        /// C:\M with 5 and then 3 gives one entry of 8.
        /// </summary>
        public void AddFolder(string folderpath, double size)
        {
            bool found = false;

            foreach (MediaFolder Folder in this)
            {
                if (Folder.FolderPath == folderpath)
                {
                    Folder.FolderSize += size;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                this.Add(new MediaFolder(folderpath, size));
            }
        }

    }


}
