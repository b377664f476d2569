/*
 * Shows the listener's screens and collects inputs into a queue, each with the time it arrived.
 * Init builds the response buttons and interval lights, SetResponseButtons and SetResponseKeys
 * place and bind them, and the Show methods switch between blank, start, next, stimulus and end
 * screens. Inputs are only queued between EnableResponse and DisableResponse; the caller drains
 * them with GetResponse while message pumping, as in FWintern.WaitHP, runs the click and key
 * handlers. mlScreen records which text screen is up, so Start and Next count only on their own
 * screen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ExpSuite
{
    // the listener's screen: request text, interval lights, response buttons and keys;
    // GetResponse hands over the inputs: response i -> i, Start -> 256, Next -> 257, Cancel or Escape -> 258
    internal class frmExp : Form
    {
        [Flags]
        public enum EXPFLAGS
        {
            expVisual = 1,
            expOutput = 2,
            expSound = 4
        }

        /// <summary>
        /// Shown only for mode 5; Init sets its visibility.
        /// </summary>
        public TrackBar Mode5TrackBar = new TrackBar();
        public int glMouseWheelStepSize = 1;

        private readonly Label lblRequest = new Label();
        private readonly Label lblText = new Label();
        private readonly Label lblProgress = new Label();
        private readonly ProgressBar prgProgress = new ProgressBar();
        private readonly Button cmdStart = new ResponseButton();
        private readonly Button cmdNext = new ResponseButton();
        private readonly Button cmdCancel = new ResponseButton();
        /// <summary>
        /// One button per response; Init replaces them and disposes the old ones.
        /// </summary>
        internal Button[] cmdResponse = new Button[0];
        private Label[] lblVisu = new Label[0];
        /// <summary>
        /// Button slot per response, -1 for hidden; Arrange uses the largest slot to size the row.
        /// </summary>
        private int[] mlButtonSlot = new int[0];
        private int[] mlKeys = new int[0];
        /// <summary>
        /// Start and Next buttons and keys; all 0 after Init until set again.
        /// </summary>
        private int mlStartSlot, mlNextSlot, mlStartKey, mlNextKey;
        private string mszStartText = "";
        private string mszEndText = "";
        private bool mblnKeys, mblnButtons;
        /// <summary>
        /// 0 on blank and stimulus screens, 256 on the start screen, 257 on the next screen, the
        /// same codes GetResponse reports.
        /// </summary>
        private int mlScreen;
        private EXPFLAGS mlFlags;
        /// <summary>
        /// First in, first out, so GetResponse hands over inputs in the order they came.
        /// </summary>
        private readonly Queue<KeyValuePair<int, DateTime>> mResponses = new Queue<KeyValuePair<int, DateTime>>();

        public frmExp()
        {
            Text = "Experiment";
            StartPosition = FormStartPosition.Manual;
            // With KeyPreview the form sees every key before any control, which ResponseKey relies
            // on.
            KeyPreview = true;
            ClientSize = new Size(900, 500);
            Font = new Font(FontFamily.GenericSansSerif, 12F);
            lblRequest.TextAlign = ContentAlignment.MiddleCenter;
            lblText.TextAlign = ContentAlignment.MiddleCenter;
            lblText.Font = new Font(FontFamily.GenericSansSerif, 16F, FontStyle.Bold);
            Mode5TrackBar.TickStyle = TickStyle.None;
            Mode5TrackBar.Visible = false;
            Mode5TrackBar.MouseWheel += Mode5TrackBar_MouseWheel;
            // Start and Next clicks are gated by the key flag, not the button flag, so they count
            // even when response buttons are off.
            cmdStart.Click += (s, e) => Answer(mlScreen == 256 && mblnKeys, 256);
            cmdNext.Click += (s, e) => Answer(mlScreen == 257 && mblnKeys, 257);
            // Cancel counts on any screen while inputs are enabled.
            cmdCancel.Click += (s, e) => Answer(mblnKeys, 258);
            Controls.AddRange(new Control[] { lblRequest, lblText, Mode5TrackBar, lblProgress, prgProgress, cmdStart, cmdNext, cmdCancel });
            // Sets the default texts of Start, Next and Cancel.
            SetResponseNames(new string[0]);
            ShowBlank();
        }

        public string Init(int lMode, int lAFC, int lIFC, EXPFLAGS lFlags)
        {
            // Disposing removes the old controls from the form before the new ones are added.
            foreach (Control c in cmdResponse) c.Dispose();
            foreach (Control c in lblVisu) c.Dispose();
            cmdResponse = new Button[lAFC];
            mlButtonSlot = new int[lAFC];
            mlKeys = new int[lAFC];
            for (int i = 0; i < lAFC; i++)
            {
                // A copy per pass: handlers capturing the loop variable would all see its final
                // value, lAFC.
                int lResponse = i;
                cmdResponse[i] = new ResponseButton { Text = Proc.TStr(i + 1), Visible = false };
                cmdResponse[i].Click += (s, e) => Answer(mblnButtons, lResponse);
                // By default response i sits in slot i, left to right.
                mlButtonSlot[i] = i;
            }
            lblVisu = new Label[lIFC];
            for (int i = 0; i < lIFC; i++)
                lblVisu[i] = new Label { Text = Proc.TStr(i + 1), TextAlign = ContentAlignment.MiddleCenter, BorderStyle = BorderStyle.FixedSingle, Visible = false };
            Controls.AddRange(cmdResponse);
            Controls.AddRange(lblVisu);
            Mode5TrackBar.Visible = lMode == 5;
            mlFlags = lFlags;
            mlStartSlot = 0;
            mlNextSlot = 0;
            mlStartKey = 0;
            mlNextKey = 0;
            // Inputs are off after Init until EnableResponse is called, and the queue is emptied.
            DisableResponse();
            ShowBlank();
            return "";
        }

        public void SetResponseNames(string[] varNames, string szStart = "Start", string szNext = "Next", string szCancel = "Cancel")
        {
            // Extra names beyond the buttons are ignored; buttons without a name keep their text.
            for (int i = 0; i < cmdResponse.Length && i < varNames.Length; i++) cmdResponse[i].Text = varNames[i];
            cmdStart.Text = szStart;
            cmdNext.Text = szNext;
            cmdCancel.Text = szCancel;
        }

        // varButtons[i]: slot of response i's button (-1: hidden), slots laid out from left to right
        public string SetResponseButtons(int[] varButtons, int lStart, int lNext)
        {
            if (varButtons.Length > cmdResponse.Length) return "More buttons than responses";
            // A shorter array sets only the first slots; the rest keep their earlier values.
            Array.Copy(varButtons, mlButtonSlot, varButtons.Length);
            mlStartSlot = lStart;
            mlNextSlot = lNext;
            // Arrange runs now so the new slots take effect at once.
            Arrange();
            return "";
        }

        // varKeys[i]: key of response i (0: none)
        public string SetResponseKeys(int[] varKeys, int lStartKey, int lNextKey)
        {
            if (varKeys.Length > mlKeys.Length) return "More keys than responses";
            // Like the button slots, entries beyond varKeys keep their earlier keys.
            Array.Copy(varKeys, mlKeys, varKeys.Length);
            mlStartKey = lStartKey;
            mlNextKey = lNextKey;
            return "";
        }

        public void SetVisuCaption(string[] varCaptions)
        {
            for (int i = 0; i < lblVisu.Length && i < varCaptions.Length; i++) lblVisu[i].Text = varCaptions[i];
        }

        public void SetRequestText(string szText, Color color)
        {
            lblRequest.Text = szText;
            // Color.Empty stands for the default text color; ShowText does the same.
            lblRequest.ForeColor = color.IsEmpty ? SystemColors.ControlText : color;
        }

        public void SetStartOfExperimentText(string szText) => mszStartText = szText;

        public void SetEndOfExperimentText(string szText) => mszEndText = szText;

        public void SetSize(int lLeft, int lWidth, int lTop, int lHeight)
        {
            // A width or height of 0 or less leaves the form where it is.
            if (lWidth > 0 && lHeight > 0) SetBounds(lLeft, lTop, lWidth, lHeight);
        }

        public void SetProgress(int lPercent, ref string szText)
        {
            // Clamped to the bar's default range: -5 shows 0, 130 shows 100.
            prgProgress.Value = Math.Max(0, Math.Min(100, lPercent));
            lblProgress.Text = szText;
        }

        public void ShowBlankScreen(bool blnOnTop)
        {
            TopMost = blnOnTop;
            ShowBlank();
            Show();
            // Activate brings the form to the front so the keys reach it.
            Activate();
        }

        public void ShowStartScreen() => ShowText(mszStartText, Color.Empty, 256);

        public void ShowNextScreen(string szText, Color color) => ShowText(szText, color, 257);

        public void ShowEndScreen() => ShowText(mszEndText, Color.Empty, 0);

        // lights the interval lInterval (256: none) and shows the response buttons
        public void ShowStimScreen(int lInterval, int lFlags)
        {
            ShowBlank();
            // No light matches 256 unless there are more than 256 intervals, so 256 lights none.
            for (int i = 0; i < lblVisu.Length; i++)
            {
                // Lights appear only with the expVisual flag from Init.
                lblVisu[i].Visible = (mlFlags & EXPFLAGS.expVisual) != 0;
                lblVisu[i].BackColor = i == lInterval ? Color.Yellow : SystemColors.Control;
            }
            // Hidden buttons (slot -1) stay hidden; Enabled is left to EnableResponse.
            for (int i = 0; i < cmdResponse.Length; i++) cmdResponse[i].Visible = mlButtonSlot[i] >= 0;
        }

        // accepts keys, and with blnButtons the response buttons too
        public void EnableResponse(bool blnButtons)
        {
            // Keys are always accepted once enabled; buttons only with blnButtons.
            mblnKeys = true;
            mblnButtons = blnButtons;
            foreach (Button c in cmdResponse) c.Enabled = blnButtons;
        }

        public void DisableResponse()
        {
            mblnKeys = false;
            mblnButtons = false;
            foreach (Button c in cmdResponse) c.Enabled = false;
            // Emptying the queue drops inputs given before the next EnableResponse.
            mResponses.Clear();
        }

        // hands over the next input; leaves both unchanged when there is none
        public void GetResponse(ref int wParam, ref DateTime dt)
        {
            // An empty queue leaves the caller's values, so callers need a value to detect that
            // nothing came.
            if (mResponses.Count == 0) return;
            KeyValuePair<int, DateTime> response = mResponses.Dequeue();
            wParam = response.Key;
            dt = response.Value;
        }

        // a key of the listener; on the start or next screen the start or next key comes first
        internal bool ResponseKey(Keys key)
        {
            int lKey = (int)key;
            // Escape means Cancel on every screen.
            if (key == Keys.Escape) return Answer(mblnKeys, 258);
            // Checked before the response keys, so on the start screen a key shared with a
            // response counts as Start.
            if (mlScreen == 256 && lKey == mlStartKey) return Answer(mblnKeys, 256);
            if (mlScreen == 257 && lKey == mlNextKey) return Answer(mblnKeys, 257);
            int i = Array.IndexOf(mlKeys, lKey);
            // Key 0 never matches; with one key on several responses the lowest index wins.
            return lKey != 0 && i >= 0 && Answer(mblnKeys, i);
        }

        // the keys come through the form's key preview, as Application.DoEvents dispatches them
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Answer always returns true, so every mapped key is swallowed, even while inputs are
            // off.
            if (ResponseKey(e.KeyCode)) e.SuppressKeyPress = true;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Arrange();
        }

        private bool Answer(bool blnAccepted, int lResponse)
        {
            // The time is taken when the event runs, which under DoEvents is when the message is
            // pumped.
            if (blnAccepted) mResponses.Enqueue(new KeyValuePair<int, DateTime>(lResponse, DateTime.Now));
            return true;
        }

        internal void Mode5TrackBar_MouseWheel(object sender, MouseEventArgs e)
        {
            // One notch moves by glMouseWheelStepSize in its direction, clamped to the bar's
            // range: value 10, step 2, delta -120 gives 8.
            int lValue = Mode5TrackBar.Value + Math.Sign(e.Delta) * glMouseWheelStepSize;
            Mode5TrackBar.Value = Math.Max(Mode5TrackBar.Minimum, Math.Min(Mode5TrackBar.Maximum, lValue));
            // Marking the event handled keeps the bar from also applying its own scroll.
            if (e is HandledMouseEventArgs h) h.Handled = true;
        }

        // a button that takes no focus, so that the keys reach the form
        private class ResponseButton : Button
        {
            public ResponseButton()
            {
                SetStyle(ControlStyles.Selectable, false);
            }
        }

        private void ShowText(string szText, Color color, int lScreen)
        {
            ShowBlank();
            lblText.Text = szText;
            lblText.ForeColor = color.IsEmpty ? SystemColors.ControlText : color;
            lblText.Visible = true;
            cmdStart.Visible = lScreen == 256;
            cmdNext.Visible = lScreen == 257;
            // Set last, because ShowBlank resets mlScreen to 0.
            mlScreen = lScreen;
        }

        private void ShowBlank()
        {
            // Only the request text, progress, Cancel and the track bar stay as they were.
            mlScreen = 0;
            lblText.Visible = false;
            cmdStart.Visible = false;
            cmdNext.Visible = false;
            foreach (Control c in cmdResponse) c.Visible = false;
            foreach (Control c in lblVisu) c.Visible = false;
        }

        private void Arrange()
        {
            int w = ClientSize.Width, h = ClientSize.Height;
            lblRequest.SetBounds(10, 10, w - 20, 140);
            for (int i = 0; i < lblVisu.Length; i++)
                lblVisu[i].SetBounds((w - 70 * lblVisu.Length) / 2 + 70 * i, 160, 60, 40);
            Mode5TrackBar.SetBounds(20, 215, w - 40, 45);
            lblText.SetBounds(10, 265, w - 20, h - 395);
            // At least seven equal slots, more when a slot index needs them.
            int lSlots = 7;
            foreach (int lSlot in mlButtonSlot) lSlots = Math.Max(lSlots, lSlot + 1);
            lSlots = Math.Max(lSlots, Math.Max(mlStartSlot, mlNextSlot) + 1);
            // E.g. a 900 px wide client with 7 slots gives 125 px per slot; slot 2 starts at 262
            // with a width of 121.
            int lWidth = (w - 20) / lSlots;
            for (int i = 0; i < cmdResponse.Length; i++)
                cmdResponse[i].SetBounds(10 + Math.Max(mlButtonSlot[i], 0) * lWidth + 2, h - 120, lWidth - 4, 50);
            cmdStart.SetBounds(10 + mlStartSlot * lWidth + 2, h - 120, lWidth - 4, 50);
            cmdNext.SetBounds(10 + mlNextSlot * lWidth + 2, h - 120, lWidth - 4, 50);
            prgProgress.SetBounds(10, h - 50, 200, 20);
            lblProgress.SetBounds(220, h - 50, w - 350, 30);
            cmdCancel.SetBounds(w - 120, h - 55, 110, 40);
        }
    }
}
