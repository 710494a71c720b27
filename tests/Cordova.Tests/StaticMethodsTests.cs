/*
 * Checks that EncryptString output differs from its input and decrypts back, and that text which
 * is not a cipher decrypts to an empty string.
 */
using Cordova.UtilityClasses;
using Xunit;

namespace Cordova.Tests
{
    public class StaticMethodsTests
    {
        [Fact]
        public void StoredPasswordDecryptsBack()
        {
            string cipher = StaticMethods.EncryptString("S3cret pässword");

            Assert.NotEqual("S3cret pässword", cipher);
            Assert.Equal("S3cret pässword", StaticMethods.DecryptString(cipher));
        }

        [Fact]
        public void ValueThatIsNoCipherDecryptsToEmpty()
        {
            Assert.Equal("", StaticMethods.DecryptString("plain text"));
        }
    }
}
