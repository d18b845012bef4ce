// Stand-in for System.Management's ManagementObject (WMI), which Mono does not implement: only
// what DriveWiperObject calls, for win32_logicaldisk.deviceid="X:". A drive "X:" is the folder
// named "X:" in the current directory; Get() reads the size and free space of the filesystem
// that holds it.
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObject : ComponentModel.Component
    {
        private readonly string DeviceID;
        private readonly Dictionary<string, object> Properties = new Dictionary<string, object>();

        public ManagementObject(string path)
        {
            int start = path.IndexOf('"') + 1;
            DeviceID = path.Substring(start, path.LastIndexOf('"') - start);
        }

        public object this[string propertyName]
        {
            get { return Properties[propertyName]; }
        }

        public void Get()
        {
            DriveInfo drive = new DriveInfo(Path.GetFullPath(DeviceID));
            Properties["Size"] = (ulong)drive.TotalSize;
            Properties["FreeSpace"] = (ulong)drive.TotalFreeSpace;
        }
    }
}
