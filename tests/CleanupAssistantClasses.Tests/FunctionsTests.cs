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
    }
}
