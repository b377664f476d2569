/*
 * Global experiment settings: the constant and variable arrays filled by EventsSettings, the
 * stimulus flags, timings, output mode and sample rate.
 */
using System;
using System.IO;

namespace ExpSuite
{
    internal static class INISettings
    {
        public static FWintern.ExpConstant[] gconstExp;
        public static FWintern.ExpVariable[] gvarExp;
        public static frmExp.EXPFLAGS glExpFlags;
        public static clsFREQUENCY[] gfreqParL;
        public static clsFREQUENCY[] gfreqParR;
        public static int glExpType;
        public static int glPreStimBreak;
        public static int glInterStimBreak = 500;
        public static int glPreStimVisu;
        public static int glPostStimVisu;
        public static bool gblnExpOnTop;
        public static STIM.GENMODE gStimOutput = STIM.GENMODE.genAcoustical;
        public static int glRepetition = 1;
        public static int glSampleRate = 48000;
        /// <summary>
        /// Computed once, from the working directory at the class's first use; later directory
        /// changes do not affect it.
        /// </summary>
        public static string gszStimulusDir = Path.Combine(Environment.CurrentDirectory, "stimuli");
    }
}
