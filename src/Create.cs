using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualBasic;

namespace ExpSuite
{
    // makes the stimulus files: WAV, 16-bit mono, one file a channel (lCh 0: left, 1: right);
    // each function returns "" or the error
    internal static class Create
    {
        public static string CreateStimFileName(ref int lRow, int lCh) => FileName("Stim_" + Proc.TStr(lRow), lCh);

        public static string CreateStimSeqFileName(ref int lRow, int lCh, ref string szPhase) => FileName("Seq_" + Proc.TStr(lRow) + "_" + szPhase, lCh);

        public static string CreateTargetFileName(ref int lRow, int lCh) => FileName("Target_" + Proc.TStr(lRow), lCh);

        public static string CreatePointerFileName(ref int lRow) => Path.Combine(INISettings.gszStimulusDir, "Pointer_" + Proc.TStr(lRow) + ".wav");

        public static string CreateReferenceFileName(ref int lRow, double dX, int lCh) => FileName("Reference_" + Proc.TStr(lRow) + "_" + Proc.TStr(dX), lCh);

        public static string CreateSPHCReferenceFileName(ref int lRow, double dX, int lCh) => FileName("SPHCReference_" + Proc.TStr(lRow) + "_" + Proc.TStr(dX), lCh);

        private static string FileName(string szName, int lCh) => Path.Combine(INISettings.gszStimulusDir, szName + (lCh == 0 ? "_L" : "_R") + ".wav");

        // types 0 and 1: the item's "Number of Harmonics" components out of the full complex
        // (F0: constant 2, from constant 3 to constant 4); the tested component gets the phase of lPhaseIndex
        public static string CreateStimulus(int lRow, int lCh, int lPhaseIndex, string szFile)
        {
            FullComplex(out int lFirst, out int lCount);
            int lTested = TestedComponent(lRow);
            if (lTested < 0 || lTested >= lCount) return "Row " + Proc.TStr(lRow + 1) + ": the tested component lies outside the full complex";
            int lStart = BandStart(lRow, lCount, out int lBand);
            List<int> lComp = new List<int>();
            for (int i = Math.Max(lStart, 0); i < Math.Min(lStart + lBand, lCount); i++) lComp.Add(i);
            if (!lComp.Contains(lTested)) lComp.Add(lTested);
            lComp.Sort();

            string[] szPhase = Strings.Split(Strings.Trim(FWintern.ItemList.get_Item(lRow, "Optimal phase")), " ");
            double dC = Conversion.Val(INISettings.gconstExp[8].varValue);
            double dF0 = Conversion.Val(INISettings.gconstExp[2].varValue);
            double[] dFreq = new double[lComp.Count];
            double[] dPhase = new double[lComp.Count];
            for (int k = 0; k < lComp.Count; k++)
            {
                int i = lComp[k];
                dFreq[k] = (lFirst + i) * dF0;
                if (i == lTested)
                    dPhase[k] = 2.0 * Math.PI * (lPhaseIndex - 1) / Conversion.Val(INISettings.gconstExp[1].varValue);
                else if (k == 0)
                    dPhase[k] = Schroeder(dC, i + 1, lCount);
                else if (i < szPhase.Length)
                    dPhase[k] = Conversion.Val(szPhase[i]);
            }
            double dITD = Conversion.Val(INISettings.gconstExp[6].varValue);
            return WriteWav(szFile, Tones(dFreq, dPhase, 1.0 / lCount, Conversion.Val(INISettings.gconstExp[5].varValue),
                Conversion.Val(INISettings.gconstExp[7].varValue), Delay(lCh, dITD), Math.Abs(dITD)));
        }

        // the full complex: harmonics of F0 (constant 2) from constant 3 to constant 4
        private static void FullComplex(out int lFirst, out int lCount)
        {
            double dF0 = Conversion.Val(INISettings.gconstExp[2].varValue);
            lFirst = (int)Math.Ceiling(Conversion.Val(INISettings.gconstExp[3].varValue) / dF0 - 1e-9);
            lCount = (int)Math.Floor(Conversion.Val(INISettings.gconstExp[4].varValue) / dF0 + 1e-9) - lFirst + 1;
        }

        // the band: the item's "Number of Harmonics" - 1 components in the middle of the full complex
        private static int BandStart(int lRow, int lCount, out int lBand)
        {
            lBand = (int)Conversion.Val(FWintern.ItemList.get_Item(lRow, "Number of Harmonics")) - 1;
            return (lCount - 1) / 2 - Math.Max(lBand - 1, 0) / 2;
        }

        // index in the full complex of the tested component: the item's "Added frequency", or else the one
        // that the build-up adds below the band (GlobalVariables.randomchoice 0) or above it (1)
        internal static int TestedComponent(int lRow)
        {
            FullComplex(out int lFirst, out int lCount);
            double dAdded = Conversion.Val(FWintern.ItemList.get_Item(lRow, "Added frequency"));
            if (dAdded > 0) return (int)Math.Round(dAdded / Conversion.Val(INISettings.gconstExp[2].varValue)) - lFirst;
            int lStart = BandStart(lRow, lCount, out int lBand);
            return Events.GlobalVariables.randomchoice == 0 ? lStart - 1 : lStart + lBand;
        }

        // the ITD (us) delays the left channel; a negative one delays the right channel
        private static double Delay(int lCh, double dITD) => Math.Max(lCh == 0 ? dITD : -dITD, 0.0);

