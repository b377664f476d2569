using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using ExpSuite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExpSuite.Tests
{
    // the program as it starts, set to one experiment type, with short stimuli and no breaks
    internal static class Lab
    {
        public static frmMain Main => ExpSuite.My.MyProject.Forms.frmMain;
        public static frmExp Exp => ExpSuite.My.MyProject.Forms.frmExp;

        public static void Start(int lType)
        {
            Main.Show();
            Application.DoEvents();
            INISettings.glExpType = lType;
            EventsSettings.OnExpTypeChange(lType);
            INISettings.glRepetition = 1;
            INISettings.glPreStimBreak = 0;
            INISettings.glInterStimBreak = 0;
            INISettings.gszStimulusDir = Path.Combine(Path.GetTempPath(), "expsuite-tests", Guid.NewGuid().ToString("N"));
            FWintern.gblnCancel = false;
            Events.GlobalVariables.randomchoice = 0;
            Output.Disconnect();
        }

        public static void Constant(int i, string szValue) => INISettings.gconstExp[i].varValue = szValue;

        public static void Variable(int i, params string[] szValues) => INISettings.gvarExp[i].varValue = szValues;

        // a player stand-in on a free loopback port, connected
        public static void Connect()
        {
            INIOptions.glPlayerPort = ((IPEndPoint)Player.Player.Start(0).LocalEndpoint).Port;
            Assert.Equal("", Output.Connect());
        }
    }
}
