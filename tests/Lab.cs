using System;
using System.IO;
using System.Linq;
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

        // the settings dialog as it shows
        public static frmSettings Settings()
        {
            Start(0);
            frmSettings dlg = ExpSuite.My.MyProject.Forms.frmSettings;
            dlg.Hide();
            dlg.Show();
            Application.DoEvents();
            return dlg;
        }

        // the listener's screen as Show Experiment Screen opens it
        public static frmExp ShowExp(int lType)
        {
            Start(lType);
            Main.ShowExperimentScreen();
            Application.DoEvents();
            return Exp;
        }

        // the next input that the listener's screen hands over, -1 when there is none
        public static int Response()
        {
            int wParam = -1;
            DateTime dt = DateTime.MinValue;
            Exp.GetResponse(ref wParam, ref dt);
            return wParam;
        }

        // the samples of a 16-bit mono WAV file
        public static double[] Samples(string szFile)
        {
            byte[] data = File.ReadAllBytes(szFile);
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(data, 0, 4));
            Assert.Equal(48000, BitConverter.ToInt32(data, 24));
            Assert.Equal(16, BitConverter.ToInt16(data, 34));
            return Enumerable.Range(0, (data.Length - 44) / 2).Select(j => BitConverter.ToInt16(data, 44 + 2 * j) / 32767.0).ToArray();
        }

        public static double Correlation(string szLeft, string szRight)
        {
            double[] l = Samples(szLeft), r = Samples(szRight);
            return l.Zip(r, (a, b) => a * b).Sum() / Math.Sqrt(l.Sum(a => a * a) * r.Sum(b => b * b));
        }

        public static bool AllFinished() => Enumerable.Range(0, FWintern.ItemList.ItemCount).All(i => FWintern.ItemList.get_ItemStatus(i, "") == clsItemList.Status.FinishedOK);

        public static void Constant(int i, string szValue) => INISettings.gconstExp[i].varValue = szValue;

        public static void Variable(int i, params string[] szValues) => INISettings.gvarExp[i].varValue = szValues;

        // a listener who presses the keys again and again while the program waits
        public static Timer Listen(Func<Keys[]> keys)
        {
            Timer timer = new Timer { Interval = 20 };
            timer.Tick += (s, e) =>
            {
                foreach (Keys key in keys()) Exp.ResponseKey(key);
            };
            timer.Start();
            return timer;
        }

        // runs the experiment from the first row with such a listener; returns its error
        public static string Run(Func<Keys[]> keys)
        {
            Main.ShowExperimentScreen();
            using (Listen(keys))
            {
                int lRow = 0;
                FWintern.ItemList.ItemIndex = 0;
                return Events.OnStartExperiment(ref lRow);
            }
        }

        public static string Run(params Keys[] keys) => Run(() => keys);

        // a player stand-in on a free loopback port, connected
        public static void Connect()
        {
            INIOptions.glPlayerPort = ((IPEndPoint)Player.Player.Start(0).LocalEndpoint).Port;
            Assert.Equal("", Output.Connect());
        }
    }
}
