using System.Linq;
using ExpSuite;
using Xunit;

namespace ExpSuite.Tests
{
    public class SettingsTests
    {
        private static readonly string[][] gszColumns =
        {
            new[] { "Index", "Added frequency", "Number of Harmonics", "Phase index", "Level", "Response", "Mean of response", "Optimal phase", "Description" },
            null,
            new[] { "Index", "ITD", "C-Value", "Start ILD", "Response", "ILD Change", "Description" },
            new[] { "Index", "ITD", "C-Value", "Start IC", "Response", "IC Change", "Description" },
            new[] { "Index", "IC", "C-Value", "Target Position", "Return Value", "Response", "Description" },
            new[] { "Index", "C-Value", "Start SPL", "Dec. Rule", "SPL Responses", "Responses", "Turnarounds", "Thr", "Std", "Description" },
        };

        private static readonly string[][] gszConstants =
        {
            null,
            null,
            new[] { "Start ILD", "Level left", "Level right", "Pointer attenuation", "Play once" },
            new[] { "Pointer ILD", "Level left", "Level right", "Reference attenuation", "Play once" },
            new[] { "Reference as target", "Level left", "Level right", "Reference level offset", "Both target positions" },
            new[] { "Level left", "Level right", "Target level", "Turnarounds", "Turnarounds for Calculation" },
        };

        [Fact]
        public void TypeChangeGivesTheColumnsAndConstantsOfTheType()
        {
            frmSettings dlg = Lab.Settings();
            foreach (int lType in new[] { 2, 3, 4, 5, 0 })
            {
                dlg.cmbExpType.SelectedIndex = lType;
                Assert.Equal(lType, INISettings.glExpType);
                clsItemList IL = FWintern.ItemList;
                Assert.Equal(gszColumns[lType], Enumerable.Range(0, IL.ColCount).Select(IL.get_ColName));
                Assert.Equal(16, INISettings.gconstExp.Length);
                if (lType > 1)
                {
                    Assert.Equal(gszConstants[lType], Enumerable.Range(5, 5).Select(i => INISettings.gconstExp[i].szName));
                    Assert.Equal("300", INISettings.gconstExp[0].varValue);
                    Assert.Equal(4, INISettings.gvarExp.Length);
                }
                int lShown = INISettings.gconstExp.Count(c => (c.Flags & FWintern.VariableFlags.vfDisabled) == 0);
                Assert.Equal(lShown, dlg.grdConstants.Rows.Count);
            }
            Assert.Equal("Number of Harmonics", INISettings.gconstExp[0].szName);
            Assert.Equal(3, INISettings.gvarExp.Length);
        }

        [Fact]
        public void OkRefusesWhatTheFlagsForbid()
        {
            frmSettings dlg = Lab.Settings();
            dlg.cmbExpType.SelectedIndex = 0;
            Assert.Contains("not a number", Check(dlg, "Number of Harmonics", "three"));
            Assert.Contains("below the minimum", Check(dlg, "Number of Harmonics", "2"));
            Assert.Contains("not a whole number", Check(dlg, "Number of phases", "2.5"));
            Assert.Contains("above the maximum", Check(dlg, "C value", "1.5"));
            Assert.Equal("3", INISettings.gconstExp[0].varValue);
            Assert.Equal("", Check(dlg, "C value", "-0.5"));
            Assert.Equal("-0.5", INISettings.gconstExp[8].varValue);
            dlg.txtAmpLeft.Text = "-40";
            dlg.txtRepetition.Text = "x";
            Assert.Contains("'x' is not a number", dlg.ApplySettings());
            dlg.txtRepetition.Text = "2";
            Assert.Equal("", dlg.ApplySettings());
            Assert.Equal(-40.0, INISettings.gfreqParL[0].sAmp);
            Assert.Equal(2, INISettings.glRepetition);
        }

        [Fact]
        public void VariablesEnteredReachTheItemList()
        {
            frmSettings dlg = Lab.Settings();
            dlg.cmbExpType.SelectedIndex = 5;
            dlg.grdVariables.Rows[0].Cells[1].Value = "-1;1";
            dlg.grdVariables.Rows[1].Cells[1].Value = " -10 ; 10 ";
            dlg.txtRepetition.Text = "1";
            Assert.Equal("", dlg.ApplySettings());
            Assert.Equal(new[] { "-10", "10" }, INISettings.gvarExp[1].varValue);
            Lab.Main.CreateItemList();
            Assert.Equal(4, FWintern.ItemList.ItemCount);
            Assert.Equal("10", FWintern.ItemList.get_Item(3, "Start SPL"));
            dlg.grdVariables.Rows[0].Cells[1].Value = "";
            Assert.Equal("", dlg.ApplySettings());
            Assert.Null(INISettings.gvarExp[0].varValue);
        }

        private static string Check(frmSettings dlg, string szConstant, string szValue)
        {
            dlg.FillTables();
            foreach (System.Windows.Forms.DataGridViewRow row in dlg.grdConstants.Rows)
                if ((string)row.Cells[0].Value == szConstant) row.Cells[1].Value = szValue;
            return dlg.ApplySettings();
        }
    }
}
