/*
 * Checks that ToInt falls back to the default for partly numeric text and that ToString maps null
 * to the default.
 */
using Solredex.CC.DigitalHelper;
using Xunit;

namespace Solredex.CC.Tests
{
    public class DigitalConvertTests
    {
        [Fact]
        public void TextThatIsNoNumberGivesTheDefault()
        {
            Assert.Equal(-1, DigitalConvert.ToInt("12a", -1));
            Assert.Equal(12, DigitalConvert.ToInt("12", -1));
            Assert.Equal("", DigitalConvert.ToString(null, ""));
        }
    }
}
