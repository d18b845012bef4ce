/*
 * Holds five on/off switches named for music tags, with Artist and Title on by default; CopyFrom
 * overwrites all five with another instance's values.
 */
using System;
using System.Windows.Forms;

namespace CleanupAssistantClasses.DuplicateFinder
{
    public class CompareTags
    {

        public Boolean Artist = true;

        public Boolean Title = true;

        public Boolean Album = false;

        public Boolean Track = false;

        public Boolean Year = false;

        public void CopyFrom(CompareTags otherTags)
        {
            Artist = otherTags.Artist;
            Title = otherTags.Title;
            Album = otherTags.Album;
            Track = otherTags.Track;
            Year = otherTags.Year;
        }

    }
}
