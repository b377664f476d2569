/*
 * Small shared helpers: a rectangle given by left, top, width and height, culture-independent
 * number text (used in stimulus file names), and a base-10 logarithm.
 */
using System;
using System.Globalization;

namespace ExpSuite
{
    internal static class Proc
    {
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Width;
            public int Height;
        }

        // invariant text without trailing zeros, so that Conversion.Val reads it back
        public static string TStr(double dValue)
        {
            // Rounds to at most twelve decimals, always with a dot; 3.0 gives "3", 0.25 gives
            // "0.25".
            return dValue.ToString("0.############", CultureInfo.InvariantCulture);
        }

        public static double Log10(double dValue)
        {
            return Math.Log10(dValue);
        }
    }
}
