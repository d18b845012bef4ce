/*
 * Plain data for one startup entry: name and command text, root key and subkey path, and whether
 * it came from the registry, which is true by default.
 */
using System.Windows.Forms;
using Microsoft.Win32;

namespace CleanupAssistantClasses.StartupItems
{
    public class StartupItem
    {

        public StartupItem() { }

        public StartupItem(string InName, string InValue)
        {
            this.Name = InName;
            this.Value = InValue;
        }

        public RegistryKey TopKey = null;

        public string Name = "";

        public string Value = "";

        public string SubKey = "";

        public bool ExistsInRegistry = true;

    }
}
