/*
 * Stateless helpers for text, images, files and command lines, shared by the other classes. The
 * string helpers reshape input: quote doubling, tag and accent removal, space collapsing, casing
 * and truncation. A pair of DES routines turns text into Base64 and back with one fixed key
 * string. The image helpers scale or rotate pictures through System.Drawing. The file helpers list
 * files while skipping unreadable subfolders, shorten long paths, format sizes and durations, and
 * resolve a command line to the program path it runs.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Collections.Generic;

namespace CleanupAssistantClasses.Common
{
    public static class Functions
    {
#region"DLL'S"
        /// <summary>
        /// Shell routine that writes a byte count as a short size string into the supplied buffer;
        /// DoubleToFileSizeStringWin calls it with a 20-character buffer.
        /// </summary>
        [DllImport("Shlwapi.dll", CharSet = CharSet.Auto)]
        public static extern int StrFormatByteSize(
        long fileSize,
        [MarshalAs(UnmanagedType.LPTStr)] StringBuilder buffer,
        int bufferSize);
#endregion

#region"Strip functions"
        /// <summary>
        /// Doubles every single quote first, then deletes the words select, drop and insert in
        /// all-lower or all-upper case, plus semicolons, double dashes and xp_. Removal happens
        /// anywhere in the text, so 'selection' becomes 'ion'.
        /// </summary>
        public static string StripSQL(string StringInput)
        {
            string StringOutput = StringInput;
            StringOutput = StringOutput.Replace("'", "''");
            StringOutput = StringOutput.Replace("select", "");
            StringOutput = StringOutput.Replace("drop", "");
            StringOutput = StringOutput.Replace("insert", "");
            StringOutput = StringOutput.Replace("SELECT", "");
            StringOutput = StringOutput.Replace("DROP", "");
            StringOutput = StringOutput.Replace("INSERT", "");
            StringOutput = StringOutput.Replace(";", "");
            StringOutput = StringOutput.Replace("--", "");
            StringOutput = StringOutput.Replace("xp_", "");
            StringOutput = StringOutput.Replace("xp_cmd", "");
            return StringOutput;
        }

        /// <summary>
        /// Lazily matches from each '&lt;' to the nearest '&gt;', including across newlines, and
        /// drops the match while keeping the text between tags, so '&lt;b&gt;Hi&lt;/b&gt;' becomes
        /// 'Hi'. A lone '&lt;' with no closing '&gt;' stays.
        /// </summary>
        public static string StripHTML(string StringInput)
        {
            string pattern = @"<(.|\n)*?>";
            return Regex.Replace(StringInput, pattern, string.Empty);
        }

        /// <summary>
        /// Form D splits each accented letter into a base letter plus combining marks; dropping the
        /// non-spacing marks then turns 'é' into 'e'. Letters with no decomposition, such as 'ø',
        /// are kept as they are.
        /// </summary>
        public static string StripAccents(string StringInput)
        {
            string stFormD = StringInput.Normalize(NormalizationForm.FormD);
            StringBuilder sb = new StringBuilder();

            for (int ich = 0; ich < stFormD.Length; ich++)
            {
                System.Globalization.UnicodeCategory uc = System.Globalization.CharUnicodeInfo.GetUnicodeCategory(stFormD[ich]);
                if (uc != System.Globalization.UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(stFormD[ich]);
                }
            }
            return (sb.ToString());
        }

        /// <summary>
        /// The Replace is repeated because one pass turns four spaces into two. Only the space
        /// character is collapsed, not tabs or newlines.
        /// </summary>
        public static string OntdubbelSpaties(string StringInput)
        {
            string StringOutput = StringInput.Trim();
            while (StringOutput.Contains("  "))
            {
                StringOutput = StringOutput.Replace("  ", " ");
            }
            return StringOutput;
        }
#endregion

#region "Crypt"
        /// <summary>
        /// Writes the text through a DES encrypting stream into memory and returns the ciphertext
        /// as Base64. The ASCII bytes of the key string serve as both key and IV, so they must be 8
        /// bytes, and equal input always gives equal output.
        /// </summary>
        public static string Encrypt(string StringInput)
        {
            string Sleutel = "CHANGEME";
            byte[] desKey = ASCIIEncoding.ASCII.GetBytes(Sleutel);

            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            MemoryStream ms = new MemoryStream();
            CryptoStream encStream = new CryptoStream(ms, des.CreateEncryptor(desKey, desKey), CryptoStreamMode.Write);
            StreamWriter sw = new StreamWriter(encStream);
            sw.Write(StringInput);
            sw.Flush();
            // FlushFinalBlock writes the padded last block; without it the ciphertext is cut
            // short. The Base64 call is bounded by Length because GetBuffer can be larger than the
            // data written.
            encStream.FlushFinalBlock();
            sw.Flush();
            return Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);
        }

        /// <summary>
        /// Reverses Encrypt with the same key bytes as key and IV. Input that is not Base64, or was
        /// not made with this key, throws to the caller.
        /// </summary>
        public static string Decrypt(string StringInput)
        {
            string Sleutel = "CHANGEME";
            byte[] desKey = ASCIIEncoding.ASCII.GetBytes(Sleutel);

            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            MemoryStream ms = new MemoryStream(Convert.FromBase64String(StringInput));
            CryptoStream decStream = new CryptoStream(ms, des.CreateDecryptor(desKey, desKey), CryptoStreamMode.Read);
            StreamReader sw = new StreamReader(decStream);
            return sw.ReadToEnd();
        }
        #endregion

        /// <summary>
        /// Lowercases and trims the text, then capitalizes the first non-space character and the
        /// first non-space character after each '.', '!' or '?', so 'hELLO. wORLD' becomes 'Hello.
        /// World'. The capital goes to whatever character comes next, so '(a' stays '(a'. Blank
        /// input returns an empty string.
        /// </summary>
        public static string TitleCase(string StringInput)
        {
            if (StringInput.Trim().Length > 0)
            {
                bool firstletters = true;
                string endings = ".!?";
                string text = StringInput.ToLower().Trim();
                string newtext = "";
                for (int i = 0; i < text.Length; i++)
                {

                    string letter = text.Substring(i, 1);
                    if (letter == " ") //if letter is a space
                    {
                        newtext += " ";
                    }

                    else
                    {
                        if (firstletters == true)
                        {
                            newtext += letter.ToUpper();
                            firstletters = false;
                        }
                        else
                        {
                            newtext += letter;
                        }

                        if (endings.Contains(letter))
                        {
                            firstletters = true;
                        }

                    }

                }
                return newtext;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Uppercases each letter that starts a whitespace-separated word and lowercases every
        /// other character, so 'hELLO wORLD' becomes 'Hello World'. A word that starts with a
        /// non-letter stays lowercase ('(abc' is unchanged). Unlike TitleCase, nothing is trimmed.
        /// </summary>
        public static string ProperCase(string StringInput)
        {
            StringBuilder sb = new StringBuilder();
            bool ws = true;
            foreach (char c in StringInput)
            {
                char d = c;
                if (char.IsWhiteSpace(d))
                {
                    ws = true;
                }
                else
                {
                    if (char.IsLetter(d) && ws != false)
                    {
                        d = char.ToUpper(d);
                    }
                    else
                    {
                        d = char.ToLower(d);
                    }
                    ws = false;
                }
                sb.Append(d);
            }
            return sb.ToString();
        }

        public static string GeneratePassword(int Lengte)
        {
            return RandomPassword.Generate(Lengte);
        }

        public static string GeneratePassword(int Min_Lengte, int Max_Lengte)
        {
            return RandomPassword.Generate(Min_Lengte, Max_Lengte);
        }

        /// <summary>
        /// Trims, cuts to MaxLength when it is positive, cuts again before the last
        /// LastOccuringPattern (a match at position 0 is ignored), then appends TrailPattern if it
        /// is not blank. 'the quick brown fox' with 12, ' ' and '...' gives 'the quick br', then
        /// 'the quick', then 'the quick...'.
        /// </summary>
        public static string SplitString(string StringInput, Int32 MaxLength, string LastOccuringPattern, string TrailPattern)
        {
            string StringOutput = StringInput.Trim();
            if (MaxLength > 0)
            {
                if (StringOutput.Length > MaxLength)
                {
                    StringOutput = StringOutput.Substring(0, MaxLength).Trim();
                }
            }
            if (LastOccuringPattern.Trim().Length > 0)
            {
                int PatternPosition = -1;
                PatternPosition = StringOutput.LastIndexOf(LastOccuringPattern);
                if (PatternPosition > 0)
                {
                    StringOutput = StringOutput.Substring(0, PatternPosition).Trim();
                }
            }

            if (TrailPattern.Trim().Length > 0)
            {
                StringOutput += TrailPattern;
            }

            return StringOutput;
        }

        /// <summary>
        /// Keeps the aspect ratio; if both sizes are positive, the height wins and the width is
        /// recomputed from it. For an 800x600 image and NewWidth 400, the height is
        /// round(600/800*400) = 300. Returns false when neither size is positive or when loading,
        /// drawing or saving throws.
        /// </summary>
        public static Boolean ResizeImage(string BitmapInName, string BitmapOutName, int NewWidth, int NewHeight)
        {
            int TargetWidth = 0;
            int TargetHeight = 0;

            if ((NewWidth <= 0) & (NewHeight <= 0))
            {
                return false;
            }

            try
            {
                using (Image TrueImage = Image.FromFile(BitmapInName))
                {
                    if (NewWidth > 0)
                    {
                        TargetWidth = NewWidth;
                        TargetHeight = Convert.ToInt32(Math.Round(((double)TrueImage.Height / (double)TrueImage.Width) * NewWidth, 0));
                    }

                    if (NewHeight > 0)
                    {
                        TargetHeight = NewHeight;
                        TargetWidth = Convert.ToInt32(Math.Round(((double)TrueImage.Width / (double)TrueImage.Height) * NewHeight, 0));
                    }

                    using (Bitmap target = new Bitmap(TargetWidth, TargetHeight))
                    using (Graphics graphic = Graphics.FromImage(target))
                    {
                        graphic.DrawImage(TrueImage, 0, 0, TargetWidth, TargetHeight);
                        target.Save(BitmapOutName);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The canvas is a square whose side is the larger image side plus 100. The image is drawn
        /// from the top-left corner, while the pivot is the canvas centre: a 200x100 image gets a
        /// 300x300 canvas pivoting at (150,150). The caller must dispose the returned Bitmap.
        /// </summary>
        public static Image RotateImage(Image img, float rotationAngle)
        {
            //create an empty Bitmap image
            int width = img.Width;
            int height = img.Height;
            if (width > height)
            {
                height = width;
            }
            else
            {
                width = height;
            }
            width += 100;
            height += 100;

            Bitmap bmp = new Bitmap(width, height);

            //turn the Bitmap into a Graphics object
            Graphics gfx = Graphics.FromImage(bmp);

            //now we set the rotation point to the center of our image
            gfx.TranslateTransform((float)bmp.Width / 2, (float)bmp.Height / 2);

            //now rotate the image
            gfx.RotateTransform(rotationAngle);

            // Moving the origin back after the rotation makes the turn pivot on the canvas centre
            // rather than its top-left corner.
            gfx.TranslateTransform(-(float)bmp.Width / 2, -(float)bmp.Height / 2);

            //set the InterpolationMode to HighQualityBicubic so to ensure a high
            //quality image once it is transformed to the specified size
            gfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            //now draw our new image onto the graphics object
            gfx.DrawImage(img, new Point(0, 0));

            //dispose of our Graphics object
            gfx.Dispose();

            //return the image
            return bmp;
        }

        /// <summary>
        /// Truncates to whole bytes and lets the shell choose the unit and rounding, instead of
        /// DoubleToFileSizeString.
        /// </summary>
        public static string DoubleToFileSizeStringWin(double file_size)
        {
            StringBuilder buf = new StringBuilder(20);
            StrFormatByteSize((Int64)file_size, buf, 20);
            return buf.ToString();
        }
        
        /// <summary>
        /// As Directory.GetFiles, but with SearchOption.AllDirectories a subfolder that can't be
        /// read is passed over instead of failing the whole listing.
        /// </summary>
        public static string[] GetFiles(string Folder, string SearchPattern, SearchOption Option)
        {
            // Only the recursive calls are guarded, so an unreadable Folder at the top level still
            // throws.
            List<string> Files = new List<string>(Directory.GetFiles(Folder, SearchPattern));
            if (Option == SearchOption.AllDirectories)
            {
                foreach (string SubFolder in Directory.GetDirectories(Folder))
                {
                    try
                    {
                        // A denied subfolder drops its whole subtree, readable parts included.
                        // Other exception types still propagate.
                        Files.AddRange(GetFiles(SubFolder, SearchPattern, Option));
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
            }
            return Files.ToArray();
        }

        /// <summary>
        /// A path whose trimmed length is over 100 comes back as its first 40 and last 40
        /// characters joined by '...', 83 characters in all.
        /// </summary>
        public static string NiceFileName(string InFile)
        {
            if (InFile.Trim().Length > 100)
            {
                return InFile.Substring(0, 40) + "..." + InFile.Substring(InFile.Length - 40, 40);
            }
            else
            {
                return InFile;
            }
        }

        /// <summary>
        /// Divides by 1024 until the value is below 1024, counting steps to pick the unit, and
        /// prints at most one decimal: 1536 gives '1.5 KB' and 1048576 gives '1 MB'.
        /// </summary>
        public static string DoubleToFileSizeString(double size)
        {
            int order = 0;
            string[] SizeSchaal = { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
            while (size >= 1024)
            {
                size = size / 1024;
                order++;
            }
            return string.Format("{0:0.#} {1}", size, SizeSchaal[order]);
        }

        /// <summary>
        /// Days, hours and minutes are listed only when positive, while seconds and milliseconds
        /// always are, so one hour and five seconds gives '1 hours, 5 seconds, 0 ms.'.
        /// </summary>
        public static string TimeSpanToString(TimeSpan Duur)
        {
            string Result = "";
            if (Duur.Days > 0)
            {
                Result = Result + Duur.Days.ToString() + " days, ";
            }
            if (Duur.Hours > 0)
            {
                Result = Result + Duur.Hours.ToString() + " hours, ";
            }
            if (Duur.Minutes > 0)
            {
                Result = Result + Duur.Minutes.ToString() + " minutes, ";
            }
            Result = Result + Duur.Seconds.ToString() + " seconds, ";
            Result = Result + Duur.Milliseconds + " ms.";
            return Result;
        }
        /// <summary>
        /// Removes quotes and cuts off a pcalua.exe -a or rundll32.exe prefix along with everything
        /// before it. It also drops anything after the first '.exe'. A result without a drive
        /// letter is then expanded through environment variables if it holds a backslash, or
        /// searched for in the Path folders, the Windows folder and its SysWOW64 subfolder. Input
        /// of two characters or fewer only gets trimmed.
        /// </summary>
        public static string GetFullFileNameFromCommand(string bestand)
        {
            string Result = bestand.Trim();
            if (Result.Length > 2)
            {
                Result = Result.Replace("\"", "");
                if (Result.ToLower().Contains("pcalua.exe -a"))
                {
                    // 13 is the length of 'pcalua.exe -a' and 12 below is the length of
                    // 'rundll32.exe', so each substring starts just after that text.
                    Result = Result.Substring(Result.ToLower().IndexOf("pcalua.exe -a") + 13).Trim();
                }
                if (Result.ToLower().Contains("rundll32.exe"))
                {
                    Result = Result.Substring(Result.ToLower().IndexOf("rundll32.exe") + 12).Trim();
                }
                // For example C:\App\app.exe /s is cut to C:\App\app.exe.
                if (!Result.ToLower().EndsWith(".exe"))
                {
                    int Position = Result.ToLower().IndexOf(".exe");
                    if (Position > 0)
                    {
                        Result = Result.Substring(0, Position + 4).Trim();
                    }
                }
                // A ':' as second character marks a drive path, which is returned as it stands.
                if (Result.Length < 2 || Result.Substring(1, 1) != ":")
                {
                    // relatief pad, geen : gevonden
                    if (Result.Contains("\\"))
                    {
                        try
                        {
                            // % environments relatief
                           IDictionary EnvVar = Environment.GetEnvironmentVariables();
                            foreach (DictionaryEntry objDE in EnvVar)
                            {
                                // String.Replace is case-sensitive, so a token matches only when
                                // written with the same case as the variable name the environment
                                // returns.
                                Result = Result.Replace("%" + objDE.Key + "%", objDE.Value.ToString());
                            }
                        }
                        catch (Exception)
                        {
                            
                            // negeer deze fout
                        }
                    }
                    else
                    {
                        // geen map opgegeven, zoeken in path
                        try
                        {
                            // A missing Path or windir variable throws on Trim; the catch leaves
                            // Result as the bare name.
                            string Paths = Environment.GetEnvironmentVariable("Path").Trim();
                            string[] PathParts = Paths.Split(';');
                            List<string> Paden = new List<string>(PathParts);
                            Paden.Add(Environment.GetEnvironmentVariable("windir").Trim());
                            Paden.Add(Environment.GetEnvironmentVariable("windir").Trim() + "\\SysWOW64");
                            foreach (string Pad in Paden)
                            {
                                string csCommando = Pad.Trim();
                                if (!csCommando.EndsWith("\\"))
                                {
                                    csCommando = csCommando + "\\";
                                }
                                csCommando = csCommando + Result;
                                // Once a hit sets Result to a full path, later folders are joined
                                // to that full path and File.Exists is false for them, so the
                                // first folder holding the file wins.
                                if (File.Exists(csCommando))
                                {
                                    Result = csCommando;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // niets doen
                        }
                    }
                    
                }
            }
            return Result;
        }

    }
}
