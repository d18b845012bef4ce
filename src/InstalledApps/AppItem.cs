/*
 * Describes one installed application read from an uninstall registry key, works out its size, and
 * can run its uninstall command. FillFromRegKey copies the registry values, then takes the size
 * from EstimatedSize or, failing that, sums the files under InstallLocation. Uninstall splits
 * UninstallString into an executable and arguments, starts it and blocks until it exits. CompareTo
 * orders items largest first.
 */
using System;
using Microsoft.Win32;
using System.IO;
using CleanupAssistantClasses.Common;
using System.Diagnostics;

namespace CleanupAssistantClasses.InstalledApps
{
    public class AppItem : IComparable<AppItem>
    {
        public string Name = "";
        public string Comments = "";
        public string UninstallString = "";
        public double Size = 0.0;
        public string SizeString = "";
        public string InstallLocation = "";
        public string InstallDate = "";
        public string Publisher = "";

        public AppItem()
        {
        }

        public AppItem(RegistryKey AppKey)
        {
            FillFromRegKey(AppKey);
        }

        /// <summary>
        /// An absent value leaves that field's default, so a key without DisplayName gives an empty
        /// Name. Calling this again overwrites only the values that are present.
        /// </summary>
        public void FillFromRegKey(RegistryKey AppKey)
        {
            if (AppKey.GetValue("DisplayName") != null)
            {
                this.Name = AppKey.GetValue("DisplayName").ToString().Trim();
            }
            if (AppKey.GetValue("Comments") != null)
            {
                this.Comments = AppKey.GetValue("Comments").ToString().Trim();
            }
            if (AppKey.GetValue("UninstallString") != null)
            {
                this.UninstallString = AppKey.GetValue("UninstallString").ToString().Trim();
            }
            if (AppKey.GetValue("InstallLocation") != null)
            {
                this.InstallLocation = AppKey.GetValue("InstallLocation").ToString().Trim();
            }
            if (AppKey.GetValue("InstallDate") != null)
            {
                this.InstallDate = AppKey.GetValue("InstallDate").ToString().Trim();
            }
            if (AppKey.GetValue("Publisher") != null)
            {
                this.Publisher = AppKey.GetValue("Publisher").ToString().Trim();
            }
            if (AppKey.GetValue("EstimatedSize") != null)
            {
                // EstimatedSize is in kilobytes.
                this.Size = Convert.ToDouble(AppKey.GetValue("EstimatedSize")) * 1024;
            }
            
            // For example, an EstimatedSize of 2048 gives 2,097,152 bytes. With no positive size
            // and a non-blank InstallLocation, the folder is scanned; if that also yields 0,
            // SizeString stays empty.
            if (this.Size > 0)
            {
                this.SizeString = Functions.DoubleToFileSizeStringWin(this.Size);
            }
            else if (this.InstallLocation.Trim().Length > 0)
            {                
                this.Size = GetDirectorySize(this.InstallLocation);
                if (this.Size > 0)
                {
                    this.SizeString = Functions.DoubleToFileSizeStringWin(this.Size);
                }
            }           
        }

        /// <summary>
        /// Function to count the total size of files in a folder with all subfolders
        /// </summary>
        /// <param name="INDir">The full path to the folder to check</param>
        private double GetDirectorySize(string INDir)
        {
            string[] files;
            double TotalSize = 0;

            try
            {
                // A failure partway through the loop returns the sum gathered so far; a failure in
                // GetFiles returns 0.
                files = Functions.GetFiles(INDir, "*.*", SearchOption.AllDirectories);
                foreach (string file in files)
                {
                    FileInfo FI = new FileInfo(file);
                    TotalSize += FI.Length;
                }
            }
            catch (Exception)
            {
            }
            
            return TotalSize;
        }

        /// <summary>
        /// Returns true for a blank UninstallString, without running anything. Returns false when
        /// no executable can be split out or the process cannot be started; otherwise it returns
        /// true once the process has exited.
        /// </summary>
        public bool Uninstall()
        {
            bool Result = true;

            if (this.UninstallString.Trim().Length > 0)
            {
                string CleanedUp = this.UninstallString.Trim();
                string CleanedUpLower = CleanedUp.ToLower();
                string Extracted = "";
                string Params = "";
                int Position = 0;

                if (CleanedUp.Contains("\""))
                {
                    // A string that is quoted and ends in .exe followed by a quote is taken whole
                    // as the program, with no arguments.
                    if (CleanedUpLower.EndsWith(".exe\""))
                    {
                        Extracted = CleanedUp;
                    }
                    else
                    {
                        Position = CleanedUpLower.IndexOf(".exe");
                        // A position of 0 or -1 (.exe at the very start, or no .exe at all) leaves
                        // Extracted empty, so Uninstall returns false.
                        if (Position > 0)
                        {
                            Extracted = CleanedUp.Substring(0, Position + 5).Trim();
                            Params = CleanedUp.Substring(Position + 6).Trim();
                        }
                    }                    
                }
                else
                {
                    // An unquoted string ending in .exe is taken whole as the program and wrapped
                    // in quotes.
                    if (CleanedUpLower.EndsWith(".exe"))
                    {
                        Extracted = "\"" + CleanedUp + "\"";
                    }
                    else
                    {
                        Position = CleanedUpLower.IndexOf(".exe");
                        if (Position > 0)
                        {
                            Extracted = "\"" + CleanedUp.Substring(0, Position + 4).Trim() + "\"";
                            Params = CleanedUp.Substring(Position + 5).Trim();
                        }
                    }
                }

                if (Extracted.Length > 0)
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.FileName = Extracted;
                    startInfo.Arguments = Params;
                    try
                    {
                        using (Process Prc = Process.Start(startInfo))
                        {
                            // A console uninstaller, or one that has already exited, has no input
                            // to wait for.
                            try
                            {
                                Prc.WaitForInputIdle();
                            }
                            catch (InvalidOperationException)
                            {
                            }
                            // Blocks until the uninstaller exits; an exception from Start or from
                            // either wait yields false.
                            Prc.WaitForExit();
                        }
                    }
                    catch (Exception)
                    {
                        Result = false;
                    }
                }
                else
                {
                    Result = false;
                }
            }

            return Result;
        }

        /// <summary>
        /// Compares the current instance with another object of the same type
        /// </summary>
        public int CompareTo(AppItem other)
        {
            int Result;
            // Negating the comparison sorts by size in descending order, so 20 comes before 10.
            Result = -Size.CompareTo(other.Size);
            return Result;
        }
    }
}
