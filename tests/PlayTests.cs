using ExpSuite;
using Xunit;

namespace ExpSuite.Tests
{
    public class PlayTests
    {
        private static string StimulateSelected(int lRow)
        {
            int lTO = 0;
            string szLeft = "", szRight = "";
            return Events.OnStimulateSelected(ref lRow, ref lTO, ref szLeft, ref szRight);
        }

        // type 4 with a level left of -20 dB FS and a reference level offset of szOffset dB
        private static string StimulateWidthPair(string szOffset)
        {
            Lab.Start(4);
            Lab.Connect();
            Lab.Constant(0, "50");
            Lab.Constant(6, "-20");
            Lab.Constant(8, szOffset);
            Lab.Variable(0, "1");
            Lab.Variable(2, "0.5");
            Lab.Variable(3, "0");
            Lab.Main.CreateItemList();
            return StimulateSelected(0);
        }

        [Fact]
        public void WidthPairWithANegativeOffsetPlays()
        {
            Assert.Equal("", StimulateWidthPair("-5"));
        }

        [Fact]
        public void WidthPairAboveFullScaleStops()
        {
            Assert.Equal("Stimulate Selected Item: Level too high!", StimulateWidthPair("25"));
        }

        [Fact]
        public void WidthMatchingPlaysTheReferenceOfTheStartCoherence()
        {
            Lab.Start(3);
            Lab.Connect();
            Lab.Constant(0, "50");
            Lab.Variable(0, "1");
            Lab.Variable(1, "0");
            Lab.Main.CreateItemList();
            Assert.Equal("", StimulateSelected(0));
            double dIC = Microsoft.VisualBasic.Conversion.Val(FWintern.ItemList.get_Item(0, "Start IC"));
            int lRow = 0;
            Assert.InRange(Lab.Correlation(Create.CreateReferenceFileName(ref lRow, dIC, 0), Create.CreateReferenceFileName(ref lRow, dIC, 1)), dIC - 0.15, dIC + 0.15);
        }

        [Fact]
        public void StimulateAllPlaysEveryItem()
        {
            Lab.Start(0);
            Lab.Connect();
            Lab.Constant(1, "3");
            Lab.Constant(5, "50");
            Lab.Main.CreateItemList();
            ExpSuite.Events.OnStimulateAll();
            Assert.Equal("All items stimulated.", Lab.Main.lblStatus.Text);
            Assert.Equal(6, System.IO.Directory.GetFiles(INISettings.gszStimulusDir).Length);
        }
    }
}
