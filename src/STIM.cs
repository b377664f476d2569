using System.IO;

namespace ExpSuite
{
    internal static class STIM
    {
        public enum GENMODE
        {
            genAcoustical
        }

        public static bool CheckStimulationFile(ref string szFile)
        {
            return File.Exists(szFile);
        }

        // stimuli are made anew after a new item list or new settings
        public static void ClearStimulationFolder()
        {
            if (Directory.Exists(INISettings.gszStimulusDir))
            {
                foreach (string szFile in Directory.GetFiles(INISettings.gszStimulusDir, "*.wav"))
                    File.Delete(szFile);
            }
        }
    }
}
