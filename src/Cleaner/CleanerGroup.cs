/*
 * Groups a named list of cleaner items and sums their sizes. GetTotalSize adds up each item's own
 * total, and GetTotalSizeNice formats that sum for display through
 * Functions.DoubleToFileSizeString.
 */
using System.Collections.Generic;
using CleanupAssistantClasses.Common;

namespace CleanupAssistantClasses.Cleaner
{
    public class CleanerGroup
    {
        public string Name = "";
        public string GroupID = "";
        public List<CleanerItem> Items = new List<CleanerItem>();
        
        public CleanerGroup()
        {
        }

        /// <summary>
        /// Returns 0 when Items is empty.
        /// </summary>
        public double GetTotalSize()
        {
            double Total = 0;
            foreach (CleanerItem Item in this.Items)
            {
                Total += Item.GetTotalSize();
            }
            return Total;
        }

        public string GetTotalSizeNice()
        {
            return Functions.DoubleToFileSizeString(this.GetTotalSize());
        }

    }
}
