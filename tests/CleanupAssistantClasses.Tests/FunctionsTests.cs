/*
 * Checks the static helpers in Functions and licence parsing in CAUser against fixed inputs. It
 * covers password length and characters, two ways of writing file sizes, text cleaning and casing,
 * shortening names, time spans and command lines. It also covers an encryption round trip and
 * image resizing and rotation with GDI+ bitmaps.
 */
using System;
using System.Drawing;
using System.IO;
using CleanupAssistantClasses.Common;
using CleanupAssistantClasses.Security;
using Xunit;

namespace CleanupAssistantClasses.Tests
{
    public class FunctionsTests
    {
        [Fact]
        public void GeneratedPasswordsKeepTheirLengthAndAreValidFileNames()
        {
            // One argument gives exactly that length. With two, each of 50 draws must fall between
            // 5 and 8 inclusive and hold no character unfit for a file name.
            Assert.Equal(20, Functions.GeneratePassword(20).Length);
            for (int i = 0; i < 50; i++)
            {
                string password = Functions.GeneratePassword(5, 8);
                Assert.InRange(password.Length, 5, 8);
                // The explicit list adds the characters Windows forbids in names, since this
                // platform's own list may be shorter.
                Assert.True(password.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && password.IndexOfAny(new[] { '\\', ':', '*', '?', '"', '<', '>', '|' }) < 0, password);
            }
        }

        [Fact]
        public void FileSizesAreWrittenAsWindowsShowsThem()
        {
            // Sizes keep three significant digits, cut off rather than rounded. 1023999 / 1024 =
            // 999.99 gives 999 KB, 123456789 / 1048576 = 117.74 gives 117 MB, and 5e12 / 1024^4 =
            // 4.547 gives 4.54 TB.
            Assert.Equal("1023 bytes", Functions.DoubleToFileSizeStringWin(1023));
            Assert.Equal("1.50 KB", Functions.DoubleToFileSizeStringWin(1536));
            Assert.Equal("999 KB", Functions.DoubleToFileSizeStringWin(1023999));
            Assert.Equal("117 MB", Functions.DoubleToFileSizeStringWin(123456789));
            Assert.Equal("4.54 TB", Functions.DoubleToFileSizeStringWin(5e12));
        }

        [Fact]
        public void TextHelpers()
        {
            // In the expected text the quote is doubled, and ;, --, select, drop, xp_ and INSERT
            // are removed regardless of case while the spaces around them remain.
            Assert.Equal("a''b  * from x   cmdshell ", Functions.StripSQL("a'b; select * from x -- drop xp_cmdshell INSERT"));
            Assert.Equal("Hello world", Functions.StripHTML("<p class=\"x\">Hello <b>world</b></p>"));
            Assert.Equal("Creme brulee a Noel", Functions.StripAccents("Crème brûlée à Noël"));
            // Leading and trailing spaces are removed, and runs of spaces become one.
            Assert.Equal("a b c", Functions.OntdubbelSpaties("  a   b    c  "));
            // The first letter after each . ? or ! becomes a capital and the rest lower case,
            // while the double space before Ok is kept. Blank input gives an empty string.
            Assert.Equal("Hello world. How are you? Fine!  Ok", Functions.TitleCase("hELLO world. how ARE you? fine!  ok"));
            Assert.Equal("", Functions.TitleCase("   "));
            // Each word gets a capital, but the letter after an apostrophe does not.
            Assert.Equal("Hello World  It's Me", Functions.ProperCase("hELLO wORLD  it's me"));
            // "The quick brown" is exactly 15 characters and the suffix follows it. With 0 the
            // text is only trimmed.
            Assert.Equal("The quick brown...", Functions.SplitString("The quick brown fox jumps", 15, " ", "..."));
            Assert.Equal("The quick brown fox jumps", Functions.SplitString(" The quick brown fox jumps ", 0, "", ""));
            string longName = new string('a', 60) + new string('b', 60);
            // A 120-character name keeps its first and last 40 characters around "...". A short
            // name is returned as it is.
            Assert.Equal(new string('a', 40) + "..." + new string('b', 40), Functions.NiceFileName(longName));
            Assert.Equal("short.txt", Functions.NiceFileName("short.txt"));
            // Units with value zero are left out, so 1500 ms gives only seconds and ms.
            Assert.Equal("1 days, 2 hours, 3 minutes, 4 seconds, 5 ms.", Functions.TimeSpanToString(new TimeSpan(1, 2, 3, 4, 5)));
            Assert.Equal("1 seconds, 500 ms.", Functions.TimeSpanToString(TimeSpan.FromMilliseconds(1500)));
            // This variant writes bytes as B and one decimal: 123456789 bytes is 117.7 MB here,
            // against 117 MB above.
            Assert.Equal("100 B", Functions.DoubleToFileSizeString(100));
            Assert.Equal("117.7 MB", Functions.DoubleToFileSizeString(123456789));
            // A quoted path is returned without its quotes and arguments. After rundll32.exe the
            // rest of the command is returned, and rundll32.exe alone gives an empty string.
            Assert.Equal("C:\\Program Files\\App\\app.exe", Functions.GetFullFileNameFromCommand("\"C:\\Program Files\\App\\app.exe\" /min --x"));
            Assert.Equal("C:\\Windows\\system32\\shell32.dll,Control_RunDLL", Functions.GetFullFileNameFromCommand("rundll32.exe C:\\Windows\\system32\\shell32.dll,Control_RunDLL"));
            Assert.Equal("", Functions.GetFullFileNameFromCommand("rundll32.exe"));
        }

