/*
 * Runs the experimenter's main window, which hands each menu job to `Run` and shows the shared
 * item list and the status bar. `Run` queues a job with `BeginInvoke`, clears the shared flag
 * `FWintern.gblnCancel`, calls the job and shows its exception message. The jobs mostly call hooks
 * on `ExpSuite.Events` and read or write the shared state in `INISettings` and `FWintern`.
 * `ShowItemList` rebuilds the grid from `FWintern.ItemList`, and `ShowItem` refreshes one row of
 * it. The Escape key and the Cancel menu only set the cancel flag that `Run` clears before every
 * job.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace ExpSuite
{
    // the experimenter's window: a menu for every job, the item list, status, progress and output lights
    internal class frmMain : Form
    {
        /// <summary>
        /// The grid is read-only and shows one row per item, with the item's status in the row
        /// header.
        /// </summary>
        internal readonly DataGridView grdItemList = new DataGridView();
        private readonly MenuStrip mnuMain = new MenuStrip();
        /// <summary>
        /// This item is kept as a field so that `SetResultList` can rename it later. Its text stays
        /// empty until that happens.
        /// </summary>
        internal readonly ToolStripMenuItem mnuResult = new ToolStripMenuItem();
        private readonly StatusStrip staMain = new StatusStrip();
        /// <summary>
        /// `Spring` lets the text take all free width, which pushes the progress bar and the two
        /// output lights to the right end of the strip.
        /// </summary>
        internal readonly ToolStripStatusLabel lblStatus = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
        private readonly ToolStripProgressBar prgProgress = new ToolStripProgressBar();
        /// <summary>
        /// Index 0 is the left channel and index 1 the right; `SetOutputStatus` indexes this array
        /// directly.
        /// </summary>
        private readonly ToolStripStatusLabel[] lblOutput = { new ToolStripStatusLabel("Left"), new ToolStripStatusLabel("Right") };

        public frmMain()
        {
            Text = "ExpSuite";
            ClientSize = new Size(900, 560);
            // `KeyPreview` lets `OnKeyDown` see Escape even while the grid has the focus.
            KeyPreview = true;
            mnuMain.Items.Add(Item("&Settings...", ShowSettings));
            mnuMain.Items.Add(SubMenu("&Item List",
                Item("&Create", CreateItemList),
                Item("&Save...", SaveItemListAs),
                Item("Create &All Stimuli", ExpSuite.Events.OnCreateAllStimuli),
                Item("Stimulate S&elected", StimulateSelected),
                Item("Stimulate A&ll", ExpSuite.Events.OnStimulateAll)));
            mnuMain.Items.Add(SubMenu("&Output",
                Item("&Connect", ConnectOutput),
                Item("&Disconnect", DisconnectOutput)));
            mnuMain.Items.Add(SubMenu("&Experiment",
                Item("Show Experiment &Screen", ShowExperimentScreen),
                Item("&Start", StartExperiment),
                Item("S&napshot", ExpSuite.Events.OnSnapshot)));
            // The result item is wired by hand rather than through `Item`, so that it can stay
            // reachable as `mnuResult`; its click still goes through `Run`.
            mnuResult.Click += Run(ShowResults);
            mnuMain.Items.Add(mnuResult);
            // Cancel does not go through `Run`, because `Run` would clear the cancel flag. It sets
            // the flag at once, without waiting for the menu to close.
            mnuMain.Items.Add(new ToolStripMenuItem("&Cancel (Esc)", null, (s, e) => CancelJob()));
            grdItemList.Dock = DockStyle.Fill;
            grdItemList.ReadOnly = true;
            grdItemList.AllowUserToAddRows = false;
            grdItemList.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grdItemList.MultiSelect = false;
            grdItemList.RowHeadersWidth = 110;
            foreach (ToolStripStatusLabel lbl in lblOutput)
            {
                lbl.BorderSides = ToolStripStatusLabelBorderSides.All;
                lbl.AutoSize = false;
                lbl.Width = 50;
            }
            staMain.Items.Add(lblStatus);
            staMain.Items.Add(prgProgress);
            staMain.Items.AddRange(lblOutput);
            // Docking is laid out from the last-added control to the first. Adding the grid before
            // the menu and status strip means those two take their edges first, and the filling
            // grid gets only the space between them.
            Controls.Add(grdItemList);
            Controls.Add(mnuMain);
            Controls.Add(staMain);
            MainMenuStrip = mnuMain;
            // Both output lights start unlit.
            SetOutputStatus(0, 0);
            SetOutputStatus(1, 0);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ExpSuite.Events.OnLoad();
            // VB `Val` reads only a leading number and gives 0 when there is none, and the cast
            // truncates. For example, "3x" gives 3 and "2.7" gives 2. A value of 0 or 1 makes
            // `CreateItemList` add no copies.
            INISettings.glRepetition = (int)Conversion.Val(ExpSuite.My.MyProject.Forms.frmSettings.txtRepetition.Text);
            FWintern.ItemList.SetOptimalColWidth();
            ShowExpType();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Escape) CancelJob();
        }

        public void SetStatus(string szText)
        {
            lblStatus.Text = szText;
            // `Refresh` repaints the strip at once, so the text shows even while a job running on
            // this thread keeps the window busy.
            staMain.Refresh();
        }

        public void SetProgressbar(double dValue)
        {
            // The value is clamped to 0..100 before rounding, so the bar's range is never left.
            // For example, 142.3 gives 100, -5 gives 0 and 37.6 gives 38.
            prgProgress.Value = (int)Math.Round(Math.Max(0.0, Math.Min(100.0, dValue)));
        }

        // lState 0: off, other values: lit
        public void SetOutputStatus(int lChannel, int lState)
        {
            // Any nonzero state lights the label green.
            lblOutput[lChannel].BackColor = lState == 0 ? SystemColors.Control : Color.LimeGreen;
        }

        // names the menu item that re-calculates the results of the current type
        public void SetResultList(string szName)
        {
            mnuResult.Text = szName;
        }

        // shows the item list's rows, each with its status
        public void ShowItemList()
        {
            clsItemList IL = FWintern.ItemList;
            // Rows and columns are both rebuilt from scratch, so a list whose columns changed
            // shows correctly.
            grdItemList.Rows.Clear();
            grdItemList.Columns.Clear();
            for (int j = 0; j < IL.ColCount; j++)
            {
                string szUnit = IL.get_ColUnit(j);
                // A column with a unit shows it in brackets: name "Level" with unit "dB" gives
                // "Level [dB]".
                grdItemList.Columns.Add("col" + Proc.TStr(j), IL.get_ColName(j) + (szUnit.Length > 0 ? " [" + szUnit + "]" : ""));
                // Sorting is turned off so that grid row i always stays item i, which `ShowItem`
                // and `SelectedRow` rely on.
                grdItemList.Columns[j].SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            for (int i = 0; i < IL.ItemCount; i++)
            {
                // The row is added empty first, because `ShowItem` returns early for rows not yet
                // in the grid.
                grdItemList.Rows.Add();
                ShowItem(i);
            }
            grdItemList.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
            // The guard skips the selection when the index is past the last row, for example on an
            // empty list.
            if (IL.ItemIndex < grdItemList.Rows.Count) grdItemList.CurrentCell = grdItemList.Rows[IL.ItemIndex].Cells[0];
        }

        // shows a row's cells and its status
        public void ShowItem(int lRow)
        {
            // Rows the grid does not have yet are ignored, so callers can report an item before
            // the grid has been built.
            if (lRow >= grdItemList.Rows.Count) return;
            clsItemList IL = FWintern.ItemList;
            DataGridViewRow row = grdItemList.Rows[lRow];
            // Cells are filled by column name, stopping at the smaller of the list's and the row's
            // column counts.
            for (int j = 0; j < IL.ColCount && j < row.Cells.Count; j++) row.Cells[j].Value = IL.get_Item(lRow, IL.get_ColName(j));
            clsItemList.Status status = IL.get_ItemStatus(lRow, "");
            row.HeaderCell.Value = status.ToString();
            // Processing shows yellow, finished OK green and finished with an error pink; every
            // other status keeps the default colour.
            row.DefaultCellStyle.BackColor = status == clsItemList.Status.Processing ? Color.Yellow :
                status == clsItemList.Status.FinishedOK ? Color.PaleGreen : status == clsItemList.Status.FinishedError ? Color.LightPink : Color.Empty;
            // The row is invalidated so that it repaints with its new values and colour.
            grdItemList.InvalidateRow(lRow);
        }

        private static ToolStripMenuItem SubMenu(string szText, params ToolStripItem[] items)
        {
            ToolStripMenuItem mnu = new ToolStripMenuItem(szText);
            mnu.DropDownItems.AddRange(items);
            return mnu;
        }

        // every job starts with the cancel flag reset, once the menu has closed, so that keys reach the listener's screen;
        // an exception of the job is shown, as Program.Main shows the others
        private EventHandler Run(Action job)
        {
            // `BeginInvoke` runs the job on this form's thread after the click handler has
            // returned.
            return (s, e) => BeginInvoke(() =>
            {
                // The flag is cleared right before the job, so a Cancel given earlier does not
                // stop the new job.
                FWintern.gblnCancel = false;
                try
                {
                    job();
                }
                catch (Exception ex)
                {
                    // Only the message is shown and the job simply ends; the exception goes no
                    // further.
                    ShowError(ex.Message, "Error");
                }
            });
        }

        private ToolStripMenuItem Item(string szText, Action job) => new ToolStripMenuItem(szText, null, Run(job));

        private void ShowSettings()
        {
            // The status line is refreshed only on OK. After Cancel it keeps showing the type that
            // was shown before.
            if (ExpSuite.My.MyProject.Forms.frmSettings.ShowDialog(this) == DialogResult.OK) ShowExpType();
        }

        /// <summary>
        /// `glExpType` is used directly as the index into the type names.
        /// </summary>
        private void ShowExpType() => SetStatus("Experiment type: " + FWintern.gszExpTypeNames[INISettings.glExpType]);

        internal void CancelJob() => FWintern.gblnCancel = true;

        private static void ShowError(string szError, string szTitle)
        {
            // An empty text means success and shows nothing. Callers can therefore pass any
            // error-returning call straight in.
            if (szError.Length > 0) Interaction.MsgBox(szError, MsgBoxStyle.Critical, szTitle);
        }

        /// <summary>
        /// With no current row, row 0 is used.
        /// </summary>
        private int SelectedRow => grdItemList.CurrentRow == null ? 0 : grdItemList.CurrentRow.Index;

        // empties the stimulus folder, creates the list and repeats its rows as the repetition setting says
        internal void CreateItemList()
        {
            clsItemList IL = FWintern.ItemList;
            // The folder is cleared before the hook runs, so it is emptied even when the hook then
            // fails.
            STIM.ClearStimulationFolder();
            // A nonzero result from the hook ends the job with the status line unchanged.
            if (ExpSuite.Events.OnCreateItemList() != 0) return;
            // The original count is taken once, so only the original rows are copied and copies
            // are never copied again.
            int lCount = IL.ItemCount;
            // For example, 3 items with a repetition of 3 run r = 1 and 2, adding 3 copies each
            // for 9 items. Those copies get the Index values "4" to "9".
            for (int r = 1; r < INISettings.glRepetition; r++)
            {
                for (int i = 0; i < lCount; i++)
                {
                    int q = IL.ItemCount;
                    // The list grows by one item, and then every column of original row i is
                    // copied into the new last row.
                    IL.ItemCount = q + 1;
                    for (int j = 0; j < IL.ColCount; j++) IL.set_Item(q, IL.get_ColName(j), IL.get_Item(i, IL.get_ColName(j)));
                    // The copied Index value is overwritten with the new 1-based position.
                    IL.set_Item(q, "Index", Proc.TStr(q + 1));
                }
            }
            // The current item is reset to the first one.
            IL.ItemIndex = 0;
            IL.SetOptimalColWidth();
            SetStatus("Item list created: " + Proc.TStr(IL.ItemCount) + " items");
        }

        private void SaveItemListAs()
        {
            using (SaveFileDialog dlg = new SaveFileDialog { Filter = "Item list (*.csv)|*.csv", DefaultExt = "csv" })
            {
                // A cancelled dialog does nothing. A successful save passes "" to `ShowError`, so
                // only a failure shows a message box.
                if (dlg.ShowDialog(this) == DialogResult.OK) ShowError(SaveItemList(dlg.FileName), "Save Item List");
            }
        }

        internal string SaveItemList(string szFile)
        {
            // `ItemList.Save` returns "" on success or the error text. The status line changes
            // only on success, and the text is passed back for the caller to show.
            string szError = FWintern.ItemList.Save(szFile);
            if (szError.Length == 0) SetStatus("Item list saved: " + szFile);
            return szError;
        }

        internal void StimulateSelected()
        {
            // The hook gets the selected row (0 when none), a zero and two empty strings by
            // reference. Whatever it writes back into them is not used here.
            int lRow = SelectedRow, lTO = 0;
            string szLeft = "", szRight = "";
            ShowError(ExpSuite.Events.OnStimulateSelected(ref lRow, ref lTO, ref szLeft, ref szRight), "Stimulate Selected");
        }

        internal void ConnectOutput()
        {
            string szError = Output.Connect();
            ShowError(szError, "Connect");
            // On a failed connect the error is shown and `OnConnect` is skipped, so that hook runs
            // only after a successful connect.
            if (szError.Length > 0) return;
            ExpSuite.Events.OnConnect();
            SetStatus("Connected to the player at " + INIOptions.gszPlayerHost + ":" + Proc.TStr(INIOptions.glPlayerPort));
        }

        internal void DisconnectOutput()
        {
            // The hook runs before `Output.Disconnect`, while the output is still connected.
            ExpSuite.Events.OnDisconnect();
            Output.Disconnect();
            SetStatus("Disconnected");
        }

        internal void ShowExperimentScreen()
        {
            // The rectangle is 900 by 560 and sits 20 px below the top, at the right edge of the
            // working area of the last screen in `AllScreens`. For a working area from 0 to 1920,
            // `Left` is 1020.
            Rectangle r = Screen.AllScreens[Screen.AllScreens.Length - 1].WorkingArea;
            Proc.RECT rect = new Proc.RECT { Left = r.Right - 900, Top = r.Top + 20, Width = 900, Height = 560 };
            // Because the arguments are passed by reference, the hook can change the type, the
            // rectangle and the flags in `INISettings` directly.
            ExpSuite.Events.OnExpShow(ref INISettings.glExpType, ref rect, ref INISettings.glExpFlags);
            ExpSuite.My.MyProject.Forms.frmExp.ShowStimScreen(256, 0);
            ExpSuite.My.MyProject.Forms.frmExp.Activate();
        }

        internal void StartExperiment()
        {
            ShowExperimentScreen();
            // The selected row becomes the item list's current index before the hook starts, and
            // the hook gets it by reference.
            int lRow = SelectedRow;
            FWintern.ItemList.ItemIndex = lRow;
            string szError = ExpSuite.Events.OnStartExperiment(ref lRow);
            ShowError(szError, "Start Experiment");
            // The end screen appears only when the hook returned no error and no cancel was
            // requested during the run.
            if (szError.Length == 0 && !FWintern.gblnCancel) ExpSuite.My.MyProject.Forms.frmExp.ShowEndScreen();
        }

        // re-calculates the results of the current type
        internal void ShowResults()
        {
            clsItemList IL = FWintern.ItemList;
            // Type 1 recalculates all results in one call.
            if (INISettings.glExpType == 1) Result.CalculateResultsExp2();
            // The type test is part of the loop condition, so the loop body runs only for type 5.
            // There, each item that finished OK is recalculated, and every item with an error
            // shows its own message box; because `i` is passed by reference, the callee can move
            // the loop on.
            for (int i = 0; INISettings.glExpType == 5 && i < IL.ItemCount; i++)
            {
                if (IL.get_ItemStatus(i, "") == clsItemList.Status.FinishedOK) ShowError(Result.CalcThrStdForItem(ref i), "Results");
            }
            IL.SetOptimalColWidth();
        }
    }
}
