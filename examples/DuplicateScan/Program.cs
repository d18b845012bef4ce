/*
 * Command-line front end to DuplicateFinder. It requires exactly one argument and scans that
 * folder. It prints the scan report, then each group of equal files, marking the unchecked member
 * as the original and the checked members as duplicates.
 */
using System;
using CleanupAssistantClasses.DuplicateFinder;

namespace DuplicateScan
{
    /// <summary>
    /// Lists the duplicate files under the folder given on the command line.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With no argument or more than one, it prints the usage line to standard error and
            // returns exit code 1.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: DuplicateScan.exe FOLDER");
                return 1;
            }
            DuplicateFinder finder = new DuplicateFinder();
            finder.AddFolder(args[0]);
            finder.ScanForDuplicates();
            Console.WriteLine(finder.ScanReport);
            foreach (ListFile group in finder.Files)
            {
                Console.WriteLine();
                foreach (DuplicateFile file in group.Duplicates)
                {
                    Console.WriteLine((file.Checked ? "  duplicate: " : "original:    ") + file.FileName);
                }
            }
            return 0;
        }
    }
}
