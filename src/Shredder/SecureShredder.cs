/*
 * Overwrites a file's contents in place through a Win32 write-through handle, renames the file to
 * random letters and then deletes it. ShredFile drives the passes. OpenBestand and SluitBestand
 * share the _openHandle field, opening a CreateFile handle wrapped in a FileStream and closing it
 * afterwards. RenameFileRandom returns the new path, so each rename works on the result of the
 * previous one. ShredFile returns 1, 2 or 3 as listed in Int_Shredcodes.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace CleanupAssistantClasses.Shredder
{
    public class SecureShredder
    {

        /// <summary>
        /// These values match the Win32 access, share, disposition and flag constants that
        /// CreateFile takes.
        /// </summary>
        [Flags]
        private enum Int_FileAccess : uint
        {
            GENERIC_READ = 0x80000000,
            GENERIC_WRITE = 0x40000000,
            GENERIC_EXECUTE = 0x20000000,
            GENERIC_ALL = 0x10000000,

        }

        [Flags]
        private enum Int_FileShare : int
        {
            FILE_SHARE_READ = 0x00000001,
            FILE_SHARE_WRITE = 0x00000002,
            FILE_SHARE_DELETE = 0x00000004,
        }

        private enum Int_CreationDisposition : int
        {
            CREATE_NEW = 1,
            CREATE_ALWAYS = 2,
            OPEN_EXISTING = 3,
            OPEN_ALWAYS = 4,
            TRUNCATE_EXISTING = 5,
        }

        private enum Int_FlagsAndAttributes : uint
        {
            FILE_FLAG_WRITE_THROUGH = 0x80000000,
            FILE_FLAG_OVERLAPPED = 0x40000000,
            FILE_FLAG_NO_BUFFERING = 0x20000000,
            FILE_FLAG_RANDOM_ACCESS = 0x10000000,
            FILE_FLAG_SEQUENTIAL_SCAN = 0x08000000,
            FILE_FLAG_DELETE_ON_CLOSE = 0x04000000,
            FILE_FLAG_BACKUP_SEMANTICS = 0x02000000,
            FILE_FLAG_POSIX_SEMANTICS = 0x01000000,
            FILE_FLAG_OPEN_REPARSE_POINT = 0x00200000,
            FILE_FLAG_OPEN_NO_RECALL = 0x00100000,
        }

        private enum Int_Shredcodes : int
        {
            FILE_SHREDDED = 1,      //File was successfully deleted
            FILE_DOES_NOT_EXIST = 2,    //File does not exist
            FILE_ACCES_DENIED = 3,  //File can't be opened
        }

        /// <summary>
        /// CreateFile returns -1 when it fails.
        /// </summary>
        private const int INVALID_HANDLE_VALUE = -1;
        /// <summary>
        /// Zero means no handle is open. OpenBestand sets it and SluitBestand closes and clears it,
        /// so at most one handle is open at a time.
        /// </summary>
        private IntPtr _openHandle = IntPtr.Zero;

        /// <summary>
        /// securityattributes is passed as 0, a null pointer, so the handle gets default security
        /// and cannot be inherited.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "CreateFile")]
        private static extern IntPtr CreateFile(
            string filename,
            [MarshalAs(UnmanagedType.U4)] Int_FileAccess fileaccess,
            [MarshalAs(UnmanagedType.U4)] Int_FileShare fileshare,
            int securityattributes,
            [MarshalAs(UnmanagedType.U4)] Int_CreationDisposition creationdisposition,
            [MarshalAs(UnmanagedType.U4)] Int_FlagsAndAttributes flags,
            IntPtr template);

        [DllImport("Kernel32.dll", EntryPoint = "CloseHandle")]
        private static extern int CloseHandle(IntPtr hobject);

                
        /// <summary>
        /// Function to Shred a file
        /// </summary>
        /// <param name="BestandsNaam">Full path to the file</param>
        /// <param name="Aantal">Number of times the file is overwritten</param>
        /// <returns>Int32</returns>
        public int ShredFile(string BestandsNaam, int Aantal)
        {

            long i;
            
            byte Inhoud;
            long BestandsLengte;
            FileInfo file = new System.IO.FileInfo(BestandsNaam);
            
            var r = new Random();
            
            // One random byte from 0 to 253 is chosen per call and written to every position in
            // every pass.
            Inhoud = (byte)r.Next(254);
            bool Fouten = false;
            
            if (file.Exists)
            {
                BestandsLengte = file.Length;
                // Each pass writes the byte over the whole original length, closes the handle,
                // then reopens and writes the byte once more at the start. With a length of 4 and
                // Aantal 2, that is 2 × (4 + 1) writes. A zero or negative Aantal skips the passes
                // and goes straight to renaming and deletion.
                for (int j = 0; j < Aantal; j++)
                {
                    try
                    {
                        // If OpenBestand returns null, the first write throws; the catch records
                        // the failure and the next pass still runs.
                        using (FileStream fs = this.OpenBestand(BestandsNaam))
                        {
                            for (i = 0; i < BestandsLengte; i++)
                            {
                                fs.WriteByte(Inhoud);
                            }
                            fs.Flush();
                            fs.Close();
                            fs.Dispose();
                            this.SluitBestand();
                            using (FileStream fs2 = this.OpenBestand(BestandsNaam))
                            {
                                fs2.WriteByte(Inhoud);
                                fs2.Flush();
                                fs2.Close();
                                fs2.Dispose();
                                this.SluitBestand();
                            }

                        }
                    }
                    catch (Exception)
                    {
                        Fouten = true;
                    }
                }
                // A file that could not be overwritten keeps its name.
                for (i = 0; i < 3 && !Fouten; i++)
                {
                    BestandsNaam = this.RenameFileRandom(BestandsNaam);
                }
                // Any failed pass yields 3 and leaves the file in place under its original name.
                if (Fouten)
                {
                    return (int)Int_Shredcodes.FILE_ACCES_DENIED;
                }
                else
                {
                    try
                    {
                        // Deletes the renamed file; a failed delete also yields 3.
                        File.Delete(BestandsNaam);
                    }
                    catch (Exception)
                    {
                        return (int)Int_Shredcodes.FILE_ACCES_DENIED;
                    }
                    return (int)Int_Shredcodes.FILE_SHREDDED;
                }
            }
            else
            {
                return (int)Int_Shredcodes.FILE_DOES_NOT_EXIST;
            }

        }

        private FileStream OpenBestand(string BestandsNaam)
        {
            // A handle left from an earlier call is closed first.
            if (!this._openHandle.Equals(IntPtr.Zero) & (this._openHandle.ToInt32() != INVALID_HANDLE_VALUE))
            {
                CloseHandle(this._openHandle);
                this._openHandle = IntPtr.Zero;
            }
            // OPEN_EXISTING never creates a file, and write-through sends each write to the disk
            // instead of leaving it in the cache. Other processes may still read and write the
            // file.
            this._openHandle = CreateFile(BestandsNaam, Int_FileAccess.GENERIC_WRITE, Int_FileShare.FILE_SHARE_READ | Int_FileShare.FILE_SHARE_WRITE, 0, Int_CreationDisposition.OPEN_EXISTING, Int_FlagsAndAttributes.FILE_FLAG_WRITE_THROUGH, IntPtr.Zero);
            if (this._openHandle.ToInt32() == INVALID_HANDLE_VALUE)
            {
                return null;
            }
            else
            {
                // SluitBestand closes the handle, so the FileStream must not close it too.
                return new FileStream(this._openHandle, FileAccess.ReadWrite, false);
            }
        }

        /// <summary>
        /// Closes and clears the handle if one is open, and always returns true.
        /// </summary>
        private bool SluitBestand()
        {
            if (!this._openHandle.Equals(IntPtr.Zero) & (this._openHandle.ToInt32() != INVALID_HANDLE_VALUE))
            {
                CloseHandle(this._openHandle);
                this._openHandle = IntPtr.Zero;
            }
            return true;
        }

        /// <summary>
        /// Builds a name of the same length in the same folder, keeping each dot in place and
        /// replacing every other character with a random capital letter, so report.txt might become
        /// QWERTY.ZKP. If File.Move fails, for example because the name is taken, the old path is
        /// returned so the next step still finds the file.
        /// </summary>
        private string RenameFileRandom(String BestandIn)
        {
            string[] letters = { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z" };
            string NieuwBestandsNaam;
            FileInfo F;
            
            int i;
            string BestandsEindNaam;
            NieuwBestandsNaam = "";
            F = new FileInfo(BestandIn);
            Random rand = new Random();
            BestandsEindNaam = F.Name;
            for (i = 0; i < (BestandsEindNaam.Length); i++)
            {
                if (BestandsEindNaam.Substring(i, 1) == ".")
                {
                    NieuwBestandsNaam = NieuwBestandsNaam + ".";
                }
                else
                {
                    NieuwBestandsNaam = NieuwBestandsNaam + letters[rand.Next(letters.Length)];
                }
            }
            NieuwBestandsNaam = F.DirectoryName + "\\" + NieuwBestandsNaam;
            try
            {
                File.Move(BestandIn, NieuwBestandsNaam);
            }
            catch (System.Exception)
            {
                // the file keeps the name it had
                return BestandIn;
            }
            return NieuwBestandsNaam;
        }
    }
}
