using System.IO;
using CleanupAssistantClasses.Common;
using Xunit;

namespace CleanupAssistantClasses.Tests
{
    public class FunctionsTests
    {
        [Fact]
        public void GeneratedPasswordsKeepTheirLengthAndAreValidFileNames()
        {
            Assert.Equal(20, Functions.GeneratePassword(20).Length);
            for (int i = 0; i < 50; i++)
            {
                string password = Functions.GeneratePassword(5, 8);
                Assert.InRange(password.Length, 5, 8);
                Assert.True(password.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && password.IndexOfAny(new[] { '\\', ':', '*', '?', '"', '<', '>', '|' }) < 0, password);
            }
        }

        [Fact]
        public void FileSizesAreWrittenAsWindowsShowsThem()
        {
            Assert.Equal("1023 bytes", Functions.DoubleToFileSizeStringWin(1023));
            Assert.Equal("1.50 KB", Functions.DoubleToFileSizeStringWin(1536));
            Assert.Equal("999 KB", Functions.DoubleToFileSizeStringWin(1023999));
            Assert.Equal("117 MB", Functions.DoubleToFileSizeStringWin(123456789));
            Assert.Equal("4.54 TB", Functions.DoubleToFileSizeStringWin(5e12));
        }
    }
}
