using System;
using System.Windows.Forms;

namespace CleanupAssistantClasses.DuplicateFinder
{
    /// <summary>
    /// Selects which tags count when comparing two music files. By default Artist and Title count,
    /// and Album, Track and Year do not.
    /// </summary>
    public class CompareTags
    {

        // declare members
        public Boolean Artist = true;

        // declare members
        public Boolean Title = true;

        // declare members
        public Boolean Album = false;

        // declare members
        public Boolean Track = false;

        // declare members
        public Boolean Year = false;

        // method members
        public void CopyFrom(CompareTags otherTags)
        {
            // access member
            Artist = otherTags.Artist;
            // access member
            Title = otherTags.Title;
            // access member
            Album = otherTags.Album;
            // access member
            Track = otherTags.Track;
            // access member
            Year = otherTags.Year;
        }

    }
}
