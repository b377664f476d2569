using System;
using System.IO;
using System.Linq;
using ExpSuite;
using Xunit;

namespace ExpSuite.Tests
{
    public class StimulusTests
    {
        // amplitude and phase of the component of frequency f
        private static System.Numerics.Complex Component(double[] dSig, double f)
        {
            System.Numerics.Complex sum = 0;
            for (int j = 0; j < dSig.Length; j++) sum += dSig[j] * System.Numerics.Complex.FromPolarCoordinates(1.0, -2.0 * Math.PI * f * j / 48000.0);
            return sum * (2.0 / dSig.Length);
        }

        private static double[] Stimulus(int lPhaseIndex, int lCh)
        {
            string szFile = Path.Combine(INISettings.gszStimulusDir, "s" + lPhaseIndex + lCh + ".wav");
            Assert.Equal("", Create.CreateStimulus(0, lCh, lPhaseIndex, szFile));
            return Lab.Samples(szFile);
        }

        [Fact]
        public void HarmonicComplexHasTheItemsComponentsAndTheItdOnTheLeft()
        {
            Lab.Start(0);
            Lab.Constant(1, "10");
            Events.OnCreateItemList();
            double[] dRight = Stimulus(1, 1), dLeft = Stimulus(1, 0);
            Assert.Equal(dLeft.Length, dRight.Length);
            double[] dAmp = Enumerable.Range(34, 13).Select(n => Component(dRight, 100.0 * n).Magnitude).ToArray();
            Assert.Equal(new[] { 39, 40, 41 }, Enumerable.Range(0, 13).Where(i => dAmp[i] > 0.02).Select(i => 34 + i));
            int lShift = Array.FindIndex(dLeft, d => d != 0.0) - Array.FindIndex(dRight, d => d != 0.0);
            Assert.InRange(lShift, 33, 35);

            double dPhase1 = Component(dRight, 3900.0).Phase, dPhase3 = Component(Stimulus(3, 1), 3900.0).Phase;
            Assert.Equal(0.4 * Math.PI, Math.IEEERemainder(dPhase3 - dPhase1, 2.0 * Math.PI), 2);
            Assert.Equal(Component(dRight, 4000.0).Phase, Component(Stimulus(3, 1), 4000.0).Phase, 3);
        }

        [Fact]
        public void ReferencePairHasTheAskedCoherence()
        {
            Lab.Start(4);
            FWintern.ItemList.ItemCount = 1;
            foreach (double dIC in new[] { 0.2, 0.8 })
            {
                int lRow = 0;
                string szLeft = Create.CreateReferenceFileName(ref lRow, dIC, 0), szRight = Create.CreateReferenceFileName(ref lRow, dIC, 1);
                Assert.Equal("", Create.CreateReference(0, 0, dIC, szLeft));
                Assert.Equal("", Create.CreateReference(0, 1, dIC, szRight));
                Assert.InRange(Lab.Correlation(szLeft, szRight), dIC - 0.1, dIC + 0.1);
            }
        }

        [Fact]
        public void CreateAllStimuliWritesTwoFilesAnItem()
        {
            Lab.Start(0);
            Lab.Constant(1, "4");
            Lab.Constant(5, "50");
            Lab.Main.CreateItemList();
            Events.OnCreateAllStimuli();
            string[] szFiles = Directory.GetFiles(INISettings.gszStimulusDir, "*.wav");
            Assert.Equal(8, szFiles.Length);
            Assert.All(szFiles, sz => Assert.InRange(Lab.Samples(sz).Length, 2400, 2440));
            Lab.Main.CreateItemList();
            Assert.Empty(Directory.GetFiles(INISettings.gszStimulusDir, "*.wav"));
        }
    }
}
