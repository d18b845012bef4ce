/*
 * Pairs a folder path with a size and sorts by size, largest first: CompareTo negates the usual
 * comparison, so a 5 MB folder sorts before a 1 MB one.
 */
using System;

namespace CleanupAssistantClasses.Media.Charting
{
    public class MediaFolder : IComparable<MediaFolder>
    {
        public string FolderPath = "";
        public double FolderSize = 0.0;

        public MediaFolder()
        {
        }

        public MediaFolder(string path, double size)
        {
            this.FolderPath = path;
            this.FolderSize = size;
        }

        public int CompareTo(MediaFolder other)
        {
            return -this.FolderSize.CompareTo(other.FolderSize);
        }

    }
}
