/*
 * Adds every folder below a starting folder that holds no files and no subfolders to the list
 * itself, recursing only into folders that are not empty. A folder whose file or subfolder listing
 * fails counts as non-empty, and its subfolders are still searched when they could be listed.
 * Nothing clears the list, so results accumulate across calls.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CleanupAssistantClasses.FolderClasses
{
    public class EmptyFolderList : List<string>
    {
        public void FindEmptyFolders(string ParentFolder)
        {
            int Files = 0;
            string[] files = null;
            string[] folders = null;
            try
            {
                files = Directory.GetFiles(ParentFolder);
                Files += files.Length;
            }
            catch (Exception)
            {
                // a folder that can't be listed is not taken for empty
                Files++;
            }
            try
            {
                folders = Directory.GetDirectories(ParentFolder);
                Files += folders.Length;
            }
            catch (Exception)
            {
                Files++;
            }
            // is deze folder leeg?
            if (Files == 0)
            {
                // A folder holding only empty subfolders is not listed itself; only those
                // innermost empty folders are.
                this.Add(ParentFolder);
            }
            else // nee, verder mappen naar beneden
            {
                if (folders != null)
                {
                    foreach (string subdir in folders)
                    {
                        FindEmptyFolders(subdir);
                    }
                }
            }

        }
    }
}
