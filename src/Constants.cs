using System;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace CalleVan
{
    public static class Constants
    {
        /// <summary>
        /// The colour of a key that shows no LED colour. It is opaque, and its channels lie
        /// between the levels of the built-in colours, so it never equals one of them.
        /// </summary>
        public static readonly Color NO_Color = Color.FromArgb(255, 20, 20, 20);

        /// <summary>
        /// ButtonShape of a key that takes a macro but has no LED.
        /// </summary>
        public const byte NO_LED = 253;

        /// <summary>
        /// Weighted size cap of one macro, a delay counting 2. It stays below 255 so that the key
        /// index and the codes fit the 256-byte buffer of one macro write.
        /// </summary>
        public const int CodeLimit = 240;

        /// <summary>
        /// Cap on the entries of one macro list.
        /// </summary>
        public const int CodeListItemLimit = 240;

        public static class _CodeModes
        {
            public const byte CODE_MODE_PRESS = 0;
            public const byte CODE_MODE_TIME = 1;
            public const byte CODE_MODE_RELEASE = 2;
        }

        /// <summary>
        /// Folder of the .gk settings files.
        /// </summary>
        public static readonly string HomePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "CalleVan");

        /// <summary>
        /// The colours of labelColor1 to labelColor7, at the full brightness level.
        /// </summary>
        private static readonly Color[] BuiltinColors = new Color[]
        {
            Color.FromArgb(255, 0, 0),
            Color.FromArgb(0, 255, 0),
            Color.FromArgb(0, 0, 255),
            Color.FromArgb(255, 255, 0),
            Color.FromArgb(0, 255, 255),
            Color.FromArgb(255, 0, 255),
            Color.FromArgb(255, 255, 255)
        };

        /// <summary>
        /// Built-in colour 1 to 7 scaled by the brightness level, 7 being the full level. Example:
        /// colour 1 at level 3 gives (109, 0, 0). A colour outside 1 to 7 gives NO_Color.
        /// </summary>
        public static Color GetBuiltinColor(int brightness, int colour)
        {
            if (colour < 1 || colour > BuiltinColors.Length)
            {
                return NO_Color;
            }
            Color c = BuiltinColors[colour - 1];
            int level = Math.Min(brightness, 7);
            return Color.FromArgb(c.R * level / 7, c.G * level / 7, c.B * level / 7);
        }

        /// <summary>
        /// Reads a number written in the current culture, or gives fallback when text is not one.
        /// </summary>
        public static float GetFloat(string text, float fallback)
        {
            float value;
            if (float.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
            {
                return value;
            }
            return fallback;
        }
    }
}
