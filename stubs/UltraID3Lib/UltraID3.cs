// Stand-in for HundredMilesSoftware.UltraID3Lib.UltraID3 (not served by any registry here).
// Only the members CleanupAssistantClasses calls; the tags are read with TagLibSharp.
namespace HundredMilesSoftware.UltraID3Lib
{
    public class UltraID3
    {
        public string Artist = "";
        public string Title = "";
        public string Album = "";
        // Nullable, so that ToString() gives "" when the tag is missing.
        public short? Year;
        public short? TrackNum;

        public void Read(string fileName)
        {
            using (TagLib.File file = TagLib.File.Create(fileName))
            {
                TagLib.Tag tag = file.Tag;
                Artist = tag.JoinedPerformers ?? "";
                Title = tag.Title ?? "";
                Album = tag.Album ?? "";
                Year = tag.Year > 0 ? (short?)tag.Year : null;
                TrackNum = tag.Track > 0 ? (short?)tag.Track : null;
            }
        }
    }
}
