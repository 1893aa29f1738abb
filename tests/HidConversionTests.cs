using Xunit;

namespace CalleVan.Tests
{
    /// <summary>
    /// The names and codes a recorded macro gets, as MacroMacroPage asks for them.
    /// </summary>
    public class HidConversionTests
    {
        private readonly HidConversion _conversion = new HidConversion(1);

        private void AssertKey(int virtualKey, int hidCode, string name)
        {
            int code = _conversion.getHIDCode(virtualKey);
            Assert.Equal(hidCode, code);
            Assert.Equal(name, _conversion.getKeyName(code));
        }

        [Fact]
        public void VirtualKeysBecomeTheirHidUsagesAndNames()
        {
            AssertKey(0x41, 0x04, "A");              // A
            AssertKey(0x30, 0x27, "0");              // 0
            AssertKey(0xA2, 0xE0, "L Ctrl");         // left Ctrl, as the low-level hook reports it
            AssertKey(0xB0, 0xC0, "Next Track");     // media next track, sent as 0xC0
        }

        [Fact]
        public void KeysWithoutUsageOrNameStillGetACodeAndAName()
        {
            AssertKey(0x01, 0x00, "No Event");       // the left mouse button has no HID usage
            Assert.Equal("0x80", _conversion.getKeyName(0x80));
        }
    }
}