        private static double Schroeder(double dC, int n, int lCount) => dC * Math.PI * n * (n + 1) / lCount;

        // types 2 to 5: the Schroeder-phase complex with the item's C-Value, the left channel delayed by the item's ITD
        public static string CreateTarget(int lRow, int lCh, string szFile)
        {
            return CreateSPHCStimulus(lRow, Conversion.Val(FWintern.ItemList.get_Item(lRow, "C-Value")), lCh, szFile);
        }

        public static string CreateSPHCStimulus(int lRow, double dC, int lCh, string szFile)
        {
            FullComplex(out int lFirst, out int lCount);
            double dF0 = Conversion.Val(INISettings.gconstExp[2].varValue);
            double[] dFreq = new double[lCount];
            double[] dPhase = new double[lCount];
            for (int i = 0; i < lCount; i++)
            {
                dFreq[i] = (lFirst + i) * dF0;
                dPhase[i] = Schroeder(dC, i + 1, lCount);
            }
            double dITD = Conversion.Val(FWintern.ItemList.get_Item(lRow, "ITD"));
            return WriteWav(szFile, Tones(dFreq, dPhase, 1.0 / lCount, Conversion.Val(INISettings.gconstExp[0].varValue),
                Conversion.Val(INISettings.gconstExp[1].varValue), Delay(lCh, dITD), Math.Abs(dITD)));
        }

        // diotic band noise
        public static string CreatePointerSignal(int lRow, int lCh, string szFile)
        {
            return WriteWav(szFile, Noise(new Random(2 * lRow)));
        }

        // band noise pair of interaural coherence dIC: right = dIC * n1 + sqrt(1 - dIC^2) * n2
        public static string CreateReference(int lRow, int lCh, double dIC, string szFile)
        {
            double[] dN1 = Noise(new Random(2 * lRow));
            if (lCh == 0) return WriteWav(szFile, dN1);
            double[] dN2 = Noise(new Random(2 * lRow + 1));
            double dB = Math.Sqrt(Math.Max(0.0, 1.0 - dIC * dIC));
            for (int j = 0; j < dN1.Length; j++) dN1[j] = dIC * dN1[j] + dB * dN2[j];
            return WriteWav(szFile, dN1);
        }

        // random-phase tones 10 Hz apart over the band of the constants 3 and 4, as loud as the target complex
        private static double[] Noise(Random rnd)
        {
            FullComplex(out _, out int lCount);
            List<double> dFreq = new List<double>();
            for (double f = Conversion.Val(INISettings.gconstExp[3].varValue); f <= Conversion.Val(INISettings.gconstExp[4].varValue); f += 10.0) dFreq.Add(f);
            double[] dPhase = new double[dFreq.Count];
            for (int i = 0; i < dPhase.Length; i++) dPhase[i] = 2.0 * Math.PI * rnd.NextDouble();
            return Tones(dFreq.ToArray(), dPhase, 1.0 / Math.Sqrt(lCount * dFreq.Count), Conversion.Val(INISettings.gconstExp[0].varValue),
                Conversion.Val(INISettings.gconstExp[1].varValue), 0.0, 0.0);
        }

        // sum of sines (dDur and dRamp in ms) with raised-cosine ramps, delayed by dDelay us;
        // the signal is dDur + dExtra us long
        private static double[] Tones(double[] dFreq, double[] dPhase, double dAmp, double dDur, double dRamp, double dDelay, double dExtra)
        {
            double fs = INISettings.glSampleRate;
            double[] dSig = new double[(int)Math.Round((dDur / 1000.0 + dExtra / 1e6) * fs)];
            dDur /= 1000.0;
            dRamp /= 1000.0;
            for (int j = 0; j < dSig.Length; j++)
            {
                double t = j / fs - dDelay / 1e6;
                if (t < 0.0 || t > dDur) continue;
                double dEnv = 1.0;
                if (t < dRamp) dEnv = 0.5 * (1.0 - Math.Cos(Math.PI * t / dRamp));
                else if (t > dDur - dRamp) dEnv = 0.5 * (1.0 - Math.Cos(Math.PI * (dDur - t) / dRamp));
                double dSum = 0.0;
                for (int k = 0; k < dFreq.Length; k++) dSum += Math.Sin(2.0 * Math.PI * dFreq[k] * t + dPhase[k]);
                dSig[j] = dAmp * dEnv * dSum;
            }
            return dSig;
        }

        private static string WriteWav(string szFile, double[] dSig)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(szFile));
                using (BinaryWriter bw = new BinaryWriter(File.Create(szFile)))
                {
                    int lRate = INISettings.glSampleRate;
                    bw.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
                    bw.Write(36 + 2 * dSig.Length);
                    bw.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
                    bw.Write(16);
                    bw.Write((short)1);
                    bw.Write((short)1);
                    bw.Write(lRate);
                    bw.Write(2 * lRate);
                    bw.Write((short)2);
                    bw.Write((short)16);
                    bw.Write(System.Text.Encoding.ASCII.GetBytes("data"));
                    bw.Write(2 * dSig.Length);
                    foreach (double d in dSig)
                        bw.Write((short)Math.Round(32767.0 * Math.Max(-1.0, Math.Min(1.0, d))));
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return "";
        }
    }
}
