using Xunit;

namespace CalleVan.Tests
{
    public class HidUtilityTests
    {
        [Fact]
        public void WithNoKeyboardInitAndCommandsAnswerWithoutThrowing()
        {
            HidUtility hid = new HidUtility(0x0F39, 0x9082);

            // With no keyboard attached, both calls report failure as nonzero and the firmware
            // version is empty.
            Assert.NotEqual(0, hid.Init());
            Assert.NotEqual(0, hid.writeMacro(new byte[256], 3));
            Assert.Equal("", hid.getFirmwareVersion());
        }
    }
}
