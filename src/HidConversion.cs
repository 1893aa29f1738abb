using System.Collections.Generic;

namespace CalleVan
{
    /// <summary>
    /// Turns the Windows virtual-key codes that the keyboard hook reports into the USB HID usages
    /// that the keyboard and the .gk file store, and gives the names of those usages.
    /// </summary>
    public class HidConversion
    {
        /// <summary>
        /// The code of a key that has no HID usage. The keyboard ignores it.
        /// </summary>
        private const int NO_USAGE = 0x00;

        private static readonly Dictionary<int, int> VirtualKeyToHid = CreateTable();

        private readonly int _language;

        /// <summary>
        /// language 1 names the codes with Properties/KeyName_US, the only names there are.
        /// </summary>
        public HidConversion(int language)
        {
            _language = language;
        }

        /// <summary>
        /// Example: 'A' (0x41) gives 0x04, and a key with no HID usage gives 0x00.
        /// </summary>
        public int getHIDCode(int keyData)
        {
            int code;
            if (VirtualKeyToHid.TryGetValue(keyData, out code))
            {
                return code;
            }
            return NO_USAGE;
        }

        /// <summary>
        /// The name is KeyName_US's string "H" and two upper-case hex digits, else the code in hex.
        /// </summary>
        public string getKeyName(int code)
        {
            string name = null;
            if (_language == 1)
            {
                name = Properties.KeyName_US.ResourceManager.GetString(string.Format("H{0:X2}", code), Properties.KeyName_US.Culture);
            }
            return name ?? string.Format("0x{0:X2}", code);
        }

        private static Dictionary<int, int> CreateTable()
        {
            Dictionary<int, int> table = new Dictionary<int, int>();
            // Letters A to Z, then the digits 1 to 9 and 0.
            for (int i = 0; i < 26; i++)
            {
                table[0x41 + i] = 0x04 + i;
            }
            for (int i = 0; i < 9; i++)
            {
                table[0x31 + i] = 0x1E + i;
            }
            table[0x30] = 0x27;
            // F1 to F12 and F13 to F24.
            for (int i = 0; i < 12; i++)
            {
                table[0x70 + i] = 0x3A + i;
                table[0x7C + i] = 0x68 + i;
            }
            // Num 1 to Num 9, then Num 0.
            for (int i = 0; i < 9; i++)
            {
                table[0x61 + i] = 0x59 + i;
            }
            table[0x60] = 0x62;

            int[,] pairs = new int[,]
            {
                { 0x0D, 0x28 }, { 0x1B, 0x29 }, { 0x08, 0x2A }, { 0x09, 0x2B }, { 0x20, 0x2C },   // Enter, Esc, Backspace, Tab, Space
                { 0xBD, 0x2D }, { 0xBB, 0x2E }, { 0xDB, 0x2F }, { 0xDD, 0x30 }, { 0xDC, 0x31 },   // - = [ ] \
                { 0xBA, 0x33 }, { 0xDE, 0x34 }, { 0xC0, 0x35 }, { 0xBC, 0x36 }, { 0xBE, 0x37 },   // ; ' ` , .
                { 0xBF, 0x38 }, { 0x14, 0x39 },                                                   // / Caps Lock
                { 0x2C, 0x46 }, { 0x91, 0x47 }, { 0x13, 0x48 }, { 0x2D, 0x49 }, { 0x24, 0x4A },   // Print Screen, Scroll Lock, Pause, Insert, Home
                { 0x21, 0x4B }, { 0x2E, 0x4C }, { 0x23, 0x4D }, { 0x22, 0x4E },                   // Page Up, Delete, End, Page Down
                { 0x27, 0x4F }, { 0x25, 0x50 }, { 0x28, 0x51 }, { 0x26, 0x52 },                   // Right, Left, Down, Up
                { 0x90, 0x53 }, { 0x6F, 0x54 }, { 0x6A, 0x55 }, { 0x6D, 0x56 }, { 0x6B, 0x57 },   // Num Lock, Num / * - +
                { 0x6E, 0x63 }, { 0x6C, 0x85 }, { 0xE2, 0x64 }, { 0x5D, 0x65 },                   // Num . Num , Non-US \, Application
                { 0x1C, 0x8A }, { 0x1D, 0x8B },                                                   // Convert, Nonconvert
                // Left and right modifiers as the low-level hook reports them, then the generic ones.
                { 0xA2, 0xE0 }, { 0xA0, 0xE1 }, { 0xA4, 0xE2 }, { 0x5B, 0xE3 },
                { 0xA3, 0xE4 }, { 0xA1, 0xE5 }, { 0xA5, 0xE6 }, { 0x5C, 0xE7 },
                { 0x11, 0xE0 }, { 0x10, 0xE1 }, { 0x12, 0xE2 },
                // Media and application keys, as worker_DoUpdateMacro sends them.
                { 0xB0, 0xC0 }, { 0xB1, 0xC1 }, { 0xB2, 0xC2 }, { 0xB3, 0xC3 }, { 0xAD, 0xC4 },   // Next, Previous, Stop, Play, Mute
                { 0xB5, 0xC5 }, { 0xB4, 0xC6 }, { 0xAF, 0xC7 }, { 0xAE, 0xC8 },                   // Media, Mail, Volume Up, Volume Down
                { 0xAA, 0xC9 }, { 0xAC, 0xCA }, { 0xA6, 0xCB }, { 0xA7, 0xCC }, { 0xA9, 0xCD },   // WWW Search, Home, Back, Forward, Stop
                { 0xA8, 0xCE }, { 0xB7, 0xCF }, { 0xB6, 0xD0 }, { 0xAB, 0xD1 }, { 0x5F, 0xD2 }    // WWW Refresh, Calculator, My Computer, Favorites, Sleep
            };
            for (int i = 0; i < pairs.GetLength(0); i++)
            {
                table[pairs[i, 0]] = pairs[i, 1];
            }
            return table;
        }
    }
}
