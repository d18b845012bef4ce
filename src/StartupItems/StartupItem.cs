using System.Windows.Forms;
using Microsoft.Win32;

namespace CleanupAssistantClasses.StartupItems
{
    /// <summary>
    /// One value under a Run key. TopKey and SubKey locate it, and ExistsInRegistry is false for
    /// entries read back from the backup file.
    /// </summary>
    public class StartupItem
    {

        // method members
        public StartupItem() { }

        // method members
        public StartupItem(string InName, string InValue)
        {
            this.Name = InName;
            this.Value = InValue;
        }

        // declare members
        public RegistryKey TopKey = null;

        // declare members
        public string Name = "";

        // declare members
        public string Value = "";

        // declare members
        public string SubKey = "";

        // declare members
        public bool ExistsInRegistry = true;

    }
}
