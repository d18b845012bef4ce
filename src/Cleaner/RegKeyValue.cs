/*
 * Names one registry value by hive abbreviation, subkey path and value name, and deletes that
 * value on Remove; CleanerItem creates these objects and sets Size.
 */
using System;
using Microsoft.Win32;

namespace CleanupAssistantClasses.Cleaner
{
    public class RegKeyValue
    {
        public String RegKey = "";
        public String SubKey = "";
        public String Value = "";

        public Boolean Exists = false;
        public long Size = 0;

        public RegKeyValue()
        {
        }

        public void Remove()
        {
            RegistryKey MasterKey;
            // Any abbreviation not listed falls back to HKEY_CURRENT_USER.
            switch (RegKey)
            {
                case "HKCR":
                    MasterKey = Registry.ClassesRoot;
                    break;
                case "HKCU":
                    MasterKey = Registry.CurrentUser;
                    break;
                case "HKLM":
                    MasterKey = Registry.LocalMachine;
                    break;
                case "HKUS":
                    MasterKey = Registry.Users;
                    break;
                case "HKCC":
                    MasterKey = Registry.CurrentConfig;
                    break;
                default:
                    MasterKey = Registry.CurrentUser;
                    break;
            }

            try
            {
                // A missing subkey or value makes the open or the delete throw, and the empty
                // catch ignores it; an opened key handle is disposed either way.
                using (RegistryKey ValueKey = MasterKey.OpenSubKey(SubKey, true))
                {
                    ValueKey.DeleteValue(Value);
                }
            }
            catch (Exception)
            {
            }
        }

    }

}
