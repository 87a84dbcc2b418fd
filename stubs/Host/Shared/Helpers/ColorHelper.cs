// Stand-in for the host's colour helpers. A timeline colour is 0xRRGGBB; ToArgb keeps the alpha (0xFF when
// the text has none).
using System.Globalization;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class ColorHelper
    {
        public static int RgbValuesToColor(byte r, byte g, byte b) => (r << 16) | (g << 8) | b;

        /// <summary>"#RRGGBB" as 0xRRGGBB.</summary>
        public static int ToRgb(this string color) => ToArgb(color) & 0xFFFFFF;

        /// <summary>"#RRGGBB" or "#AARRGGBB" as 0xAARRGGBB.</summary>
        public static int ToArgb(this string color)
        {
            var hex = color.TrimStart('#');
            var value = int.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return hex.Length == 6 ? unchecked((int)0xFF000000) | value : value;
        }
    }
}
