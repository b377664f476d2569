/*
 * Holds the framework's shared state: per-type experiment descriptions, the one item list all code
 * works on, the cancel and connection flags, the bit flags and structs of the experiment settings,
 * and a wait that keeps the window responsive. WaitHP is the timing loop between stimuli; it pumps
 * window messages while waiting, so key presses reach the experiment form and a cancel can set
 * gblnCancel during the wait.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace ExpSuite
{
    internal static class FWintern
    {
        /// <summary>
        /// Six entries each, one per experiment type 0 to 5.
        /// </summary>
        public static string[] gszExpTypeNames = new string[6];
        public static string[] gszExpResponseNames = new string[6];
        public static string[] gszExpRequestText = new string[6];
        public static int[] glExpAFC = new int[6];
        public static int[] glExpIFC = new int[6];
        public static int[] glExpMode = new int[6];

        public static clsItemList ItemList = new clsItemList();

        public static bool gblnCancel;
        public static bool gblnConnectLeft;
        public static bool gblnConnectRight;

        /// <summary>
        /// Powers of two, so flags combine with | and are tested with &amp;.
        /// </summary>
        [Flags]
        public enum VariableFlags
        {
            vfNumeric = 1,
            vfInteger = 2,
            vfMinimum = 4,
            vfMaximum = 8,
            vfVisible = 16,
            vfValid = 32,
            vfFileName = 64,
            vfDisabled = 128
        }

        /// <summary>
        /// Values are held as strings; varValue may be null, as for an empty start level.
        /// </summary>
        public struct ExpConstant
        {
            public string szName;
            public string szDescription;
            public string szUnit;
            public VariableFlags Flags;
            public string varDefault;
            public string varValue;
            public double dMin;
            public double dMax;
        }

        public struct ExpVariable
        {
            public string szName;
            public string szDescription;
            public VariableFlags Flags;
            public string szDefault;
            public string[] varValue;
        }

        // lDelay = 0: lStart becomes now. Otherwise waits until lDelay ms have passed since lStart,
        // then lStart becomes now, so that breaks add up. Returns true when the user cancelled.
        public static bool WaitHP(ref long lStart, int lDelay)
        {
            if (lDelay != 0)
            {
                // Milliseconds become Stopwatch ticks; the product is computed as long. E.g. with
                // 10,000,000 ticks per second, 500 ms gives 5,000,000 ticks after lStart. Time
                // spent before the call already counts, so an lStart far enough back means no wait
                // at all.
                long lEnd = lStart + lDelay * Stopwatch.Frequency / 1000;
                // DoEvents lets button clicks and keys run during the wait; the 1 ms sleep keeps
                // the loop from spinning at full load.
                while (Stopwatch.GetTimestamp() < lEnd && !gblnCancel)
                {
                    Application.DoEvents();
                    Thread.Sleep(1);
                }
            }
            // Set after the wait, so the next call measures its delay from the end of this one.
            lStart = Stopwatch.GetTimestamp();
            return gblnCancel;
        }
    }
}
