/*
 * Edits the experiment settings kept in `INISettings`. Each time the dialog is shown, it fills the
 * type list, the constant and variable tables and the text boxes from those settings, with
 * `mblnFilling` set so that the change handlers ignore edits made by code. Choosing a type writes
 * it at once, calls the type callback and refills the tables. OK calls `ApplySettings`, which
 * checks every entry first and writes only when all pass. After writing, it empties the stimulus
 * folder and calls the set callback. The owner registers the four callbacks through the setters;
 * any that is left unset is skipped.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace ExpSuite
{
    // the experiment's settings: type, constants, variables, breaks, repetitions and amplitudes
    internal class frmSettings : Form
    {
        /// <summary>
        /// `DropDownList` allows only listed types, and the selected index is used directly as
        /// `glExpType`.
        /// </summary>
        internal readonly ComboBox cmbExpType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        internal readonly DataGridView grdConstants = new DataGridView();
        internal readonly DataGridView grdVariables = new DataGridView();
        internal readonly TextBox txtRepetition = new TextBox();
        internal readonly TextBox txtPreStimBreak = new TextBox();
        internal readonly TextBox txtAmpLeft = new TextBox();
        internal readonly TextBox txtAmpRight = new TextBox();
        /// <summary>
        /// Each callback stays null until its setter is called, and `?.Invoke` skips it while it is
        /// null.
        /// </summary>
        private Action mOnSet, mOnLoad, mOnChange;
        private Action<int> mOnExpType;
        /// <summary>
        /// `mblnFilling` is true while code fills the controls, so that the change handlers skip
        /// those fills.
        /// </summary>
        private bool mblnFilling;

        public frmSettings()
        {
            Text = "Settings";
            ClientSize = new Size(860, 600);
            StartPosition = FormStartPosition.CenterParent;
            Button cmdOK = new Button { Text = "OK", Location = new Point(650, 560), Size = new Size(90, 30) };
            // Cancel closes the dialog through its `DialogResult`. OK has none, so the dialog
            // stays open until `cmdOK_Click` sets one after the entries pass.
            Button cmdCancel = new Button { Text = "Cancel", Location = new Point(750, 560), Size = new Size(90, 30), DialogResult = DialogResult.Cancel };
            cmdOK.Click += cmdOK_Click;
            AcceptButton = cmdOK;
            CancelButton = cmdCancel;
            cmbExpType.SetBounds(130, 10, 300, 25);
            cmbExpType.SelectedIndexChanged += cmbExpType_SelectedIndexChanged;
            // The arguments are the top, the height and the column headers; only the second column
            // can be edited.
            Table(grdConstants, 45, 300, "Constant", "Value", "Unit", "Description");
            Table(grdVariables, 355, 150, "Variable", "Values (separated by ';')", "Default", "Description");
            grdConstants.CellValueChanged += Table_CellValueChanged;
            grdVariables.CellValueChanged += Table_CellValueChanged;
            Controls.AddRange(new Control[] { Caption("Experiment type:", 10, 13), cmbExpType, grdConstants, grdVariables,
                Caption("Repetitions:", 10, 518), txtRepetition, Caption("Pre-stimulus break (ms):", 220, 518), txtPreStimBreak,
                Caption("Amplitude left (dB FS):", 10, 553), txtAmpLeft, Caption("Amplitude right (dB FS):", 290, 553), txtAmpRight, cmdOK, cmdCancel });
            txtRepetition.SetBounds(110, 515, 80, 25);
            txtPreStimBreak.SetBounds(400, 515, 80, 25);
            txtAmpLeft.SetBounds(180, 550, 80, 25);
            txtAmpRight.SetBounds(470, 550, 80, 25);
        }

        public void SetOnSetCallback(Action callback) => mOnSet = callback;

        public void SetOnLoadCallback(Action callback) => mOnLoad = callback;

        public void SetOnChangeCallback(Action callback) => mOnChange = callback;

        public void SetOnExpTypeCallback(Action<int> callback) => mOnExpType = callback;

        // each time the dialog shows, it shows the settings in force
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // The handler also runs when the dialog hides, and then does nothing.
            if (!Visible) return;
            // The load callback runs before the controls are filled, so whatever it writes to
            // `INISettings` is shown.
            mOnLoad?.Invoke();
            mblnFilling = true;
            cmbExpType.Items.Clear();
            // The list stops at the first null name.
            for (int i = 0; i < FWintern.gszExpTypeNames.Length && FWintern.gszExpTypeNames[i] != null; i++)
                cmbExpType.Items.Add(FWintern.gszExpTypeNames[i]);
            // Setting `SelectedIndex` raises `SelectedIndexChanged`, which is ignored here because
            // `mblnFilling` is set.
            cmbExpType.SelectedIndex = INISettings.glExpType;
            txtRepetition.Text = Proc.TStr(INISettings.glRepetition);
            txtPreStimBreak.Text = Proc.TStr(INISettings.glPreStimBreak);
            FillTables();
            mblnFilling = false;
        }

        internal void FillTables()
        {
            // The method sets and clears the flag itself, because the type handler calls it
            // outside `OnVisibleChanged`.
            mblnFilling = true;
            grdConstants.Rows.Clear();
            for (int i = 0; i < INISettings.gconstExp.Length; i++)
            {
                FWintern.ExpConstant c = INISettings.gconstExp[i];
                // Disabled entries get no row. Each row's `Tag` keeps its array index, because
                // skipping makes row numbers differ: with entry 1 disabled, grid row 1 holds entry
                // 2 and has `Tag` 2.
                if ((c.Flags & FWintern.VariableFlags.vfDisabled) != 0) continue;
                grdConstants.Rows[grdConstants.Rows.Add(c.szName, c.varValue, c.szUnit, c.szDescription)].Tag = i;
            }
            grdVariables.Rows.Clear();
            for (int i = 0; i < INISettings.gvarExp.Length; i++)
            {
                FWintern.ExpVariable v = INISettings.gvarExp[i];
                if ((v.Flags & FWintern.VariableFlags.vfDisabled) != 0) continue;
                // A variable's values are joined with ';', so {"1","2"} shows as "1;2" and null
                // shows as empty.
                string szValues = v.varValue == null ? "" : string.Join(";", v.varValue);
                grdVariables.Rows[grdVariables.Rows.Add(v.szName, szValues, v.szDefault, v.szDescription)].Tag = i;
            }
            // Only the first left and right frequency parameter's amplitude is shown and edited.
            txtAmpLeft.Text = Proc.TStr(INISettings.gfreqParL[0].sAmp);
            txtAmpRight.Text = Proc.TStr(INISettings.gfreqParR[0].sAmp);
            mblnFilling = false;
        }

        private void cmbExpType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (mblnFilling) return;
            // The type takes effect at once, before OK is pressed.
            INISettings.glExpType = cmbExpType.SelectedIndex;
            mOnExpType?.Invoke(INISettings.glExpType);
            // The tables are refilled after the callback, so that whatever the callback changed is
            // shown.
            FillTables();
            FWintern.ItemList.SetOptimalColWidth();
        }

        private void Table_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Only user edits reach the change callback.
            if (!mblnFilling) mOnChange?.Invoke();
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            string szError = ApplySettings();
            if (szError.Length > 0)
            {
                Interaction.MsgBox(szError, MsgBoxStyle.Exclamation, "Settings");
                return;
            }
            // Setting `DialogResult` closes the modal dialog, and `ShowDialog` returns OK.
            DialogResult = DialogResult.OK;
        }

        // checks the entries and, when they are fine, puts them in force; returns "" or the error
        internal string ApplySettings()
        {
            string szError = "";
            // The first pass only checks and collects one error line per bad entry.
            foreach (DataGridViewRow row in grdConstants.Rows)
            {
                FWintern.ExpConstant c = INISettings.gconstExp[(int)row.Tag];
                string szValue = Convert.ToString(row.Cells[1].Value).Trim();
                // Empty values, and constants with neither the numeric nor the integer flag, are
                // not checked.
                if (szValue.Length == 0 || (c.Flags & (FWintern.VariableFlags.vfNumeric | FWintern.VariableFlags.vfInteger)) == 0) continue;
                // The invariant culture needs a dot, so "2.5" parses and "2,5" does not. Only the
                // first failing rule is reported: with the integer flag "2.0" passes and "2.5"
                // fails. The minimum and maximum are inclusive and are checked only when their
                // flags are set.
                if (!double.TryParse(szValue, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
                    szError += c.szName + ": '" + szValue + "' is not a number\r\n";
                else if ((c.Flags & FWintern.VariableFlags.vfInteger) != 0 && d != Math.Round(d))
                    szError += c.szName + ": " + szValue + " is not a whole number\r\n";
                else if ((c.Flags & FWintern.VariableFlags.vfMinimum) != 0 && d < c.dMin)
                    szError += c.szName + ": " + szValue + " is below the minimum " + Proc.TStr(c.dMin) + "\r\n";
                else if ((c.Flags & FWintern.VariableFlags.vfMaximum) != 0 && d > c.dMax)
                    szError += c.szName + ": " + szValue + " is above the maximum " + Proc.TStr(c.dMax) + "\r\n";
            }
            // Each box must parse as a whole number text, so an empty box is reported as '' is not
            // a number.
            foreach (TextBox txt in new[] { txtRepetition, txtPreStimBreak, txtAmpLeft, txtAmpRight })
            {
                if (!double.TryParse(txt.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                    szError += "'" + txt.Text + "' is not a number\r\n";
            }
            // Nothing is written unless every check passed, so settings are never half applied.
            if (szError.Length > 0) return szError;

            foreach (DataGridViewRow row in grdConstants.Rows)
            {
                string szValue = Convert.ToString(row.Cells[1].Value).Trim();
                // An empty value becomes null.
                INISettings.gconstExp[(int)row.Tag].varValue = szValue.Length == 0 ? null : szValue;
            }
            foreach (DataGridViewRow row in grdVariables.Rows)
            {
                string szValue = Convert.ToString(row.Cells[1].Value).Trim();
                // Variables are split on ';' and each part is trimmed, so " 1; 2 ;3" gives
                // {"1","2","3"}. Their values are not checked.
                INISettings.gvarExp[(int)row.Tag].varValue = szValue.Length == 0 ? null : Array.ConvertAll(Strings.Split(szValue, ";"), sz => sz.Trim());
            }
            // `Val` reads the leading number and the cast truncates, so "2.9" gives 2 repetitions.
            INISettings.glRepetition = (int)Conversion.Val(txtRepetition.Text);
            INISettings.glPreStimBreak = (int)Conversion.Val(txtPreStimBreak.Text);
            INISettings.gfreqParL[0].sAmp = Conversion.Val(txtAmpLeft.Text);
            INISettings.gfreqParR[0].sAmp = Conversion.Val(txtAmpRight.Text);
            // The stimulus folder is emptied after the new values are written and before the set
            // callback runs.
            STIM.ClearStimulationFolder();
            mOnSet?.Invoke();
            return "";
        }

        private static Label Caption(string szText, int x, int y) => new Label { Text = szText, Location = new Point(x, y), AutoSize = true };

        private void Table(DataGridView grd, int y, int lHeight, params string[] szColumns)
        {
            grd.SetBounds(10, y, 840, lHeight);
            grd.AllowUserToAddRows = false;
            grd.RowHeadersVisible = false;
            foreach (string sz in szColumns) grd.Columns.Add(sz, sz);
            // Only the value column, index 1, is editable.
            for (int j = 0; j < szColumns.Length; j++) grd.Columns[j].ReadOnly = j != 1;
            grd.Columns[0].Width = 200;
            // The description column fills the remaining width.
            grd.Columns[3].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        }
    }
}