        [Fact]
        public void EncryptedTextDecryptsUnchanged()
        {
            // The accented letter makes the round trip cover non-ASCII text.
            string secret = "Hello, wereld! ë 123";
            string cipher = Functions.Encrypt(secret);
            Assert.NotEqual(secret, cipher);
            Assert.Equal(secret, Functions.Decrypt(cipher));
        }

        [Fact]
        public void ImagesAreResizedAndRotated()
        {
            using (TestFolder dir = new TestFolder())
            {
                Bitmap picture = new Bitmap(40, 20);
                using (Graphics graphics = Graphics.FromImage(picture)) graphics.Clear(Color.Red);
                picture.Save(dir.Path + "/in.png");

                // A zero dimension follows the 40 x 20 aspect ratio, so width 100 gives height 50
                // and height 10 gives width 20. Both zero, or a file that isn't an image, returns
                // false and writes nothing.
                Assert.True(Functions.ResizeImage(dir.Path + "/in.png", dir.Path + "/wide.png", 100, 0));
                using (Image wide = Image.FromFile(dir.Path + "/wide.png")) Assert.Equal(new Size(100, 50), wide.Size);
                Assert.True(Functions.ResizeImage(dir.Path + "/in.png", dir.Path + "/low.png", 0, 10));
                using (Image low = Image.FromFile(dir.Path + "/low.png")) Assert.Equal(new Size(20, 10), low.Size);
                Assert.False(Functions.ResizeImage(dir.Path + "/in.png", dir.Path + "/none.png", 0, 0));
                Assert.False(Functions.ResizeImage(dir.File("text.png", "no image"), dir.Path + "/none.png", 10, 0));
                Assert.False(File.Exists(dir.Path + "/none.png"));

                // Turned a quarter clockwise about the centre of a 140 x 140 square.
                Bitmap turned = (Bitmap)Functions.RotateImage(picture, 90);
                Assert.Equal(new Size(140, 140), turned.Size);
                // A pixel in the turned picture is red, and one outside it is fully transparent
                // (alpha 0).
                Assert.Equal(Color.Red.ToArgb(), turned.GetPixel(130, 20).ToArgb());
                Assert.Equal(0, turned.GetPixel(10, 10).A);
            }
        }

        [Fact]
        public void LicenceKeyRefusesWhatIsNoKey()
        {
            // An empty string, plain text, and encrypted text that is no licence must all be
            // refused.
            foreach (string text in new[] { "", "no key at all", Functions.Encrypt("no licence") })
            {
                CAUser user = new CAUser();
                // ValidUntil is read first because a refused key must leave it unchanged. Name,
                // mail and version stay empty, and Activated is "0".
                DateTime validUntil = user.ValidUntil;
                user.FromLicenseKey(text);
                Assert.False(user.ValidKey);
                Assert.Equal("", user.UserName + user.UserMail + user.Version);
                Assert.Equal("0", user.Activated);
                Assert.Equal(validUntil, user.ValidUntil);
            }
        }
    }
}
