/*
 * Builds a list of AppItem entries from every subkey of one uninstall registry key, skipping
 * repeats.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace CleanupAssistantClasses.InstalledApps
{
    public class AppItemsList : List<AppItem>
    {
        /// <summary>
        /// Pass false for ClearList to gather several roots into one list. Matching on both Name
        /// and UninstallString means two entries with the same name but different uninstallers are
        /// both kept.
        /// </summary>
        public void FillFromTopRegKey(RegistryKey UKey, bool ClearList)
        {
            if (ClearList)
            {
                Clear();
            }
            foreach (string SubKeyName in UKey.GetSubKeyNames())
            {
                using (RegistryKey AppItem = UKey.OpenSubKey(SubKeyName))
                {
                    AppItem I = new AppItem(AppItem);
                    // The same application can be listed under more than one root.
                    if (!this.Exists(Item => Item.Name == I.Name && Item.UninstallString == I.UninstallString))
                    {
                        Add(I);
                    }
                }
            }
        }
    }
}
