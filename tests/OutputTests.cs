using System.Diagnostics;
using ExpSuite;
using Xunit;

namespace ExpSuite.Tests
{
    public class OutputTests
    {
        [Fact]
        public void PlayerAnswersWaitWhenTheStimulusHasPlayed()
        {
            Lab.Start(0);
            Lab.Connect();
            int lRow = 0;
            string szLeft = Create.CreateStimFileName(ref lRow, 0), szRight = Create.CreateStimFileName(ref lRow, 1);
            Events.OnCreateItemList();
            Assert.Equal("", Create.CreateStimulus(0, 0, 1, szLeft));
            Assert.Equal("", Create.CreateStimulus(0, 1, 1, szRight));
            Assert.Equal("", Output.Send("/DAC/SetVol/0", 64.8));
            Assert.Equal("", Output.LoadStimulationFile(szLeft, szRight));
            Stopwatch sw = Stopwatch.StartNew();
            Assert.Equal("", Output.StartStimulation());
            Assert.Equal("", Output.WaitForReady(2000));
            Assert.InRange(sw.ElapsedMilliseconds, 290, 1500);
            Assert.NotEqual("", Output.WaitForReady(2000));
        }

        [Fact]
        public void MissingFileComesBackAsError()
        {
            Lab.Start(0);
            Lab.Connect();
            Assert.Equal("File not found: missing_L.wav", Output.LoadStimulationFile("missing_L.wav", "missing_R.wav"));
            Assert.Equal("", Output.Send("/DAC/SetVol/1", 0));
        }

        [Fact]
        public void ErrorsComeBackAsTextWhenNothingListens()
        {
            Lab.Start(0);
            Assert.Equal("Player not connected", Output.StartStimulation());
            System.Net.Sockets.TcpListener free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            INIOptions.glPlayerPort = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Assert.Contains("not reached", Output.Connect());
            Events.OnCreateItemList();
            int lRow = 0, lTO = 0;
            string szLeft = "", szRight = "";
            Assert.Equal("Stimulate Selected Item: Player not connected", Events.OnStimulateSelected(ref lRow, ref lTO, ref szLeft, ref szRight));
        }
    }
}
