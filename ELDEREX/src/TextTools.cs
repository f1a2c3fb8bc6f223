// Text helpers that the components call as TextTools.X: ASCII-art character ramps and the sort
// key of texts like "STRIP_103".
using System;

namespace ELDEREX
{
    public static class TextTools
    {
        // Ramps from darkest to lightest character.
        private const string ramp10 = "@%#*+=-:. ";
        private const string ramp70 = "$@B%8&WM#*oahkbdpqwmZO0QLCJUYXzcvunxrjft/\\|()1{}[]?-_+~<>i!lI;:,\"^`'. ";

        private static char GreyScaleToChar(double brightness, string ramp)
        {
            int i = (int)Math.Round(MathTools.Clamp(brightness, 0, 1) * (ramp.Length - 1));
            return ramp[i];
        }

        /// <summary>
        /// Character for a brightness in [0, 1], 0 (black) giving the densest of 10 characters.
        /// </summary>
        public static char GreyScaleToChar10(double brightness) => GreyScaleToChar(brightness, ramp10);

        /// <summary>
        /// Character for a brightness in [0, 1], 0 (black) giving the densest of 70 characters.
        /// </summary>
        public static char GreyScaleToChar70(double brightness) => GreyScaleToChar(brightness, ramp70);

        /// <summary>
        /// Splits at the last separator: "STRIP_103" gives ("STRIP", 103). A text without separator
        /// or without an integer after it is its own prefix with value -1.
        /// </summary>
        public static (string prefix, long value) GetSortKey(string text, string separator)
        {
            if (text == null) return ("", -1);
            int at = string.IsNullOrEmpty(separator) ? -1 : text.LastIndexOf(separator, StringComparison.Ordinal);
            if (at >= 0 && long.TryParse(text.Substring(at + separator.Length), out long value)) return (text.Substring(0, at), value);
            return (text, -1);
        }
    }
}
