/*
 * Holds a file's name, size, size text and a deleted flag.
 */
namespace CleanupAssistantClasses.Cleaner
{
    public class CleanerFile
    {
        public string Name = "";
        public long Size;
        public string NiceSize = "";
        public bool Deleted = false;
    }
}
