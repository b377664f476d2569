/*
 * Provides the handlers an experiment framework calls for a two-channel (left/right) experiment
 * with six types. OnLoad registers the per-type tables, item-list columns, constants, variables,
 * default amplitudes and settings callbacks. OnCreateItemList turns those settings into rows of
 * the shared FWintern.ItemList. OnStimulateSelected, OnCreateAllStimuli and OnStimulateAll create
 * missing stimulus files and play rows without a subject, and OnStartExperiment runs the subject
 * loop with per-type response handling. Every handler branches on INISettings.glExpType and reads
 * gconstExp and gvarExp only by slot position. OnLoad must run first, and an item list must exist
 * before any stimulation or experiment handler is used.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace ExpSuite
{
    /// <summary>
    /// Has only static members. The handlers share state through the global modules FWintern,
    /// INISettings and EventsSettings and through the nested GlobalVariables class, not through
    /// instance fields, so a value written by one handler is what the next one reads.
    /// </summary>
    internal static class Events
    {
        /// <summary>
        /// Fills six parallel per-type tables in FWintern, where index n is experiment type n:
        /// display name, number of response alternatives (glExpAFC), number of intervals
        /// (glExpIFC), window mode, semicolon-separated response names and request text. The same
        /// indices are the case labels in OnExpShow, OnCreateItemList, OnStimulateSelected and
        /// OnStartExperiment, so reordering entries here changes which branch a type runs. It then
        /// defines columns, constants, variables, amplitudes, settings-form defaults and the
        /// settings callbacks.
        /// </summary>
        public static void OnLoad()
        {
            // Type 0 is a single interval with 31 alternatives, one per position on the response
            // scale.
            FWintern.gszExpTypeNames[0] = "Absolute Lateralization";
            FWintern.glExpAFC[0] = 31;
            FWintern.glExpIFC[0] = 1;
            FWintern.glExpMode[0] = 3;
            // Thirty semicolons give 31 fields, matching glExpAFC of 31. Only field 15, the middle
            // one, holds text ("0"). OnStartExperiment stores the type-0 Response as wParam minus
            // 15, so this centre field is exactly the alternative recorded as 0.
            FWintern.gszExpResponseNames[0] = ";;;;;;;;;;;;;;;0;;;;;;;;;;;;;;;";
            FWintern.gszExpRequestText[0] = "Drücken Sie auf die Position\r\nvon der Sie den Ton hörten.";
            // Type 1 presents three intervals and accepts three alternatives. ";;" splits into
            // three empty names, so no button carries text, and OnStartExperiment records the
            // phase index of the chosen interval instead of the button number.
            FWintern.gszExpTypeNames[1] = "Ranked Lateralization";
            FWintern.glExpAFC[1] = 3;
            FWintern.glExpIFC[1] = 3;
            FWintern.glExpMode[1] = 4;
            FWintern.gszExpResponseNames[1] = ";;";
            FWintern.gszExpRequestText[1] = "Welches Signal ist am weitesten auf der rechten Seite?";
            // Types 2 and 3 both use window mode 5 with two alternatives. In OnStartExperiment
            // response 0 (Pause) toggles the pause flag and response 1 (Fertig) ends the
            // adjustment loop for the current item, so the order of these two names matters.
            FWintern.gszExpTypeNames[2] = "Position matching";
            FWintern.glExpAFC[2] = 2;
            FWintern.glExpIFC[2] = 1;
            FWintern.glExpMode[2] = 5;
            FWintern.gszExpResponseNames[2] = "Pause;Fertig";
            FWintern.gszExpRequestText[2] = "Stellen Sie das bewegbare Geräusch so ein,\r\ndass sich beide Geräusche\r\nan der gleichen Position befinden.\r\n\r\nLEERTASTE: Pause        \r\n      ENTER: Position angepasst";
            FWintern.gszExpTypeNames[3] = "Width matching";
            FWintern.glExpAFC[3] = 2;
            FWintern.glExpIFC[3] = 1;
            FWintern.glExpMode[3] = 5;
            FWintern.gszExpResponseNames[3] = "Pause;Fertig";
            FWintern.gszExpRequestText[3] = "Verändern Sie die Breite des zweiten Geräusches\r\nbis beide Geräusche gleich breit sind. ";
            // Type 4 is a two-interval, two-alternative comparison. Splitting these names on ";"
            // leaves the second name with a leading space, because the separator is followed by a
            // blank.
            FWintern.gszExpTypeNames[4] = "Width matching pairs";
            FWintern.glExpAFC[4] = 2;
            FWintern.glExpIFC[4] = 2;
            FWintern.glExpMode[4] = 0;
            FWintern.gszExpResponseNames[4] = "Erster breiter; Zweiter breiter";
            FWintern.gszExpRequestText[4] = "Welcher Ton war breiter?";
            // Type 5 is the adaptive two-interval staircase run in OnStartExperiment. Its two
            // alternatives are the two intervals, and which of them scores as 1 depends on the
            // item's Dec. Rule.
            FWintern.gszExpTypeNames[5] = "Double staircase loudness adaption";
            FWintern.glExpAFC[5] = 2;
            FWintern.glExpIFC[5] = 2;
            FWintern.glExpMode[5] = 3;
            FWintern.gszExpResponseNames[5] = "Erster lauter;Zweiter lauter";
            FWintern.gszExpRequestText[5] = "Welcher Ton war lauter?";

            // Reset runs before the AddCol calls. The AddCol order fixes column indices: Added
            // frequency is column 1 and Optimal phase is column 7, exactly the positions
            // OnCreateItemList reads from a linked previous CSV list (PreviousItemList[1, 1] and
            // [1, 7]). Reordering these calls therefore changes what a linked list supplies.
            FWintern.ItemList.Reset();
            FWintern.ItemList.AddCol("Index", clsItemList.ItemListFlags.ifInteger);
            FWintern.ItemList.AddCol("Added frequency", clsItemList.ItemListFlags.ifInteger);
            FWintern.ItemList.AddCol("Number of Harmonics", clsItemList.ItemListFlags.ifInteger);
            FWintern.ItemList.AddCol("Phase index", clsItemList.ItemListFlags.ifInteger);
            // Level is numeric with unit dB. OnCreateItemList fills it with 10·log10(harmonics ×
            // 776247.1166286912) rounded to two decimals, which gives 63.67 for the default three
            // harmonics.
            FWintern.ItemList.AddCol("Level", clsItemList.ItemListFlags.ifNumeric, "dB");
            FWintern.ItemList.AddCol("Response", clsItemList.ItemListFlags.ifNumeric);
            FWintern.ItemList.AddCol("Mean of response", clsItemList.ItemListFlags.ifInteger);
            FWintern.ItemList.AddCol("Optimal phase", clsItemList.ItemListFlags.ifString);
            FWintern.ItemList.AddCol("Description", clsItemList.ItemListFlags.ifString);

            INISettings.gconstExp = new FWintern.ExpConstant[16];
            int i;
            i = 0;
            // Each slot gets a name, description, unit, flags and a string default. varValue
            // starts as a copy of varDefault, so the constant has a value before the settings
            // dialog is ever opened. The vfMinimum and vfMaximum flags go together with the dMin
            // and dMax values assigned after them.
            INISettings.gconstExp[i].szName = "Number of Harmonics";
            INISettings.gconstExp[i].szDescription = "Sets the number of harmonics the signal is build with.";
            INISettings.gconstExp[i].szUnit = "";
            INISettings.gconstExp[i].Flags = FWintern.VariableFlags.vfNumeric | FWintern.VariableFlags.vfMinimum | FWintern.VariableFlags.vfVisible | FWintern.VariableFlags.vfValid;
            // Conversions.ToString(3) yields "3". All constants are stored as text and converted
            // back to numbers at each point of use.
            INISettings.gconstExp[i].varDefault = Conversions.ToString(3);
            INISettings.gconstExp[i].varValue = INISettings.gconstExp[i].varDefault;
            // Minimum of 3 harmonics. The count also selects the randomisation branch in
            // OnCreateItemList: exactly 3 sets randomchoice to 0 first, and even and odd counts
            // select different rules after that.
            INISettings.gconstExp[i].dMin = 3.0;
            i = 1;
            // Number of phases is the row count per component frequency in type 0. With the
            // default 10 and no component frequencies, OnCreateItemList creates rows with Phase
            // Index 1 to 10.
            INISettings.gconstExp[i].szName = "Number of phases";
            INISettings.gconstExp[i].szDescription = "Sets the number of phases for one block.";
            INISettings.gconstExp[i].szUnit = "";
            INISettings.gconstExp[i].Flags = FWintern.VariableFlags.vfInteger | FWintern.VariableFlags.vfVisible | FWintern.VariableFlags.vfValid;
            INISettings.gconstExp[i].varDefault = Conversions.ToString(10);
            INISettings.gconstExp[i].varValue = INISettings.gconstExp[i].varDefault;
            i = 2;
            // The fundamental is the divisor in the component count (highest − lowest) /
            // fundamental used by OnCreateItemList. vfMinimum with dMin 1 keeps that divisor at 1
            // or more, so the division never uses 0.
            INISettings.gconstExp[i].szName = "Fundamental Frequency";
            INISettings.gconstExp[i].szDescription = "Sets the fundamental frequency of the harmonic complex.";
            INISettings.gconstExp[i].szUnit = "Hz";
            INISettings.gconstExp[i].Flags = FWintern.VariableFlags.vfInteger | FWintern.VariableFlags.vfNumeric | FWintern.VariableFlags.vfMinimum | FWintern.VariableFlags.vfVisible | FWintern.VariableFlags.vfValid;
            INISettings.gconstExp[i].varDefault = Conversions.ToString(100);
            INISettings.gconstExp[i].varValue = INISettings.gconstExp[i].varDefault;
            INISettings.gconstExp[i].dMin = 1.0;
            i = 3;
            // Lowest and highest frequency bound the full complex. With the defaults, (4600 −
            // 3400) / 100 = 12, the upper bound of the m loop in OnCreateItemList. Their midpoint,
            // 4000, is the threshold that the previous list's added frequency is compared with
            // when randomchoice is chosen.
            INISettings.gconstExp[i].szName = "Lowest Frequency";
            INISettings.gconstExp[i].szDescription = "Lowest Frequency of the full harmonic complex (with maximal number of harmonics).";
            INISettings.gconstExp[i].szUnit = "Hz";
            INISettings.gconstExp[i].Flags = FWintern.VariableFlags.vfNumeric | FWintern.VariableFlags.vfMinimum | FWintern.VariableFlags.vfVisible | FWintern.VariableFlags.vfValid;
            INISettings.gconstExp[i].varDefault = Conversions.ToString(3400);
            INISettings.gconstExp[i].varValue = INISettings.gconstExp[i].varDefault;
            INISettings.gconstExp[i].dMin = 1.0;
            i = 4;
            INISettings.gconstExp[i].szName = "Highest Frequency";
            INISettings.gconstExp[i].szDescription = "Highest Frequency of the full harmonic complex (with maximal number of harmonics).";
            INISettings.gconstExp[i].szUnit = "Hz";
            INISettings.gconstExp[i].Flags = FWintern.VariableFlags.vfNumeric | FWintern.VariableFlags.vfMinimum | FWintern.VariableFlags.vfVisible | FWintern.VariableFlags.vfValid;
            INISettings.gconstExp[i].varDefault = Conversions.ToString(4600);
            INISettings.gconstExp[i].varValue = INISettings.gconstExp[i].varDefault;
            INISettings.gconstExp[i].dMin = 1.0;
            i = 5;
            INISettings.gconstExp[i].szName = "Stimuli duration";
            // Stimulus duration enters the playback timeouts of types 0 and 1. One interval waits
            // 2 × (300 + |700|) + 100 = 2100. Three intervals wait 6 × (300 + 700) + 2 × pre-break
            // + 100, which is 7100 with the 500 ms pre-break set below.
            INISettings.gconstExp[i].szDescription = "Sets the duration of the stimuli (without considering the ITD).";
            INISettings.gconstExp[i].szUnit = "ms";
            INISettings.gconstExp[i].Flags = FWintern.VariableFlags.vfInteger | FWintern.VariableFlags.vfVisible | FWintern.VariableFlags.vfValid;
            INISettings.gconstExp[i].varDefault = Conversions.ToString(300);
            INISettings.gconstExp[i].varValue = INISettings.gconstExp[i].varDefault;
            i = 6;
            // The absolute value of the ITD delay is added into those timeouts, so a negative
            // delay lengthens the timeout exactly as a positive one does.
            INISettings.gconstExp[i].szName = "ITD delay";
            INISettings.gconstExp[i].szDescription = "Sets the delay for the ITD beween the two seperated signals for left and right ear.";
            INISettings.gconstExp[i].szUnit = "us";
            INISettings.gconstExp[i].Flags = FWintern.VariableFlags.vfInteger | FWintern.VariableFlags.vfVisible | FWintern.VariableFlags.vfValid;
            INISettings.gconstExp[i].varDefault = Conversions.ToString(700);
            INISettings.gconstExp[i].varValue = INISettings.gconstExp[i].varDefault;
            i = 7;
            INISettings.gconstExp[i].szName = "Ramp duration";
            INISettings.gconstExp[i].szDescription = "Sets the duration of the raised cosine ramp.";
            INISettings.gconstExp[i].szUnit = "ms";
            INISettings.gconstExp[i].Flags = FWintern.VariableFlags.vfInteger | FWintern.VariableFlags.vfVisible | FWintern.VariableFlags.vfValid;
            INISettings.gconstExp[i].varDefault = Conversions.ToString(125);
            INISettings.gconstExp[i].varValue = INISettings.gconstExp[i].varDefault;
            i = 8;
            INISettings.gconstExp[i].szName = "C value";
            INISettings.gconstExp[i].szDescription = "Set the first phase equal to the corresponding phase for a specific schroeder phase harmonic complex with with value C.";
            INISettings.gconstExp[i].szUnit = "";
            // The vfMinimum and vfMaximum flags, together with dMin −1 and dMax 1 below, limit the
            // C value to the range −1 to 1.
            INISettings.gconstExp[i].Flags = FWintern.VariableFlags.vfNumeric | FWintern.VariableFlags.vfMinimum | FWintern.VariableFlags.vfMaximum | FWintern.VariableFlags.vfVisible | FWintern.VariableFlags.vfValid;
            INISettings.gconstExp[i].varDefault = Conversions.ToString(0.5);
            INISettings.gconstExp[i].varValue = INISettings.gconstExp[i].varDefault;
            INISettings.gconstExp[i].dMin = -1.0;
            INISettings.gconstExp[i].dMax = 1.0;
            i = 9;
            // File-name constant. For types 0 and 1 a non-empty value must name an existing,
            // readable CSV file, or OnCreateItemList shows an error and returns 1. An empty value
            // means no link: type 0 then builds a string of zeros instead, and type 1 reports an
            // error.
            INISettings.gconstExp[i].szName = "Previous Item List";
            INISettings.gconstExp[i].szDescription = "Csv-file with the previous item list for the parameter: Results & Optimal Phase.";
            INISettings.gconstExp[i].szUnit = "*.csv";
            INISettings.gconstExp[i].Flags = FWintern.VariableFlags.vfFileName;
            INISettings.gconstExp[i].varDefault = "";
            INISettings.gconstExp[i].varValue = INISettings.gconstExp[i].varDefault;
            i = 10;
            // A value of 0 makes OnCreateItemList set randomchoice to 0; any other value enables
            // the harmonic-count and frequency rules there. This slot gets no szUnit.
            INISettings.gconstExp[i].szName = "Randomization of Build-up";
            INISettings.gconstExp[i].szDescription = "Adding the 'new' harmonic left or right: '0' always lower harmonic first, '1' random";
            INISettings.gconstExp[i].Flags = FWintern.VariableFlags.vfNumeric | FWintern.VariableFlags.vfVisible | FWintern.VariableFlags.vfValid;
            INISettings.gconstExp[i].varDefault = Conversions.ToString(0);
            INISettings.gconstExp[i].varValue = INISettings.gconstExp[i].varDefault;
            i = 11;
            // Disabled slots only get a name and vfDisabled. ExpConstant is a value type here (its
            // fields are assigned straight into the new array), so all other fields keep their
            // defaults, including a null varValue.
            INISettings.gconstExp[i].szName = "unused";
            INISettings.gconstExp[i].Flags = FWintern.VariableFlags.vfDisabled;
            i = 12;
            INISettings.gconstExp[i].szName = "unused";
            INISettings.gconstExp[i].Flags = FWintern.VariableFlags.vfDisabled;
            i = 13;
            INISettings.gconstExp[i].szName = "not used";
            INISettings.gconstExp[i].Flags = FWintern.VariableFlags.vfDisabled;
            i = 14;
            INISettings.gconstExp[i].szName = "not used";
            INISettings.gconstExp[i].Flags = FWintern.VariableFlags.vfDisabled;
            i = 15;
            INISettings.gconstExp[i].szName = "not used";
            INISettings.gconstExp[i].Flags = FWintern.VariableFlags.vfDisabled;

            // Three variable slots. At run time each varValue is indexed as an array, since
            // OnCreateItemList uses UBound and [j] on it, with one element per value to test. Only
            // slot 0 is enabled here.
            INISettings.gvarExp = new FWintern.ExpVariable[3];
            i = 0;
            // Component frequency: left empty (null varValue), type 0 builds the build-up rows
            // without Added frequency; filled, every value is crossed with every phase index.
            INISettings.gvarExp[i].szName = "Component frequency";
            INISettings.gvarExp[i].szDescription = "Frequency of the varyed harmonic in the control experiment. Do NOT fill in anything in the build-up part of the experiment.";
            INISettings.gvarExp[i].Flags = FWintern.VariableFlags.vfNumeric | FWintern.VariableFlags.vfVisible | FWintern.VariableFlags.vfValid;
            INISettings.gvarExp[i].szDefault = Conversions.ToString(0);
            // glExpFlags is assigned in the middle of the variable setup. It combines the visual,
            // output and sound flags of frmExp and does not depend on the variable being built.
            INISettings.glExpFlags = frmExp.EXPFLAGS.expVisual | frmExp.EXPFLAGS.expOutput | frmExp.EXPFLAGS.expSound;
            i = 1;
            INISettings.gvarExp[i].szName = "not used";
            INISettings.gvarExp[i].Flags = FWintern.VariableFlags.vfDisabled;
            i = 2;
            INISettings.gvarExp[i].szName = "not used";
            INISettings.gvarExp[i].Flags = FWintern.VariableFlags.vfDisabled;

            // Array.Resize on a null array allocates a new one, so these lines work whether or not
            // an amplitude array already exists. There is one element per ear. In types 0 and 1
            // sAmp is sent as sAmp + 100 to /DAC/SetVol, i.e. 64.8 left and 63.8 right with these
            // defaults. OnStartExperiment refuses types 0 and 1 when either array is null.
            Array.Resize(ref INISettings.gfreqParL, 1);
            INISettings.gfreqParL[0] = new clsFREQUENCY();
            INISettings.gfreqParL[0].sAmp = -35.2;
            INISettings.gfreqParL[0].lPhDur = 10;
            Array.Resize(ref INISettings.gfreqParR, 1);
            INISettings.gfreqParR[0] = new clsFREQUENCY();
            INISettings.gfreqParR[0].sAmp = -36.2;
            INISettings.gfreqParR[0].lPhDur = 10;

            // Pre-sets the settings form's text boxes. The pre-stimulus break is also written
            // directly to glPreStimBreak, so the running value and the displayed 500 agree even
            // when the form is never applied.
            ExpSuite.My.MyProject.Forms.frmSettings.txtRepetition.Text = "10";
            ExpSuite.My.MyProject.Forms.frmSettings.txtPreStimBreak.Text = "500";

            // Sets the label of the result list on the main form.
            ExpSuite.My.MyProject.Forms.frmMain.SetResultList("Show Result Table");
            INISettings.glPreStimBreak = 500;

            // Hands the four EventsSettings handlers to the settings form for its set, load,
            // change and experiment-type-change events. The callbacks are registered last, after
            // every table they might read has been filled.
            ExpSuite.My.MyProject.Forms.frmSettings.SetOnSetCallback(EventsSettings.OnSet);
            ExpSuite.My.MyProject.Forms.frmSettings.SetOnLoadCallback(EventsSettings.OnLoad);
            ExpSuite.My.MyProject.Forms.frmSettings.SetOnChangeCallback(EventsSettings.OnChange);
            ExpSuite.My.MyProject.Forms.frmSettings.SetOnExpTypeCallback(EventsSettings.OnExpTypeChange);
        }

        /// <summary>
        /// Prepares and shows the experiment window for type lType. Init is called with the type's
        /// mode, alternatives and intervals, then the start and end texts, then per-type response
        /// names, on-screen buttons, keys, captions and request text. Any non-empty error string
        /// stops before Show, so a misconfigured type leaves the window hidden. rectPos gives
        /// position and size, and lFlags is forwarded to Init and defaults to no flags.
        /// </summary>
        public static void OnExpShow(ref int lType, ref Proc.RECT rectPos, [System.Runtime.InteropServices.Optional] [System.Runtime.InteropServices.DefaultParameterValue((frmExp.EXPFLAGS)0)] ref frmExp.EXPFLAGS lFlags)
        {
            string szError;
            int[] varButtons;
            int z;
            string[] varNames;

            // Init reports failure by returning text. Only a non-empty string aborts; the error
            // box is shown and the window is never shown.
            szError = ExpSuite.My.MyProject.Forms.frmExp.Init(FWintern.glExpMode[lType], FWintern.glExpAFC[lType], FWintern.glExpIFC[lType], lFlags);
            if (Strings.Len(szError) > 0)
            {
                Interaction.MsgBox(szError, MsgBoxStyle.Critical);
                return;
            }

            ExpSuite.My.MyProject.Forms.frmExp.SetStartOfExperimentText("Bitte drücken Sie die Taste Enter um zu beginnen!");
            ExpSuite.My.MyProject.Forms.frmExp.SetEndOfExperimentText("Ende");

            // Response names come from the table built in OnLoad: 31 names for type 0, three empty
            // names for type 1.
            varNames = Strings.Split(FWintern.gszExpResponseNames[lType], ";");
            switch (lType)
            {
                case 0:
                    {
                        ExpSuite.My.MyProject.Forms.frmExp.SetResponseNames(varNames);
                        // The first button array marks buttons with −1. The loop runs z up to
                        // UBound − 1, so for 31 entries it writes −1 into indices 0 to 29.
                        varButtons = new int[FWintern.glExpAFC[lType]];
                        for (z = 0; z <= Information.UBound(varButtons, 1) - 1; z++)
                            varButtons[z] = -1;
                        ExpSuite.My.MyProject.Forms.frmExp.SetResponseButtons(varButtons, 0, 0);
                        // A fresh zero-filled array maps keys to alternatives. Only every third
                        // index (0, 3, … 30) gets a key: Oem5 first, then the digits 1 to 9 and 0.
                        // That gives eleven keyboard positions out of the 31 alternatives; the
                        // other entries stay 0.
                        varButtons = new int[FWintern.glExpAFC[lType]];
                        varButtons[0] = (int)System.Windows.Forms.Keys.Oem5;
                        varButtons[3] = (int)System.Windows.Forms.Keys.D1;
                        varButtons[6] = (int)System.Windows.Forms.Keys.D2;
                        varButtons[9] = (int)System.Windows.Forms.Keys.D3;
                        varButtons[12] = (int)System.Windows.Forms.Keys.D4;
                        varButtons[15] = (int)System.Windows.Forms.Keys.D5;
                        varButtons[18] = (int)System.Windows.Forms.Keys.D6;
                        varButtons[21] = (int)System.Windows.Forms.Keys.D7;
                        varButtons[24] = (int)System.Windows.Forms.Keys.D8;
                        varButtons[27] = (int)System.Windows.Forms.Keys.D9;
                        varButtons[30] = (int)System.Windows.Forms.Keys.D0;
                        // Space is passed for both trailing key parameters of SetResponseKeys.
                        ExpSuite.My.MyProject.Forms.frmExp.SetResponseKeys(varButtons, (int)System.Windows.Forms.Keys.Space, (int)System.Windows.Forms.Keys.Space);
                        // The visual caption is a single "!" entry.
                        varNames = new string[1];
                        varNames[0] = "!";
                        ExpSuite.My.MyProject.Forms.frmExp.SetVisuCaption(varNames);
                        // Unlike the other cases, the request text is looked up with
                        // INISettings.glExpType instead of lType, so the two must agree for the
                        // type-0 text to appear.
                        ExpSuite.My.MyProject.Forms.frmExp.SetRequestText(FWintern.gszExpRequestText[INISettings.glExpType], System.Drawing.Color.Empty);
                        break;
                    }

                case 1:
                    {
                        ExpSuite.My.MyProject.Forms.frmExp.SetResponseNames(varNames);
                        // As in type 0, the loop stops at UBound − 1, so only indices 0 and 1 of
                        // the three get −1 before this first SetResponseButtons call.
                        varButtons = new int[FWintern.glExpAFC[lType]];
                        for (z = 0; z <= Information.UBound(varButtons, 1) - 1; z++)
                            varButtons[z] = -1;
                        ExpSuite.My.MyProject.Forms.frmExp.SetResponseButtons(varButtons, 0, 0);
                        varButtons = new int[FWintern.glExpAFC[lType]];
                        // Left, Down and Right select alternatives 0, 1 and 2. Up is passed for
                        // both trailing key parameters.
                        varButtons[0] = (int)System.Windows.Forms.Keys.Left;
                        varButtons[1] = (int)System.Windows.Forms.Keys.Down;
                        varButtons[2] = (int)System.Windows.Forms.Keys.Right;
                        ExpSuite.My.MyProject.Forms.frmExp.SetResponseKeys(varButtons, (int)System.Windows.Forms.Keys.Up, (int)System.Windows.Forms.Keys.Up);
                        // The key array is reused after SetResponseKeys and overwritten with 0, 1,
                        // 2. This second SetResponseButtons call, with 6 and 6, therefore replaces
                        // the button setup made above. The keys must be sent before this
                        // overwrite, or the button indices would be registered as keys.
                        varButtons[0] = 0;
                        varButtons[1] = 1;
                        varButtons[2] = 2;
                        ExpSuite.My.MyProject.Forms.frmExp.SetResponseButtons(varButtons, 6, 6);
                        ExpSuite.My.MyProject.Forms.frmExp.SetRequestText(FWintern.gszExpRequestText[lType], System.Drawing.Color.Black);
                        break;
                    }
                case 2:
                    {
                        // Adds the texts Start, Weiter and Abbruch to the Pause/Fertig names. The
                        // result of SetResponseButtons goes into szError, which is checked after
                        // the switch.
                        ExpSuite.My.MyProject.Forms.frmExp.SetResponseNames(varNames, "Start", "Weiter", "Abbruch");
                        varButtons = new int[2];
                        varButtons[0] = 0;
                        varButtons[1] = 1;
                        szError = ExpSuite.My.MyProject.Forms.frmExp.SetResponseButtons(varButtons, 6, 6);

                        ExpSuite.My.MyProject.Forms.frmExp.SetStartOfExperimentText("Bitte drücken Sie die Taste Enter um zu beginnen!");
                        varNames = new string[1];
                        varNames[0] = "!";
                        ExpSuite.My.MyProject.Forms.frmExp.SetVisuCaption(varNames);

                        // Trackbar range −300 to 300 with a wheel step of 2. OnStartExperiment
                        // divides the trackbar value by 10 to get the ILD and multiplies START ILD
                        // by 10 to position it. So the ILD range is −30 to 30, one wheel step is
                        // 0.2, and a trackbar value of −34 means −3.4.
                        ExpSuite.My.MyProject.Forms.frmExp.Mode5TrackBar.Minimum = -300;
                        ExpSuite.My.MyProject.Forms.frmExp.Mode5TrackBar.Maximum = 300;
                        ExpSuite.My.MyProject.Forms.frmExp.glMouseWheelStepSize = 2;

                        varButtons = new int[2];
                        // Space and Return are listed in the same order as the names Pause and
                        // Fertig. In OnStartExperiment response 0 toggles the pause and response 1
                        // ends the item. Return is also passed for both trailing parameters.
                        varButtons[0] = (int)System.Windows.Forms.Keys.Space;
                        varButtons[1] = (int)System.Windows.Forms.Keys.Return;
                        szError = ExpSuite.My.MyProject.Forms.frmExp.SetResponseKeys(varButtons, (int)System.Windows.Forms.Keys.Return, (int)System.Windows.Forms.Keys.Return);

                        ExpSuite.My.MyProject.Forms.frmExp.SetRequestText(FWintern.gszExpRequestText[lType], System.Drawing.Color.Black);
                        break;
                    }
                case 3:
                    {
                        ExpSuite.My.MyProject.Forms.frmExp.SetResponseNames(varNames, "Start", "Weiter", "Abbruch");
                        varButtons = new int[2];
                        varButtons[0] = 0;
                        varButtons[1] = 1;
                        szError = ExpSuite.My.MyProject.Forms.frmExp.SetResponseButtons(varButtons, 6, 6);

                        ExpSuite.My.MyProject.Forms.frmExp.SetStartOfExperimentText("Bitte drücken Sie die Taste Enter um zu beginnen!");
                        varNames = new string[1];
                        varNames[0] = "!";
                        ExpSuite.My.MyProject.Forms.frmExp.SetVisuCaption(varNames);

                        // Trackbar 0 to 100 with a wheel step of 1. OnStartExperiment divides by
                        // 100, so the IC runs 0.00 to 1.00 in steps of 0.01, and a START IC of
                        // 0.73 places the bar at 73.
                        ExpSuite.My.MyProject.Forms.frmExp.Mode5TrackBar.Minimum = 0;
                        ExpSuite.My.MyProject.Forms.frmExp.Mode5TrackBar.Maximum = 100;
                        ExpSuite.My.MyProject.Forms.frmExp.glMouseWheelStepSize = 1;

                        varButtons = new int[2];
                        varButtons[0] = (int)System.Windows.Forms.Keys.Space;
                        varButtons[1] = (int)System.Windows.Forms.Keys.Return;
                        szError = ExpSuite.My.MyProject.Forms.frmExp.SetResponseKeys(varButtons, (int)System.Windows.Forms.Keys.Return, (int)System.Windows.Forms.Keys.Return);

                        ExpSuite.My.MyProject.Forms.frmExp.SetRequestText(FWintern.gszExpRequestText[lType], System.Drawing.Color.Black);
                        break;
                    }
                case 4:
                    {
                        ExpSuite.My.MyProject.Forms.frmExp.SetResponseNames(varNames);
                        // The two button slots get 11 and 12. NumPad4 and NumPad6 select the
                        // alternatives, and Add is passed for both trailing key parameters.
                        varButtons = new int[FWintern.glExpAFC[lType]];
                        varButtons[0] = 11;
                        varButtons[1] = 12;
                        ExpSuite.My.MyProject.Forms.frmExp.SetResponseButtons(varButtons, 0, 0);
                        varButtons = new int[2];
                        varButtons[0] = (int)System.Windows.Forms.Keys.NumPad4;
                        varButtons[1] = (int)System.Windows.Forms.Keys.NumPad6;
                        ExpSuite.My.MyProject.Forms.frmExp.SetResponseKeys(varButtons, (int)System.Windows.Forms.Keys.Add, (int)System.Windows.Forms.Keys.Add);

                        ExpSuite.My.MyProject.Forms.frmExp.SetRequestText(FWintern.gszExpRequestText[lType], System.Drawing.Color.Black);
                        break;
                    }
                case 5:
                    {
                        ExpSuite.My.MyProject.Forms.frmExp.SetResponseNames(varNames);
                        // Uses the same keys as type 4. The buttons get 6 and 7, and the request
                        // text is shown with Color.Empty instead of black.
                        varButtons = new int[FWintern.glExpAFC[lType]];
                        varButtons[0] = 6;
                        varButtons[1] = 7;
                        ExpSuite.My.MyProject.Forms.frmExp.SetResponseButtons(varButtons, 0, 0);
                        varButtons = new int[FWintern.glExpAFC[lType]];
                        varButtons[0] = (int)System.Windows.Forms.Keys.NumPad4;
                        varButtons[1] = (int)System.Windows.Forms.Keys.NumPad6;
                        ExpSuite.My.MyProject.Forms.frmExp.SetResponseKeys(varButtons, (int)System.Windows.Forms.Keys.Add, (int)System.Windows.Forms.Keys.Add);
                        ExpSuite.My.MyProject.Forms.frmExp.SetRequestText(FWintern.gszExpRequestText[lType], System.Drawing.Color.Empty);
                        break;
                    }
            }

            // szError still holds Init's empty result unless a type-2 or type-3 call above
            // returned text, so only those cases can stop here. The message names the handler so
            // the source can be traced.
            if (Strings.Len(szError) > 0)
            {
                Interaction.MsgBox(szError + "\r\n(Events.vb -> OnExpShow)", MsgBoxStyle.Critical, "Set Response Buttons");
                return;
            }
            // SetSize runs after Show and takes the values in the order left, width, top, height
            // from rectPos.
            ExpSuite.My.MyProject.Forms.frmExp.Show();
            ExpSuite.My.MyProject.Forms.frmExp.SetSize(rectPos.Left, rectPos.Width, rectPos.Top, rectPos.Height);
        }

        /// <summary>
        /// Rebuilds FWintern.ItemList for the current glExpType and returns 0 on success or 1 after
        /// an error box. Rows are appended one at a time: ItemCount is raised to q + 1 before row q
        /// is written. q counts rows across all nested loops, so Index runs 1, 2, 3 and so on.
        /// Columns are addressed by name. For types 0 and 1 it also links a previous CSV list into
        /// EventsSettings.PreviousItemList and chooses GlobalVariables.randomchoice.
        /// </summary>
        public static int OnCreateItemList()
        {
            int i;
            int j;
            int m;
            int v;
            int q;
            clsItemList IL;
            // The CSV parser is only needed when a previous item list is linked for types 0 and 1.
            CSVParser CSV = new CSVParser();
            string szError = "";
            string PreviousOptimalPhase;

            q = 0;
            PreviousOptimalPhase = "";
            IL = FWintern.ItemList;
            // IL refers to the shared list, so Clear empties the rows that every other handler
            // sees. The rows written below replace them completely.
            IL.Clear();

            switch (INISettings.glExpType)
            {
                case 0:

                    // A non-empty Previous Item List must name an existing, readable CSV file.
                    // After ReadArr, row 1 column 7 (Optimal phase in OnLoad's column order)
                    // becomes the optimal-phase string copied into every new row.
                    if (Operators.CompareString(INISettings.gconstExp[9].varValue, "", false) != 0)
                    {
                        if (System.IO.File.Exists(INISettings.gconstExp[9].varValue))
                        {
                            szError = CSV.ReadArr(INISettings.gconstExp[9].varValue, ref EventsSettings.PreviousItemList);
                            if (Strings.Len(szError) > 0)
                            {
                                // The reader's own message is replaced by a fixed text naming the
                                // file, and ShowError makes OnCreateItemList return 1 before any
                                // row is written.
                                szError = "Linked item list\r\n" + INISettings.gconstExp[9].varValue + " could not be loaded!";
                                return ShowError();
                            }
                            PreviousOptimalPhase = EventsSettings.PreviousItemList[1, 7];
                        }
                        else
                        {
                            szError = "Linked item list\r\n" + INISettings.gconstExp[9].varValue + " is not existing!\r\n(Change in Constants!)";
                            return ShowError();
                        }
                    }
                    else if (INISettings.glExpType == 0)
                    {
                        // Without a link, a space-separated string of zeros is built. The loop
                        // bound is round((highest − lowest) / fundamental − 1). With the defaults
                        // that is round(11) = 11, so v runs 0 to 11 and appends twelve " 0" to the
                        // initial "0", giving thirteen zeros in all.
                        PreviousOptimalPhase = "0";
                        for (v = 0; v <= System.Convert.ToInt32(Math.Round((Conversions.ToDouble(INISettings.gconstExp[4].varValue) - Conversions.ToDouble(INISettings.gconstExp[3].varValue)) / Conversions.ToDouble(INISettings.gconstExp[2].varValue) - 1.0)); v++)
                        {
                            PreviousOptimalPhase = PreviousOptimalPhase + " 0";
                        }
                    }
                    else if (INISettings.glExpType == 1)
                    {
                        szError = "Link the previous item list!\r\n(Change in Constants!)";
                        return ShowError();
                    }
                    // With no component frequencies (null varValue), one row per phase index is
                    // created for the build-up and Added frequency stays unset. With the default
                    // 10 phases this gives ten rows with Phase Index 1 to 10.
                    if (Information.IsNothing(INISettings.gvarExp[0].varValue))
                    {
                        for (i = 1; i <= Conversions.ToInteger(INISettings.gconstExp[1].varValue); i++)
                        {
                            IL.ItemCount = q + 1;

                            IL.set_Item(q, "Index", Proc.TStr(q + 1));
                            IL.set_Item(q, "Number of Harmonics", INISettings.gconstExp[0].varValue);
                            IL.set_Item(q, "Phase Index", Conversions.ToString(i));
                            // Level is 10·log10(harmonics × 776247.1166286912) rounded to two
                            // decimals. Three harmonics give 63.67 and four give 64.92. The count
                            // is read as text and converted on each row.
                            IL.set_Item(q, "Level", Proc.TStr(Math.Round(10.0 * Proc.Log10(Conversions.ToDouble(INISettings.gconstExp[0].varValue) * 776247.1166286912), 2)));
                            // The loop runs round((highest − lowest) / fundamental) times (12 with
                            // the defaults) and writes the same string on every pass, so the row
                            // ends up holding PreviousOptimalPhase.
                            for (m = 1; m <= System.Convert.ToInt32(Math.Round((Conversions.ToDouble(INISettings.gconstExp[4].varValue) - Conversions.ToDouble(INISettings.gconstExp[3].varValue)) / Conversions.ToDouble(INISettings.gconstExp[2].varValue))); m++)
                            {
                                IL.set_Item(q, "Optimal phase", PreviousOptimalPhase);
                            }
                            q++;
                        }
                    }
                    else
                    {
                        // With component frequencies, each value is crossed with every phase
                        // index. For example, two frequencies and 10 phases give 20 rows with
                        // Index 1 to 20, each frequency repeated on ten consecutive rows.
                        for (j = 0; j <= Information.UBound(INISettings.gvarExp[0].varValue, 1); j++)
                        {
                            for (i = 1; i <= Conversions.ToInteger(INISettings.gconstExp[1].varValue); i++)
                            {
                                IL.ItemCount = q + 1;
                                IL.set_Item(q, "Index", Proc.TStr(q + 1));
                                IL.set_Item(q, "Added Frequency", INISettings.gvarExp[0].varValue[j]);
                                IL.set_Item(q, "Number of Harmonics", INISettings.gconstExp[0].varValue);
                                IL.set_Item(q, "Phase Index", Conversions.ToString(i));
                                IL.set_Item(q, "Level", Proc.TStr(Math.Round(10.0 * Proc.Log10(Conversions.ToDouble(INISettings.gconstExp[0].varValue) * 776247.1166286912), 2)));
                                for (m = 1; m <= System.Convert.ToInt32(Math.Round((Conversions.ToDouble(INISettings.gconstExp[4].varValue) - Conversions.ToDouble(INISettings.gconstExp[3].varValue)) / Conversions.ToDouble(INISettings.gconstExp[2].varValue))); m++)
                                {
                                    IL.set_Item(q, "Optimal phase", PreviousOptimalPhase);
                                }
                                q++;
                            }
                        }
                    }
                    // Randomization slot 0 fixes randomchoice at 0. Otherwise, since glExpType is
                    // 0 inside case 0, none of the parity branches below match, and only the
                    // harmonics == 3 test can assign a value. Any other count leaves randomchoice
                    // at whatever it held before.
                    if (Conversion.Val(INISettings.gconstExp[10].varValue) == 0.0)
                    {
                        GlobalVariables.randomchoice = 0;
                    }
                    else
                    {
                        if (Conversion.Val(INISettings.gconstExp[0].varValue) == 3.0)
                        {
                            GlobalVariables.randomchoice = 0;
                        }

                        // Conversion.Val(...) % 2 separates even from odd harmonic counts. &
                        // evaluates both operands, so the glExpType comparison always runs.
                        if (Conversion.Val(INISettings.gconstExp[0].varValue) % 2.0 == 0.0 & INISettings.glExpType == 1)
                        {
                            // Rnd returns a value in [0, 1). Doubling and flooring gives 0 or 1
                            // with equal chance.
                            GlobalVariables.randomchoice = Convert.ToInt32(Math.Round(Math.Floor(VBMath.Rnd() * 2.0F)));
                        }
                        else if (Conversion.Val(INISettings.gconstExp[0].varValue) % 2.0 == 0.0 & INISettings.glExpType == 2)
                        {
                            // The previous list's added frequency (row 1, column 1) is compared
                            // with the midpoint of lowest and highest frequency, (4600 + 3400) / 2
                            // = 4000 with the defaults. 3800 gives 0, 4200 gives 1, and exactly
                            // 4000 satisfies neither test, so randomchoice is unchanged.
                            if (Conversions.ToInteger(EventsSettings.PreviousItemList[1, 1]) <
                                (Conversions.ToInteger(INISettings.gconstExp[4].varValue) +
                                Conversions.ToInteger(INISettings.gconstExp[3].varValue))
                                / 2.0) { GlobalVariables.randomchoice = 0; }
                            if (Conversions.ToInteger(EventsSettings.PreviousItemList[1, 1]) >
                                (Conversions.ToInteger(INISettings.gconstExp[4].varValue) +
                                Conversions.ToInteger(INISettings.gconstExp[3].varValue))
                                / 2.0) { GlobalVariables.randomchoice = 1; }
                        }
                        else if (Conversion.Val(INISettings.gconstExp[0].varValue) % 2.0 == 1.0 & INISettings.glExpType == 1)
                        {
                            if (Conversions.ToInteger(EventsSettings.PreviousItemList[1, 1]) <
                                (Conversions.ToInteger(INISettings.gconstExp[4].varValue) +
                                Conversions.ToInteger(INISettings.gconstExp[3].varValue))
                                / 2.0)
                            { GlobalVariables.randomchoice = 0; }
                            if (Conversions.ToInteger(EventsSettings.PreviousItemList[1, 1]) >
                                (Conversions.ToInteger(INISettings.gconstExp[4].varValue) +
                                Conversions.ToInteger(INISettings.gconstExp[3].varValue))
                                / 2.0)
                            { GlobalVariables.randomchoice = 1; }
                        }
                        else if (Conversion.Val(INISettings.gconstExp[0].varValue) % 2.0 == 1.0 & INISettings.glExpType == 2)
                        {
                            // For odd counts with type 2 the mapping is reversed: below the
                            // midpoint gives 1, above it gives 0.
                            if (Conversions.ToInteger(EventsSettings.PreviousItemList[1, 1])
                                < (Conversions.ToInteger(INISettings.gconstExp[4].varValue) +
                                Conversions.ToInteger(INISettings.gconstExp[3].varValue))
                                / 2.0) { GlobalVariables.randomchoice = 1; }
                            if (Conversions.ToInteger(EventsSettings.PreviousItemList[1, 1]) >
                                (Conversions.ToInteger(INISettings.gconstExp[4].varValue) +
                                Conversions.ToInteger(INISettings.gconstExp[3].varValue))
                                / 2.0) { GlobalVariables.randomchoice = 0; }
                        }
                    }
                    break;

                case 1:

                    // Same linking rule as type 0: a named file must exist and parse, and row 1
                    // column 7 supplies the optimal phase.
                    if (Operators.CompareString(INISettings.gconstExp[9].varValue, "", false) != 0)
                    {
                        if (System.IO.File.Exists(INISettings.gconstExp[9].varValue))
                        {
                            szError = CSV.ReadArr(INISettings.gconstExp[9].varValue, ref EventsSettings.PreviousItemList);
                            if (Strings.Len(szError) > 0)
                            {
                                szError = "Linked item list\r\n" + INISettings.gconstExp[9].varValue + " could not be loaded!";
                                return ShowError();
                            }
                            PreviousOptimalPhase = EventsSettings.PreviousItemList[1, 7];
                        }
                        else
                        {
                            szError = "Linked item list\r\n" + INISettings.gconstExp[9].varValue + " is not existing!\r\n(Change in Constants!)";
                            return ShowError();
                        }
                    }
                    else if (INISettings.glExpType == 0)
                    {
                        PreviousOptimalPhase = "0";
                        for (v = 0; v <= System.Convert.ToInt32(Math.Round((Conversions.ToDouble(INISettings.gconstExp[4].varValue) - Conversions.ToDouble(INISettings.gconstExp[3].varValue)) / Conversions.ToDouble(INISettings.gconstExp[2].varValue) - 1.0)); v++)
                        {
                            PreviousOptimalPhase = PreviousOptimalPhase + " 0";
                        }
                    }
                    else if (INISettings.glExpType == 1)
                    {
                        // Inside case 1 glExpType is 1, so an empty Previous Item List always ends
                        // here. Type 1 cannot build its list without the earlier one.
                        szError = "Link the previous item list!\r\n(Change in Constants!)";
                        return ShowError();
                    }

                    // Type 1 always creates six rows. Each takes Added frequency from the linked
                    // list (row 1, column 1), plus the harmonic count, level and optimal phase.
                    // Phase Index is not written here, yet OnStimulateSelected and
                    // OnStartExperiment split it on commas and need three entries, so it must be
                    // present before a row is played.
                    for (i = 1; i <= 6; i++)
                    {
                        IL.ItemCount = q + 1;

                        IL.set_Item(q, "Index", Proc.TStr(q + 1));
                        IL.set_Item(q, "Added frequency", EventsSettings.PreviousItemList[1, 1]);
                        IL.set_Item(q, "Number of Harmonics", INISettings.gconstExp[0].varValue);
                        IL.set_Item(q, "Level", Proc.TStr(Math.Round(10.0 * Proc.Log10(Conversions.ToDouble(INISettings.gconstExp[0].varValue) * 776247.1166286912), 2)));

                        for (m = 1; m <= System.Convert.ToInt32(Math.Round((Conversions.ToDouble(INISettings.gconstExp[4].varValue) - Conversions.ToDouble(INISettings.gconstExp[3].varValue)) / Conversions.ToDouble(INISettings.gconstExp[2].varValue))); m++)
                        {
                            IL.set_Item(q, "Optimal phase", PreviousOptimalPhase);
                        }

                        // Result.CalculateResultsExp1 is called after each row is written, so it
                        // runs six times, each time with one more row in the list.
                        Result.CalculateResultsExp1();
                        q++;
                    }

                    // Here glExpType is 1, so the type-1 branches apply. Three harmonics first set
                    // 0; then, because 3 is odd, the midpoint comparison may overwrite it, so an
                    // added frequency of 4200 ends as 1. Even counts draw 0 or 1 at random.
                    if (Conversion.Val(INISettings.gconstExp[10].varValue) == 0.0)
                    {
                        GlobalVariables.randomchoice = 0;
                    }
                    else
                    {
                        if (Conversion.Val(INISettings.gconstExp[0].varValue) == 3.0)
                        {
                            GlobalVariables.randomchoice = 0;
                        }

                        if (Conversion.Val(INISettings.gconstExp[0].varValue) % 2.0 == 0.0 & INISettings.glExpType == 1)
                        {
                            GlobalVariables.randomchoice = Convert.ToInt32(Math.Round(Math.Floor(VBMath.Rnd() * 2.0F)));
                        }
                        else if (Conversion.Val(INISettings.gconstExp[0].varValue) % 2.0 == 0.0 & INISettings.glExpType == 2)
                        {
                            if (Conversions.ToInteger(EventsSettings.PreviousItemList[1, 1]) <
                                (Conversions.ToInteger(INISettings.gconstExp[4].varValue) +
                                Conversions.ToInteger(INISettings.gconstExp[3].varValue))
                                / 2.0) { GlobalVariables.randomchoice = 0; }
                            if (Conversions.ToInteger(EventsSettings.PreviousItemList[1, 1]) >
                                (Conversions.ToInteger(INISettings.gconstExp[4].varValue) +
                                Conversions.ToInteger(INISettings.gconstExp[3].varValue))
                                / 2.0) { GlobalVariables.randomchoice = 1; }
                        }
                        else if (Conversion.Val(INISettings.gconstExp[0].varValue) % 2.0 == 1.0 & INISettings.glExpType == 1)
                        {
                            if (Conversions.ToInteger(EventsSettings.PreviousItemList[1, 1]) <
                                (Conversions.ToInteger(INISettings.gconstExp[4].varValue) +
                                Conversions.ToInteger(INISettings.gconstExp[3].varValue))
                                / 2.0)
                            { GlobalVariables.randomchoice = 0; }
                            if (Conversions.ToInteger(EventsSettings.PreviousItemList[1, 1]) >
                                (Conversions.ToInteger(INISettings.gconstExp[4].varValue) +
                                Conversions.ToInteger(INISettings.gconstExp[3].varValue))
                                / 2.0)
                            { GlobalVariables.randomchoice = 1; }
                        }
                        else if (Conversion.Val(INISettings.gconstExp[0].varValue) % 2.0 == 1.0 & INISettings.glExpType == 2)
                        {
                            if (Conversions.ToInteger(EventsSettings.PreviousItemList[1, 1])
                                < (Conversions.ToInteger(INISettings.gconstExp[4].varValue) +
                                Conversions.ToInteger(INISettings.gconstExp[3].varValue))
                                / 2.0) { GlobalVariables.randomchoice = 1; }
                            if (Conversions.ToInteger(EventsSettings.PreviousItemList[1, 1]) >
                                (Conversions.ToInteger(INISettings.gconstExp[4].varValue) +
                                Conversions.ToInteger(INISettings.gconstExp[3].varValue))
                                / 2.0) { GlobalVariables.randomchoice = 0; }
                        }
                    }
                    break;

                case 2:
                    // Type 2 crosses the values of variable slot 1 (written as ITD) with C values.
                    // For the first ITD the C values come from slot 2 and Start ILD follows the
                    // constant test below. For every later ITD they come from slot 0 and Start ILD
                    // is always random. For example, 2 ITDs, 3 values in slot 2 and 4 in slot 0
                    // give 3 + 4 = 7 rows.
                    for (j = 0; j <= Information.UBound(INISettings.gvarExp[1].varValue, 1); j++)
                    {
                        if (j == 0)
                        {
                            for (m = 0; m <= Information.UBound(INISettings.gvarExp[2].varValue, 1); m++)
                            {
                                IL.ItemCount = q + 1;

                                IL.set_Item(q, "Index", Proc.TStr(q + 1));
                                IL.set_Item(q, "ITD", Proc.TStr(Math.Round(Conversion.Val(INISettings.gvarExp[1].varValue[j]), 2)));
                                IL.set_Item(q, "C-Value", Proc.TStr(Math.Round(Conversion.Val(INISettings.gvarExp[2].varValue[m]), 2)));

                                // When constant slot 5 has no value, Start ILD is (floor(Rnd ×
                                // 202) − 100) / 10, a value from −10.0 to 10.1 in steps of 0.1.
                                // Otherwise the constant, rounded to two decimals, is used for
                                // every row of the first ITD.
                                if (INISettings.gconstExp[5].varValue == null)
                                {
                                    IL.set_Item(q, "Start ILD", Proc.TStr((Math.Floor(VBMath.Rnd() * 202.0F) - 100.0) / 10.0));
                                }
                                else
                                {
                                    IL.set_Item(q, "Start ILD", Proc.TStr(Math.Round(Conversion.Val(INISettings.gconstExp[5].varValue), 2)));
                                }

                                q++;
                            }
                        }
                        else
                        {
                            for (i = 0; i <= Information.UBound(INISettings.gvarExp[0].varValue, 1); i++)
                            {
                                IL.ItemCount = q + 1;

                                IL.set_Item(q, "Index", Proc.TStr(q + 1));
                                IL.set_Item(q, "ITD", Proc.TStr(Math.Round(Conversion.Val(INISettings.gvarExp[1].varValue[j]), 2)));
                                IL.set_Item(q, "C-Value", Proc.TStr(Math.Round(Conversion.Val(INISettings.gvarExp[0].varValue[i]), 2)));
                                IL.set_Item(q, "Start ILD", Proc.TStr((Math.Floor(VBMath.Rnd() * 202.0F) - 100.0) / 10.0));

                                q++;
                            }
                        }
                    }
                    break;

                case 3:
                    // Type 3 crosses every ITD (slot 1) with every C value (slot 0). Start IC is
                    // round(100 × (Rnd / 2 + 0.5)) / 100, so it lies between 0.50 and 1.00 with
                    // two decimals.
                    for (j = 0; j <= Information.UBound(INISettings.gvarExp[1].varValue, 1); j++)
                    {
                        for (i = 0; i <= Information.UBound(INISettings.gvarExp[0].varValue, 1); i++)
                        {
                            IL.ItemCount = q + 1;

                            IL.set_Item(q, "Index", Proc.TStr(q + 1));
                            IL.set_Item(q, "ITD", Proc.TStr(Math.Round(Conversion.Val(INISettings.gvarExp[1].varValue[j]), 2)));
                            IL.set_Item(q, "C-Value", Proc.TStr(Math.Round(Conversion.Val(INISettings.gvarExp[0].varValue[i]), 2)));
                            IL.set_Item(q, "Start IC", Proc.TStr(Math.Round(100.0 * (VBMath.Rnd() / 2.0F + 0.5)) / 100.0));

                            q++;
                        }
                    }
                    break;

                case 4:
                    if (Conversions.ToDouble(INISettings.gconstExp[9].varValue) == 1.0)
                    {
                        for (j = 0; j <= Information.UBound(INISettings.gvarExp[2].varValue, 1); j++)
                        {
                            for (i = 0; i <= Information.UBound(INISettings.gvarExp[0].varValue, 1); i++)
                            {
                                for (m = 0; m <= 1; m++)
                                {
                                    IL.ItemCount = q + 1;

                                    IL.set_Item(q, "Index", Proc.TStr(q + 1));
                                    IL.set_Item(q, "IC", Proc.TStr(Math.Round(Conversion.Val(INISettings.gvarExp[2].varValue[j]), 2)));
                                    IL.set_Item(q, "C-Value", Proc.TStr(Math.Round(Conversion.Val(INISettings.gvarExp[0].varValue[i]), 2)));
                                    IL.set_Item(q, "Target Position", Proc.TStr(m));

                                    q++;
                                }
                            }
                        }
                    }
                    else
                    {
                        for (j = 0; j <= Information.UBound(INISettings.gvarExp[2].varValue, 1); j++)
                        {
                            for (i = 0; i <= Information.UBound(INISettings.gvarExp[0].varValue, 1); i++)
                            {
                                IL.ItemCount = q + 1;

                                IL.set_Item(q, "Index", Proc.TStr(q + 1));
                                IL.set_Item(q, "IC", Proc.TStr(Math.Round(Conversion.Val(INISettings.gvarExp[2].varValue[j]), 2)));
                                IL.set_Item(q, "C-Value", Proc.TStr(Math.Round(Conversion.Val(INISettings.gvarExp[0].varValue[i]), 2)));
                                IL.set_Item(q, "Target Position", Proc.TStr(0));

                                q++;
                            }
                        }
                    }
                    break;

                case 5:
                    // Type 5 makes two rows per C value: Start SPL from variable slot 1 element 0
                    // with Dec. Rule 0, then element 1 with Dec. Rule 1. Slot 1 therefore needs at
                    // least two values. OnStartExperiment turns Dec. Rule into a step direction of
                    // −1 or +1.
                    for (i = 0; i <= Information.UBound(INISettings.gvarExp[0].varValue, 1); i++)
                    {
                        for (j = 0; j <= 1; j++)
                        {
                            IL.ItemCount = q + 1;

                            IL.set_Item(q, "Index", Proc.TStr(q + 1));
                            IL.set_Item(q, "C-Value", Proc.TStr(Math.Round(Conversion.Val(INISettings.gvarExp[0].varValue[i]), 2)));
                            IL.set_Item(q, "START SPL", Proc.TStr(Math.Round(Conversion.Val(INISettings.gvarExp[1].varValue[j]), 2)));
                            IL.set_Item(q, "Dec. Rule", Conversions.ToString(j));

                            q++;
                        }
                    }
                    break;
            }
            // Column widths are recomputed once after all rows exist, and 0 signals success to the
            // caller.
            IL.SetOptimalColWidth();

            return 0;

            // Local function that shares szError with the enclosing method. It shows the text in
            // an error box, and its 1 becomes the method's return value through each return
            // ShowError().
            int ShowError()
            {
                Interaction.MsgBox(szError, MsgBoxStyle.Critical, "Create Item List");
                return 1;
            }
        }

        /// <summary>
        /// Static fields shared across handlers. randomchoice is set to 0 or 1 by OnCreateItemList
        /// for types 0 and 1 and keeps its value between calls, because the rules there do not
        /// assign it in every case.
        /// </summary>
        public class GlobalVariables
        {
            public static int startILD = 0;
            public static int randomchoice = 0;
            public static string bestphases = null;
        }

        /// <summary>
        /// Plays row lRow once without waiting for a subject response. For each type it derives
        /// file names, creates any file CheckStimulationFile reports missing, sets per-interval
        /// levels through /DAC/SetVol, then loads, starts and waits for every interval. It returns
        /// an empty string on success and also on cancel, or "Stimulate Selected Item: " plus the
        /// error text. lTO receives the timeout used.
        /// </summary>
        public static string OnStimulateSelected(ref int lRow, ref int lTO, ref string szLeft, ref string szRight)
        {
            double x = 0.0;
            double x2 = 0.0;
            long StartDelay = 0;
            string[] szFileLeft = new string[3];
            string[] szFileRight = new string[3];
            string[] szSeq;
            int k = 0;
            int q;
            int t = 0;
            int z = 0;
            double y = 0.0;
            string szHelp = "";
            clsItemList IL = FWintern.ItemList;
            // StartDelay is passed by reference to every WaitHP call in this method, starting with
            // this zero-length call. A true result from a timed WaitHP call is handled as a
            // cancel.
            FWintern.WaitHP(ref StartDelay, 0);
            // The list's current item is moved to the row being played, before any file name is
            // built for it.
            IL.ItemIndex = lRow;
            switch (INISettings.glExpType)
            {
                case 0:
                    // Files are created only when CheckStimulationFile reports them missing.
                    // szHelp stays empty for existing files, and any non-empty text from a
                    // creation call ends the method through Fail.
                    szFileLeft[0] = Create.CreateStimFileName(ref lRow, 0);
                    if (!STIM.CheckStimulationFile(ref szFileLeft[0]))
                    {
                        szHelp = Create.CreateStimulus(lRow, 0, Conversions.ToInteger(IL.get_Item(lRow, "Phase Index")), szFileLeft[0]);
                    }
                    if (Strings.Len(szHelp) > 0)
                        return Fail();

                    szFileRight[0] = Create.CreateStimFileName(ref lRow, 1);
                    if (!STIM.CheckStimulationFile(ref szFileRight[0]))
                    {
                        szHelp = Create.CreateStimulus(lRow, 1, Conversions.ToInteger(IL.get_Item(lRow, "Phase Index")), szFileRight[0]);
                    }
                    if (Strings.Len(szHelp) > 0)
                        return Fail();

                    // Timeout for one interval is 2 × (duration + |ITD|) + 100, i.e. 2 × (300 +
                    // 700) + 100 = 2100 with the defaults.
                    lTO = System.Convert.ToInt32(Math.Round(2.0 * (Conversions.ToDouble(INISettings.gconstExp[5].varValue) + Math.Abs(Conversions.ToDouble(INISettings.gconstExp[6].varValue))) + 100.0));

                    szHelp = Output.LoadStimulationFile(szFileLeft[0], szFileRight[0]);
                    if (Strings.Len(szHelp) > 0)
                        return Fail();
                    ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(0, 3);
                    ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(1, 3);
                    // k is still 0 here, so type 0 always waits the pre-stimulus break before the
                    // visual lead-in.
                    if (k == 0 && FWintern.WaitHP(ref StartDelay, INISettings.glPreStimBreak)) { return FullCancel(); }
                    if (FWintern.WaitHP(ref StartDelay, INISettings.glPreStimVisu)) { return FullCancel(); }
                    ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Starting stimulation");

                    // Levels are sent only for acoustic output. Each ear's sAmp is offset by 100,
                    // so −35.2 becomes 64.8. The channel number is the configured headphone index
                    // minus one.
                    if (INISettings.gStimOutput == STIM.GENMODE.genAcoustical)
                    {
                        Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPLeft - 1), INISettings.gfreqParL[0].sAmp + 100.0);
                        Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPRight - 1), INISettings.gfreqParR[0].sAmp + 100.0);
                    }

                    // Starts the output, then waits up to lTO for it to finish. Either step
                    // returning text aborts through Fail.
                    szHelp = Output.StartStimulation();
                    if (Strings.Len(szHelp) > 0) { return Fail(); }
                    szHelp = Output.WaitForReady(lTO);
                    if (Strings.Len(szHelp) > 0) { return Fail(); }
                    if (FWintern.WaitHP(ref StartDelay, INISettings.glPostStimVisu)) { return FullCancel(); }
                    ExpSuite.My.MyProject.Forms.frmExp.ShowStimScreen(256, 0);

                    break;

                case 1:
                    // The row's Phase Index is a comma-separated list. Entries 0, 1 and 2 give the
                    // three intervals, each with its own left and right file, so fewer than three
                    // entries fail on the index.
                    szSeq = Strings.Split(FWintern.ItemList.get_Item(lRow, "Phase Index"), ",", -1, CompareMethod.Binary);

                    szFileLeft[0] = Create.CreateStimSeqFileName(ref lRow, 0, ref szSeq[0]);
                    if (!STIM.CheckStimulationFile(ref szFileLeft[0]))
                    {
                        szHelp = Create.CreateStimulus(lRow, 0, Conversions.ToInteger(szSeq[0]), szFileLeft[0]);
                    }
                    if (Strings.Len(szHelp) > 0)
                        return Fail();
                    szFileRight[0] = Create.CreateStimSeqFileName(ref lRow, 1, ref szSeq[0]);
                    if (!STIM.CheckStimulationFile(ref szFileRight[0]))
                    {
                        szHelp = Create.CreateStimulus(lRow, 1, Conversions.ToInteger(szSeq[0]), szFileRight[0]);
                    }
                    if (Strings.Len(szHelp) > 0)
                        return Fail();

                    szFileLeft[1] = Create.CreateStimSeqFileName(ref lRow, 0, ref szSeq[1]);
                    if (!STIM.CheckStimulationFile(ref szFileLeft[1]))
                    {
                        szHelp = Create.CreateStimulus(lRow, 0, Conversions.ToInteger(szSeq[1]), szFileLeft[1]);
                    }
                    if (Strings.Len(szHelp) > 0)
                        return Fail();
                    szFileRight[1] = Create.CreateStimSeqFileName(ref lRow, 1, ref szSeq[1]);
                    if (!STIM.CheckStimulationFile(ref szFileRight[1]))
                    {
                        szHelp = Create.CreateStimulus(lRow, 1, Conversions.ToInteger(szSeq[1]), szFileRight[1]);
                    }
                    if (Strings.Len(szHelp) > 0)
                        return Fail();
                    szFileLeft[2] = Create.CreateStimSeqFileName(ref lRow, 0, ref szSeq[2]);
                    if (!STIM.CheckStimulationFile(ref szFileLeft[2]))
                    {
                        szHelp = Create.CreateStimulus(lRow, 0, Conversions.ToInteger(szSeq[2]), szFileLeft[2]);
                    }
                    if (Strings.Len(szHelp) > 0)
                        return Fail();
                    szFileRight[2] = Create.CreateStimSeqFileName(ref lRow, 1, ref szSeq[2]);
                    if (!STIM.CheckStimulationFile(ref szFileRight[2]))
                    {
                        szHelp = Create.CreateStimulus(lRow, 1, Conversions.ToInteger(szSeq[2]), szFileRight[2]);
                    }
                    if (Strings.Len(szHelp) > 0)
                        return Fail();

                    // Cancel is checked once, after all six files exist and before anything plays.
                    if (FWintern.gblnCancel) { return FullCancel(); }

                    // Timeout for the three-interval sequence is 6 × (duration + |ITD|) + 2 ×
                    // pre-break + 100, i.e. 6 × 1000 + 1000 + 100 = 7100 with a 500 ms pre-break.
                    lTO = System.Convert.ToInt32(Math.Round(6.0 * (Conversions.ToDouble(INISettings.gconstExp[5].varValue) + Math.Abs(Conversions.ToDouble(INISettings.gconstExp[6].varValue))) + (2 * INISettings.glPreStimBreak) + 100.0));
                    for (k = 0; k <= 2; k++)
                    {
                        szHelp = Output.LoadStimulationFile(szFileLeft[k], szFileRight[k]);
                        if (Strings.Len(szHelp) > 0)
                            return Fail();
                        ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(0, 3);
                        ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(1, 3);

                        // The pre-stimulus break precedes only the first interval. The second and
                        // third are separated by the inter-stimulus break instead.
                        if (k == 0)
                        {
                            if (FWintern.WaitHP(ref StartDelay, INISettings.glPreStimBreak)) { return FullCancel(); }
                        }
                        else if ((k == 1 || k == 2) && FWintern.WaitHP(ref StartDelay, INISettings.glInterStimBreak)) { return FullCancel(); }
                        if (FWintern.WaitHP(ref StartDelay, INISettings.glPreStimVisu)) { return FullCancel(); }
                        ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Starting stimulation");

                        if (INISettings.gStimOutput == STIM.GENMODE.genAcoustical)
                        {
                            Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPLeft - 1), INISettings.gfreqParL[0].sAmp + 100.0);
                            Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPRight - 1), INISettings.gfreqParR[0].sAmp + 100.0);
                        }
                        szHelp = Output.StartStimulation();
                        if (Strings.Len(szHelp) > 0) { return Fail(); }
                        szHelp = Output.WaitForReady(lTO);
                        if (Strings.Len(szHelp) > 0) { return Fail(); }
                        if (FWintern.WaitHP(ref StartDelay, INISettings.glPostStimVisu)) { return FullCancel(); }
                        ExpSuite.My.MyProject.Forms.frmExp.ShowStimScreen(256, 0);
                    }
                    break;

                case 2:
                    // Type 2 plays three target presentations followed by three pointer
                    // presentations. x is the row's START ILD, split equally between the ears with
                    // opposite signs for the pointer.
                    x = Conversion.Val(IL.get_Item(lRow, "START ILD"));
                    x2 = 0.0;

                    szFileLeft[0] = Create.CreateTargetFileName(ref lRow, 0);
                    if (!STIM.CheckStimulationFile(ref szFileLeft[0]))
                    {
                        szHelp = Create.CreateTarget(lRow, 0, szFileLeft[0]);
                    }
                    if (Strings.Len(szHelp) > 0)
                        return Fail();
                    szFileRight[0] = Create.CreateTargetFileName(ref lRow, 1);
                    if (!STIM.CheckStimulationFile(ref szFileRight[0]))
                    {
                        szHelp = Create.CreateTarget(lRow, 1, szFileRight[0]);
                    }
                    if (Strings.Len(szHelp) > 0)
                        return Fail();
                    // The pointer file name depends only on the row, so the left and right calls
                    // produce the same name.
                    szFileLeft[1] = Create.CreatePointerFileName(ref lRow);
                    if (!STIM.CheckStimulationFile(ref szFileLeft[1]))
                    {
                        szHelp = Create.CreatePointerSignal(lRow, 0, szFileLeft[1]);
                    }
                    if (Strings.Len(szHelp) > 0)
                        return Fail();
                    szFileRight[1] = Create.CreatePointerFileName(ref lRow);
                    if (!STIM.CheckStimulationFile(ref szFileRight[1]))
                    {
                        szHelp = Create.CreatePointerSignal(lRow, 1, szFileRight[1]);
                    }
                    if (Strings.Len(szHelp) > 0)
                        return Fail();

                    // Timeout is 2 × (6 × harmonics + 4 × pre-break + 4 × inter-break). For
                    // example, 3 harmonics with 500 and 300 ms breaks give 2 × (18 + 2000 + 1200)
                    // = 6436.
                    lTO = System.Convert.ToInt32(Math.Round(2.0 * (6.0 * Conversions.ToDouble(INISettings.gconstExp[0].varValue) + 4 * INISettings.glPreStimBreak + 4 * INISettings.glInterStimBreak)));

                    // Intervals 0 to 2 use constant slots 6 and 7 as left and right levels;
                    // intervals 3 to 5 subtract slot 8 and shift by ∓x/2. For example, −20, −20,
                    // slot 8 = 5 and x = 4 send 73 and 77 and report "−27 dB FS / −23 dB FS",
                    // since the status omits the +100.
                    for (k = 0; k <= 5; k++)
                    {
                        szHelp = null;
                        if (k == 0 || k == 1 || k == 2)
                        {
                            Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPLeft - 1), Conversion.Val(INISettings.gconstExp[6].varValue) + 100.0);
                            Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPRight - 1), Conversion.Val(INISettings.gconstExp[7].varValue) + 100.0);
                            szHelp = Proc.TStr(Math.Round(Conversion.Val(INISettings.gconstExp[6].varValue), 2)) + " dB FS / " + Proc.TStr(Math.Round(Conversion.Val(INISettings.gconstExp[7].varValue), 2)) + " dB FS";
                        }
                        else if (k == 3 || k == 4 || k == 5)
                        {
                            Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPLeft - 1), Conversion.Val(INISettings.gconstExp[6].varValue) + 100.0 - Conversion.Val(INISettings.gconstExp[8].varValue) - x / 2.0);
                            Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPRight - 1), Conversion.Val(INISettings.gconstExp[7].varValue) + 100.0 - Conversion.Val(INISettings.gconstExp[8].varValue) + x / 2.0);
                            szHelp = Proc.TStr(Math.Round(Conversion.Val(INISettings.gconstExp[6].varValue) - Conversion.Val(INISettings.gconstExp[8].varValue) - x / 2.0, 2)) + " dB FS / " + Proc.TStr(Math.Round(Conversion.Val(INISettings.gconstExp[7].varValue) - Conversion.Val(INISettings.gconstExp[8].varValue) + x / 2.0, 2)) + " dB FS";
                        }
                        ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Loading stimulus (Levels: " + szHelp + ")");

                        if (k == 0 || k == 1 || k == 2)
                        {
                            szHelp = Output.LoadStimulationFile(szFileLeft[0], szFileRight[0]);
                        }
                        if (k == 3 || k == 4 || k == 5)
                        {
                            szHelp = Output.LoadStimulationFile(szFileLeft[1], szFileRight[1]);
                        }
                        if (Strings.Len(szHelp) > 0)
                            return Fail();

                        // A cancel found here sets the status and returns an empty string, the
                        // same result FullCancel gives.
                        if (FWintern.gblnCancel) { ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Stimulation canceled"); return ""; }

                        // Each group of three starts with the pre-stimulus break, and intervals
                        // inside a group are separated by the inter-stimulus break.
                        if (k == 0 || k == 3)
                        {
                            if (FWintern.WaitHP(ref StartDelay, INISettings.glPreStimBreak))
                            { return FullCancel(); }
                        }
                        else if (k == 1 || k == 2 || k == 4 || k == 5)
                        {
                            if (FWintern.WaitHP(ref StartDelay, INISettings.glInterStimBreak))
                            { return FullCancel(); }
                        }

                        // DoEvents lets pending window messages be processed before the start and
                        // again before gblnCancel is checked.
                        Application.DoEvents();
                        ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Starting stimulation");

                        szHelp = Output.StartStimulation();
                        if (Strings.Len(szHelp) > 0) { return Fail(); }
                        Application.DoEvents();
                        if (FWintern.gblnCancel)
                        {
                            ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Stimulation canceled"); return "";
                        }
                        ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Stimulation in process - Please wait...");
                        szHelp = Output.WaitForReady(lTO);
                        if (Strings.Len(szHelp) > 0) { return Fail(); }

                        // When constant slot 9 equals 1, k jumps by 2 more. The loop then plays
                        // only k = 0 and k = 3, i.e. one target and one pointer.
                        if (Conversions.ToDouble(INISettings.gconstExp[9].varValue) == 1.0) { k = k + 2; }
                    }
                    if (Strings.Len(szHelp) > 0)
                        return Fail();

                    // Both channel volumes are set to 0 once the sequence has ended.
                    Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPLeft - 1), 0);
                    Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPRight - 1), 0);

                    break;

                case 3:

                    // Inside this case glExpType is 3, so x becomes the row's START IC. x2 stays
                    // 0, so intervals 3 to 5 get only the slot-8 offset, with no ILD shift.
                    if (INISettings.glExpType == 3)
                    {
                        x = Conversion.Val(IL.get_Item(lRow, "START IC"));
                    }
                    if (INISettings.glExpType == 4)
                    {
                        x = Conversion.Val(IL.get_Item(lRow, "IC"));
                    }
                    x2 = 0.0;

                    szFileLeft[0] = Create.CreateTargetFileName(ref lRow, 0);
                    if (!STIM.CheckStimulationFile(ref szFileLeft[0]))
                    {
                        szHelp = Create.CreateTarget(lRow, 0, szFileLeft[0]);
                    }
                    if (Strings.Len(szHelp) > 0)
                        return Fail();
                    szFileRight[0] = Create.CreateTargetFileName(ref lRow, 1);
                    if (!STIM.CheckStimulationFile(ref szFileRight[0]))
                    {
                        szHelp = Create.CreateTarget(lRow, 1, szFileRight[0]);
                    }
                    if (Strings.Len(szHelp) > 0)
                        return Fail();
                    // The reference files for IC x are rebuilt on every call, without the
                    // existence check used for the targets.
                    szFileLeft[1] = Create.CreateReferenceFileName(ref lRow, x, 0);
                    szHelp = Create.CreateReference(lRow, 0, x, szFileLeft[1]);
                    if (Strings.Len(szHelp) > 0)
                        return Fail();
                    szFileRight[1] = Create.CreateReferenceFileName(ref lRow, x, 1);
                    szHelp = Create.CreateReference(lRow, 1, x, szFileRight[1]);
                    if (Strings.Len(szHelp) > 0)
                        return Fail();

                    lTO = System.Convert.ToInt32(Math.Round(2.0 * (6.0 * Conversions.ToDouble(INISettings.gconstExp[0].varValue) + 4 * INISettings.glPreStimBreak + 4 * INISettings.glInterStimBreak)));

                    for (k = 0; k <= 5; k++)
                    {
                        if (k == 0 || k == 1 || k == 2)
                        {
                            Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPLeft - 1), Conversions.ToDouble(INISettings.gconstExp[6].varValue) + 100.0);
                            Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPRight - 1), Conversions.ToDouble(INISettings.gconstExp[7].varValue) + 100.0);
                        }
                        else if (k == 3 || k == 4 || k == 5)
                        {
                            Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPLeft - 1), Conversions.ToDouble(INISettings.gconstExp[6].varValue) + 100.0 - Conversions.ToDouble(INISettings.gconstExp[8].varValue) - x2 / 2.0);
                            Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPRight - 1), Conversions.ToDouble(INISettings.gconstExp[7].varValue) + 100.0 - Conversions.ToDouble(INISettings.gconstExp[8].varValue) + x2 / 2.0);
                        }
                        ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Loading stimulus");

                        if (k == 0 || k == 1 || k == 2)
                        {
                            szHelp = Output.LoadStimulationFile(szFileLeft[0], szFileRight[0]);
                        }
                        if (k == 3 || k == 4 || k == 5)
                        {
                            szHelp = Output.LoadStimulationFile(szFileLeft[1], szFileRight[1]);
                        }
                        if (Strings.Len(szHelp) > 0)
                            return Fail();

                        if (FWintern.gblnCancel) { ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Stimulation canceled"); return ""; }

                        // Type 3 waits only before interval 0 (pre-break) and interval 3
                        // (inter-break). Intervals inside a group follow each other without a
                        // break.
                        if (k == 0)
                        {
                            if (FWintern.WaitHP(ref StartDelay, INISettings.glPreStimBreak))
                            { return FullCancel(); }
                        }
                        else if (k == 3)
                        {
                            if (FWintern.WaitHP(ref StartDelay, INISettings.glInterStimBreak))
                            { return FullCancel(); }
                        }

                        Application.DoEvents();
                        ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Starting stimulation");

                        szHelp = Output.StartStimulation();
                        if (Strings.Len(szHelp) > 0) { return Fail(); }
                        Application.DoEvents();
                        if (FWintern.gblnCancel)
                        {
                            ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Stimulation canceled"); return "";
                        }
                        ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Stimulation in process - Please wait...");
                        szHelp = Output.WaitForReady(lTO);
                        if (Strings.Len(szHelp) > 0) { return Fail(); }

                        if (Conversions.ToDouble(INISettings.gconstExp[9].varValue) == 1.0) { k = k + 2; }
                    }
                    if (Strings.Len(szHelp) > 0)
                        return Fail();

                    Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPLeft - 1), 0);
                    Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPRight - 1), 0);

                    break;
                case 4:
                    // Type 4 fills two file pairs, with the arrays reallocated to two entries. If
                    // constant slot 5 equals 1 the first pair is a reference at the row's C-Value,
                    // otherwise the target. The second pair is always a reference at the row's IC.
                    x2 = 0.0;
                    szHelp = "";
                    szFileLeft = new string[2];
                    szFileRight = new string[2];

                    if (Conversions.ToDouble(INISettings.gconstExp[5].varValue) == 1.0)
                    {
                        x = Conversion.Val(IL.get_Item(lRow, "C-Value"));
                        szFileLeft[0] = Create.CreateReferenceFileName(ref lRow, x, 0);
                        if (!STIM.CheckStimulationFile(ref szFileLeft[0]))
                        {
                            szHelp = Create.CreateReference(lRow, 0, x, szFileLeft[0]);
                        }
                        if (Strings.Len(szHelp) > 0)
                            return Fail();
                        szFileRight[0] = Create.CreateReferenceFileName(ref lRow, x, 1);
                        if (!STIM.CheckStimulationFile(ref szFileRight[0]))
                        {
                            szHelp = Create.CreateReference(lRow, 1, x, szFileRight[0]);
                        }
                        if (Strings.Len(szHelp) > 0)
                            return Fail();
                        if (FWintern.gblnCancel) { return FullCancel(); }

                        x = Conversion.Val(IL.get_Item(lRow, "IC"));
                        szFileLeft[1] = Create.CreateReferenceFileName(ref lRow, x, 0);
                        if (!STIM.CheckStimulationFile(ref szFileLeft[1]))
                        {
                            szHelp = Create.CreateReference(lRow, 0, x, szFileLeft[1]);
                        }
                        if (Strings.Len(szHelp) > 0)
                            return Fail();
                        szFileRight[1] = Create.CreateReferenceFileName(ref lRow, x, 1);
                        if (!STIM.CheckStimulationFile(ref szFileRight[1]))
                        {
                            szHelp = Create.CreateReference(lRow, 1, x, szFileRight[1]);
                        }
                        if (Strings.Len(szHelp) > 0)
                            return Fail();
                        if (FWintern.gblnCancel) { return FullCancel(); }
                    }
                    else
                    {
                        szFileLeft[0] = Create.CreateTargetFileName(ref lRow, 0);
                        if (!STIM.CheckStimulationFile(ref szFileLeft[0]))
                        {
                            szHelp = Create.CreateTarget(lRow, 0, szFileLeft[0]);
                        }
                        if (Strings.Len(szHelp) > 0)
                            return Fail();
                        szFileRight[0] = Create.CreateTargetFileName(ref lRow, 1);
                        if (!STIM.CheckStimulationFile(ref szFileRight[0]))
                        {
                            szHelp = Create.CreateTarget(lRow, 1, szFileRight[0]);
                        }
                        if (Strings.Len(szHelp) > 0)
                            return Fail();
                        if (FWintern.gblnCancel) { return FullCancel(); }

                        x = Conversion.Val(IL.get_Item(lRow, "IC"));
                        szFileLeft[1] = Create.CreateReferenceFileName(ref lRow, x, 0);
                        if (!STIM.CheckStimulationFile(ref szFileLeft[1]))
                        {
                            szHelp = Create.CreateReference(lRow, 0, x, szFileLeft[1]);
                        }
                        if (Strings.Len(szHelp) > 0)
                            return Fail();
                        szFileRight[1] = Create.CreateReferenceFileName(ref lRow, x, 1);
                        if (!STIM.CheckStimulationFile(ref szFileRight[1]))
                        {
                            szHelp = Create.CreateReference(lRow, 1, x, szFileRight[1]);
                        }
                        if (Strings.Len(szHelp) > 0)
                            return Fail();
                        if (FWintern.gblnCancel) { return FullCancel(); }
                    }

                    // Target Position sets the playing order. 0 walks q from 0 up to 1, so the
                    // first pair plays first. 1 walks q from 1 down to 0 with step −1. The loop
                    // condition switches between q <= k and q >= k on the sign of the step.
                    if (Conversion.Val(IL.get_Item(lRow, "Target Position")) == 0.0) { t = 0; k = 1; z = 1; }
                    else if (Conversion.Val(IL.get_Item(lRow, "Target Position")) == 1.0) { t = 1; k = 0; z = -1; }
                    lTO = System.Convert.ToInt32(Math.Round(2.0 * (6.0 * Conversions.ToDouble(INISettings.gconstExp[0].varValue) + 4 * INISettings.glPreStimBreak + 4 * INISettings.glInterStimBreak)));

                    for (q = t; z < 0 ? q >= k : q <= k; q += z)
                    {
                        ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Loading stimulus");
                        szHelp = Output.LoadStimulationFile(szFileLeft[q], szFileRight[q]);
                        if (Strings.Len(szHelp) > 0)
                            return Fail();
                        if (FWintern.gblnCancel) { return FullCancel(); }
                        ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(0, 3);
                        ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(1, 3);

                        FWintern.WaitHP(ref StartDelay, 0);
                        // The pre-stimulus break goes before whichever pair plays first and the
                        // inter-stimulus break before the second, in either order.
                        if ((q == 0 && Conversion.Val(IL.get_Item(lRow, "Target Position")) == 0.0) || (q == 1 && Conversion.Val(IL.get_Item(lRow, "Target Position")) == 1.0))
                        {
                            if (FWintern.WaitHP(ref StartDelay, INISettings.glPreStimBreak))
                            { return FullCancel(); }
                        }
                        if ((q == 1 && Conversion.Val(IL.get_Item(lRow, "Target Position")) == 0.0) || (q == 0 && Conversion.Val(IL.get_Item(lRow, "Target Position")) == 1.0))
                        {
                            if (FWintern.WaitHP(ref StartDelay, INISettings.glInterStimBreak))
                            { return FullCancel(); }
                        }
                        ExpSuite.My.MyProject.Forms.frmExp.ShowStimScreen(0, 0);
                        Application.DoEvents();
                        FWintern.WaitHP(ref StartDelay, 0);
                        // y is taken from variable slot 3 at the position where variable slot 0
                        // equals the row's C-value. Without a match, y keeps its previous value,
                        // which is 0.0 on the first pass.
                        for (int j = 0; j <= Information.UBound(INISettings.gvarExp[0].varValue, 1); j++)
                        {
                            if (Conversion.Val(INISettings.gvarExp[0].varValue[j]) == Conversion.Val(FWintern.ItemList.get_Item(lRow, "C-value")))
                            {
                                y = Conversion.Val(INISettings.gvarExp[3].varValue[j]);
                            }
                        }
                        // szHelp is set first so that any of the four checks fails with "Level too
                        // high!". Each ear's level for the first pair (slot 6 or 7 plus y) and for
                        // the second (plus slot 8, ∓x2/2) must stay at or below 0. For example,
                        // slot 6 = −10 with y = 12 gives 2 and fails.
                        szHelp = "Level too high!";
                        if (Conversions.ToDouble(INISettings.gconstExp[6].varValue) + y > 0)
                        {
                            return Fail();
                        }
                        if (Conversions.ToDouble(INISettings.gconstExp[7].varValue) + y > 0.0)
                        {
                            return Fail();
                        }
                        if (Conversions.ToDouble(INISettings.gconstExp[6].varValue) + Conversions.ToDouble(INISettings.gconstExp[8].varValue) - x2 / 2.0 > 0.0)
                        {
                            return Fail();
                        }
                        if (Conversions.ToDouble(INISettings.gconstExp[7].varValue) + Conversions.ToDouble(INISettings.gconstExp[8].varValue) + x2 / 2.0 > 0.0)
                        {
                            return Fail();
                        }
                        ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Starting stimulation");

                        // q 0 sends slot 6/7 + 100 + y; q 1 sends slot 6/7 + 100 + slot 8 ∓ x2/2.
                        // x2 is 0 in this case, so both ears get the same offset.
                        if (q == 0)
                        {
                            Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPLeft - 1), Conversions.ToDouble(INISettings.gconstExp[6].varValue) + 100.0 + y);
                            Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPRight - 1), Conversions.ToDouble(INISettings.gconstExp[7].varValue) + 100.0 + y);
                        }
                        else if (q == 1)
                        {
                            Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPLeft - 1), Conversions.ToDouble(INISettings.gconstExp[6].varValue) + 100.0 + Conversions.ToDouble(INISettings.gconstExp[8].varValue) - x2 / 2.0);
                            Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPRight - 1), Conversions.ToDouble(INISettings.gconstExp[7].varValue) + 100.0 + Conversions.ToDouble(INISettings.gconstExp[8].varValue) + x2 / 2.0);
                        }
                        szHelp = Output.StartStimulation();
                        if (Strings.Len(szHelp) > 0) { return Fail(); }
                        szHelp = Output.WaitForReady(lTO);
                        if (Strings.Len(szHelp) > 0) { return Fail(); }
                    }
                    break;
                case 5:
                    // Type 5 plays the row's target, then a reference complex built with the C
                    // value in constant slot 15. The timeout below is 20 × harmonics +
                    // inter-break, i.e. 20 × 3 + 300 = 360.
                    x = Conversions.ToDouble(INISettings.gconstExp[15].varValue);
                    szHelp = "";
                    szFileLeft = new string[2];
                    szFileRight = new string[2];
                    szFileLeft[0] = Create.CreateTargetFileName(ref lRow, 0);
                    if (!STIM.CheckStimulationFile(ref szFileLeft[0]))
                    {
                        szHelp = Create.CreateTarget(lRow, 0, szFileLeft[0]);
                    }
                    if (Strings.Len(szHelp) > 0)
                        return Fail();
                    szFileRight[0] = Create.CreateTargetFileName(ref lRow, 1);
                    if (!STIM.CheckStimulationFile(ref szFileRight[0]))
                    {
                        szHelp = Create.CreateTarget(lRow, 1, szFileRight[0]);
                    }
                    if (Strings.Len(szHelp) > 0)
                        return Fail();
                    if (FWintern.gblnCancel)
                    {
                        return FullCancel();
                    }
                    szFileLeft[1] = Create.CreateSPHCReferenceFileName(ref lRow, x, 0);
                    if (!STIM.CheckStimulationFile(ref szFileLeft[1]))
                    {
                        szHelp = Create.CreateSPHCStimulus(lRow, x, 0, szFileLeft[1]);
                    }
                    if (Strings.Len(szHelp) > 0)
                        return Fail();
                    szFileRight[1] = Create.CreateSPHCReferenceFileName(ref lRow, x, 1);
                    if (!STIM.CheckStimulationFile(ref szFileRight[1]))
                    {
                        szHelp = Create.CreateSPHCStimulus(lRow, x, 1, szFileRight[1]);
                    }
                    if (Strings.Len(szHelp) > 0)
                        return Fail();
                    if (FWintern.gblnCancel)
                    {
                        return FullCancel();
                    }
                    lTO = System.Convert.ToInt32(Math.Round(20.0 * Conversions.ToDouble(INISettings.gconstExp[0].varValue) + INISettings.glInterStimBreak));
                    for (q = 0; q <= 1; q++)
                    {
                        ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Loading stimulus");
                        szHelp = Output.LoadStimulationFile(szFileLeft[q], szFileRight[q]);
                        if (Strings.Len(szHelp) > 0)
                            return Fail();
                        if (FWintern.gblnCancel)
                        {
                            return FullCancel();
                        }
                        ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(0, 3);
                        ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(1, 3);
                        FWintern.WaitHP(ref StartDelay, 0);
                        if (q == 0 && FWintern.WaitHP(ref StartDelay, INISettings.glPreStimBreak))
                        { return FullCancel(); }
                        if (q == 1 && FWintern.WaitHP(ref StartDelay, INISettings.glInterStimBreak))
                        { return FullCancel(); }
                        ExpSuite.My.MyProject.Forms.frmExp.ShowStimScreen(0, 0);
                        Application.DoEvents();
                        FWintern.WaitHP(ref StartDelay, 0);
                        ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Starting stimulation");
                        if (q == 0)
                        {
                            // The first interval's level is offset by the row's START SPL,
                            // converted with Conversions.ToInteger. The second interval uses
                            // constant slot 7 as its offset.
                            int start = Conversions.ToInteger(FWintern.ItemList.get_Item(lRow, "START SPL"));
                            Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPLeft - 1), Conversions.ToDouble(INISettings.gconstExp[5].varValue) + 100.0 + start);
                            Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPRight - 1), Conversions.ToDouble(INISettings.gconstExp[6].varValue) + 100.0 + start);
                        }
                        else if (q == 1)
                        {
                            Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPLeft - 1), Conversions.ToDouble(INISettings.gconstExp[5].varValue) + 100.0 + Conversions.ToDouble(INISettings.gconstExp[7].varValue));
                            Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPRight - 1), Conversions.ToDouble(INISettings.gconstExp[6].varValue) + 100.0 + Conversions.ToDouble(INISettings.gconstExp[7].varValue));
                        }
                        szHelp = Output.StartStimulation();
                        if (Strings.Len(szHelp) > 0)
                            return Fail();
                        szHelp = Output.WaitForReady(lTO);
                        if (Strings.Len(szHelp) > 0)
                            return Fail();
                    }
                    break;
            }

            return "";

            // Local function that prefixes the captured szHelp, so it reports whatever text the
            // failing step left there.
            string Fail()
            {
                return "Stimulate Selected Item: " + szHelp;
            }

            // Sets the cancel status and returns an empty string. Callers therefore tell a cancel
            // from success only through FWintern.gblnCancel.
            string FullCancel()
            {
                ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Stimulation canceled");
                return "";
            }
        }

        /// <summary>
        /// Walks every row and creates any missing stimulus file for the current type, updating the
        /// progress bar and checking gblnCancel after each row. An error shows a message box and
        /// stops; a cancel sets a status and stops, so only a full run ends with "All stimuli
        /// created.". Types 2, 3 and 5 get target and pointer files; type 4 gets target and
        /// reference files at the row's IC.
        /// </summary>
        public static void OnCreateAllStimuli()
        {
            int l;
            double x;
            string szHelp;
            string[] szFileLeft;
            string[] szFileRight;
            string[] szSeq;

            szHelp = "";

            {
                // withBlock aliases the shared item list. Its ItemIndex moves with l, so each
                // Create call sees the row being processed.
                var withBlock = FWintern.ItemList;
                ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Creating all stimuli...");

                for (l = 0; l <= withBlock.ItemCount - 1; l++)
                {
                    withBlock.ItemIndex = l;

                    switch (INISettings.glExpType)
                    {
                        case 0:
                            // File arrays are sized per type: one pair for type 0, three pairs for
                            // type 1, two for the others.
                            szFileLeft = new string[1];
                            szFileRight = new string[1];
                            szFileLeft[0] = Create.CreateStimFileName(ref l, 0);
                            if (!STIM.CheckStimulationFile(ref szFileLeft[0]))
                            {
                                szHelp = Create.CreateStimulus(l, 0, Conversions.ToInteger(withBlock.get_Item(l, "Phase Index")), szFileLeft[0]);
                            }
                            // szHelp carries over between rows and changes only when a file is
                            // actually created. Any non-empty value ends the whole run.
                            if (Strings.Len(szHelp) > 0)
                            { ShowError(); return; }
                            szFileRight[0] = Create.CreateStimFileName(ref l, 1);
                            if (!STIM.CheckStimulationFile(ref szFileRight[0]))
                            {
                                szHelp = Create.CreateStimulus(l, 1, Conversions.ToInteger(withBlock.get_Item(l, "Phase Index")), szFileRight[0]);
                            }
                            if (Strings.Len(szHelp) > 0)
                            { ShowError(); return; }

                            break;
                        case 1:
                            szFileLeft = new string[3];
                            szFileRight = new string[3];
                            // As in the other handlers, Phase Index must hold at least three
                            // comma-separated entries for type 1.
                            szSeq = Strings.Split(FWintern.ItemList.get_Item(l, "Phase Index"), ",", -1, CompareMethod.Binary);
                            szFileLeft[0] = Create.CreateStimSeqFileName(ref l, 0, ref szSeq[0]);
                            if (!STIM.CheckStimulationFile(ref szFileLeft[0]))
                            {
                                szHelp = Create.CreateStimulus(l, 0, Conversions.ToInteger(szSeq[0]), szFileLeft[0]);
                            }
                            if (Strings.Len(szHelp) > 0)
                            { ShowError(); return; }
                            szFileRight[0] = Create.CreateStimSeqFileName(ref l, 1, ref szSeq[0]);
                            if (!STIM.CheckStimulationFile(ref szFileRight[0]))
                            {
                                szHelp = Create.CreateStimulus(l, 1, Conversions.ToInteger(szSeq[0]), szFileRight[0]);
                            }
                            if (Strings.Len(szHelp) > 0)
                            { ShowError(); return; }

                            szFileLeft[1] = Create.CreateStimSeqFileName(ref l, 0, ref szSeq[1]);
                            if (!STIM.CheckStimulationFile(ref szFileLeft[1]))
                            {
                                szHelp = Create.CreateStimulus(l, 0, Conversions.ToInteger(szSeq[1]), szFileLeft[1]);
                            }
                            if (Strings.Len(szHelp) > 0)
                            { ShowError(); return; }
                            szFileRight[1] = Create.CreateStimSeqFileName(ref l, 1, ref szSeq[1]);
                            if (!STIM.CheckStimulationFile(ref szFileRight[1]))
                            {
                                szHelp = Create.CreateStimulus(l, 1, Conversions.ToInteger(szSeq[1]), szFileRight[1]);
                            }
                            if (Strings.Len(szHelp) > 0)
                            { ShowError(); return; }
                            szFileLeft[2] = Create.CreateStimSeqFileName(ref l, 0, ref szSeq[2]);
                            if (!STIM.CheckStimulationFile(ref szFileLeft[2]))
                            {
                                szHelp = Create.CreateStimulus(l, 0, Conversions.ToInteger(szSeq[2]), szFileLeft[2]);
                            }
                            if (Strings.Len(szHelp) > 0)
                            { ShowError(); return; }
                            szFileRight[2] = Create.CreateStimSeqFileName(ref l, 1, ref szSeq[2]);
                            if (!STIM.CheckStimulationFile(ref szFileRight[2]))
                            {
                                szHelp = Create.CreateStimulus(l, 1, Conversions.ToInteger(szSeq[2]), szFileRight[2]);
                            }
                            if (Strings.Len(szHelp) > 0)
                            { ShowError(); return; }

                            // Type 1 also checks for cancel after its six files, before the
                            // per-row progress update.
                            if (FWintern.gblnCancel) { ShowCanceled(); return; }
                            break;

                        case 2:
                        case 3:
                        case 5:
                            szFileLeft = new string[2];
                            szFileRight = new string[2];

                            szFileLeft[0] = Create.CreateTargetFileName(ref l, 0);
                            if (!STIM.CheckStimulationFile(ref szFileLeft[0]))
                            {
                                szHelp = Create.CreateTarget(l, 0, szFileLeft[0]);
                            }
                            if (Strings.Len(szHelp) > 0)
                            { ShowError(); return; }
                            szFileRight[0] = Create.CreateTargetFileName(ref l, 1);
                            if (!STIM.CheckStimulationFile(ref szFileRight[0]))
                            {
                                szHelp = Create.CreateTarget(l, 1, szFileRight[0]);
                            }
                            if (Strings.Len(szHelp) > 0)
                            { ShowError(); return; }
                            szFileLeft[1] = Create.CreatePointerFileName(ref l);
                            if (!STIM.CheckStimulationFile(ref szFileLeft[1]))
                            {
                                szHelp = Create.CreatePointerSignal(l, 0, szFileLeft[1]);
                            }
                            if (Strings.Len(szHelp) > 0)
                            { ShowError(); return; }
                            szFileRight[1] = Create.CreatePointerFileName(ref l);
                            if (!STIM.CheckStimulationFile(ref szFileRight[1]))
                            {
                                szHelp = Create.CreatePointerSignal(l, 1, szFileRight[1]);
                            }
                            if (Strings.Len(szHelp) > 0)
                            { ShowError(); return; }

                            break;

                        case 4:
                            // Type 4 reads the row's IC first, because the reference file names
                            // are built from it.
                            x = Conversion.Val(withBlock.get_Item(l, "IC"));

                            szFileLeft = new string[2];
                            szFileRight = new string[2];

                            szFileLeft[0] = Create.CreateTargetFileName(ref l, 0);
                            if (!STIM.CheckStimulationFile(ref szFileLeft[0]))
                            {
                                szHelp = Create.CreateTarget(l, 0, szFileLeft[0]);
                            }
                            if (Strings.Len(szHelp) > 0)
                            { ShowError(); return; }
                            szFileRight[0] = Create.CreateTargetFileName(ref l, 1);
                            if (!STIM.CheckStimulationFile(ref szFileRight[0]))
                            {
                                szHelp = Create.CreateTarget(l, 1, szFileRight[0]);
                            }
                            if (Strings.Len(szHelp) > 0)
                            { ShowError(); return; }
                            szFileLeft[1] = Create.CreateReferenceFileName(ref l, x, 0);
                            if (!STIM.CheckStimulationFile(ref szFileLeft[1]))
                            {
                                szHelp = Create.CreateReference(l, 0, x, szFileLeft[1]);
                            }
                            if (Strings.Len(szHelp) > 0)
                            { ShowError(); return; }
                            szFileRight[1] = Create.CreateReferenceFileName(ref l, x, 1);
                            if (!STIM.CheckStimulationFile(ref szFileRight[1]))
                            {
                                szHelp = Create.CreateReference(l, 1, x, szFileRight[1]);
                            }
                            if (Strings.Len(szHelp) > 0)
                            { ShowError(); return; }

                            break;
                    }
                    // Progress is l / count × 100, computed before the row counter advances. With
                    // four rows the bar shows 0, 25, 50 and 75, and the final status follows the
                    // loop.
                    ExpSuite.My.MyProject.Forms.frmMain.SetProgressbar((l / (double)FWintern.ItemList.ItemCount) * 100.0);
                    Application.DoEvents();
                    if (FWintern.gblnCancel) { ShowCanceled(); return; }
                }
            }
            ExpSuite.My.MyProject.Forms.frmMain.SetStatus("All stimuli created.");
            return;

            // Local helpers that share szHelp with the method. Each caller returns straight after
            // calling them.
            void ShowError()
            {
                Interaction.MsgBox(szHelp, MsgBoxStyle.Critical, "Create All Stimuli");
            }

            void ShowCanceled()
            {
                ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Creating of stimuli canceled!");
            }
        }

        /// <summary>
        /// Plays every row in order by calling OnStimulateSelected, which returns text only on
        /// error; its timeout output goes into i. Rows are separated by the inter-stimulus break,
        /// and the bar shows (l + 1) / count, e.g. 50 after row 2 of 4. A set gblnCancel ends the
        /// loop without a message, because OnStimulateSelected returns an empty string on cancel.
        /// </summary>
        public static void OnStimulateAll()
        {
            long p = 0;
            int i = 0;
            int l;
            string szHelp;

            string szLeft = "";
            string szRight = "";
            szHelp = "";

            ExpSuite.My.MyProject.Forms.frmMain.SetProgressbar(0.0);
            {
                var withBlock = FWintern.ItemList;
                for (l = 0; l <= withBlock.ItemCount - 1; l++)
                {
                    // p is the timing reference for this loop and is passed to WaitHP with a zero
                    // delay at the start of every row.
                    FWintern.WaitHP(ref p, 0);
                    withBlock.ItemIndex = l;
                    szHelp = OnStimulateSelected(ref l, ref i, ref szLeft, ref szRight);
                    if (Strings.Len(szHelp) > 0)
                    {
                        Interaction.MsgBox(szHelp, MsgBoxStyle.Critical, "Stimulate All");
                        return;
                    }
                    Application.DoEvents();
                    if (FWintern.gblnCancel) { return; }
                    ExpSuite.My.MyProject.Forms.frmMain.SetProgressbar(((double)(l + 1) / withBlock.ItemCount) * 100.0);
                    // A true result from the inter-row wait ends the run after a message box.
                    if (FWintern.WaitHP(ref p, INISettings.glInterStimBreak))
                    {
                        Interaction.MsgBox(szHelp, MsgBoxStyle.Critical, "Stimulate All");
                        return;
                    }
                }
            }
            ExpSuite.My.MyProject.Forms.frmMain.SetStatus("All items stimulated.");
        }

        /// <summary>
        /// Runs the experiment with the subject for the current type, walking the shared item list
        /// from its current ItemIndex until NextItem returns true. Each item follows one pattern:
        /// wait for a start code (256, 257 or 258, where 258 cancels), build files, present
        /// intervals, collect a response and write result columns. lRow is set to each item's
        /// index. Returns "" when finished, "Experiment Canceled" on cancel, or "Experiment Error:
        /// …" after marking the item FinishedError.
        /// </summary>
        public static string OnStartExperiment(ref int lRow)
        {
            long StartDelay = 0;
            DateTime dtResponse;
            int wParam = 0;
            int o;
            double x;
            double t = 0.0;
            int n;
            int v = 0;
            int s = 0;
            int w = 0;
            string[] szFileLeft;
            string[] szFileRight;
            string[] szSeq;
            string[] szPress;
            string[] szTurns;
            string szTurn;
            int k;
            int q = 0;
            int r;
            int i;
            int y;
            int x2;
            int lRefInterval;
            int ki;
            long lCorrectInStep;
            double xATI = 0.0;
            double xLevel;
            double dStep;
            double xShift = 0.0;
            double xILDATI = 0.0;
            double xICATI = 0.0;
            double y2;
            bool blnPause;
            string szHelp = "";
            string szProgress = "";

            switch (INISettings.glExpType)
            {
                case 0:
                case 1:
                    // Types 0 and 1 need both amplitude arrays from OnLoad. Either one being null
                    // stops before the window is touched, with both messages collected in szHelp.
                    if (INISettings.gfreqParL == null) { szHelp = "\r\nDefine left Amplitude in 'Settings.Signal'"; }
                    if (INISettings.gfreqParR == null) { szHelp += "\r\nDefine right Amplitude in 'Settings.Signal'"; }
                    if (szHelp != "") { return Fail(); }
                    break;
            }

            // Resets progress, sets the type's request text, blanks the screen (on top if
            // gblnExpOnTop), disables responses and shows the start screen before any item runs.
            ExpSuite.My.MyProject.Forms.frmExp.SetProgress(0, ref szProgress);
            ExpSuite.My.MyProject.Forms.frmExp.SetRequestText(FWintern.gszExpRequestText[INISettings.glExpType], SystemColors.ControlText);
            ExpSuite.My.MyProject.Forms.frmExp.ShowBlankScreen(INISettings.gblnExpOnTop);
            ExpSuite.My.MyProject.Forms.frmExp.DisableResponse();
            ExpSuite.My.MyProject.Forms.frmExp.ShowStartScreen();

            {
                var withBlock = FWintern.ItemList;
                switch (INISettings.glExpType)
                {
                    case 0:
                        // Type 0: one interval per item, answered on the 31-position scale.
                        while (true)
                        {
                            Application.DoEvents();
                            ExpSuite.My.MyProject.Forms.frmExp.EnableResponse(false);
                            // The current item is marked Processing before the start wait, so an
                            // interrupted item stays visibly in progress.
                            withBlock.set_ItemStatus(withBlock.ItemIndex, "", clsItemList.Status.Processing);
                            ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Waiting for subject...");
                            wParam = -1;
                            // Polls until a start code (256, 257 or 258) arrives or cancel is set.
                            // dtResponse is reset before each poll.
                            do
                            {
                                Application.DoEvents();
                                dtResponse = DateTime.MinValue;
                                ExpSuite.My.MyProject.Forms.frmExp.GetResponse(ref wParam, ref dtResponse);
                            } while (!(wParam == 256 | wParam == 258 | wParam == 257 | FWintern.gblnCancel));

                            if (FWintern.gblnCancel) { return FullCancel(); }
                            // Code 258 during the start wait ends the experiment as a cancel.
                            if (wParam == 258) { return FullCancel(); }
                            ExpSuite.My.MyProject.Forms.frmExp.ShowStimScreen(256, 0);
                            FWintern.WaitHP(ref StartDelay, 0);
                            ExpSuite.My.MyProject.Forms.frmExp.DisableResponse();
                            lRow = withBlock.ItemIndex;
                            szHelp = "";
                            szFileLeft = new string[1];
                            szFileRight = new string[1];
                            szFileLeft[0] = Create.CreateStimFileName(ref lRow, 0);
                            if (!STIM.CheckStimulationFile(ref szFileLeft[0]))
                            {
                                szHelp = Create.CreateStimulus(lRow, 0, System.Convert.ToInt32(Math.Round(Conversion.Val(withBlock.get_Item(lRow, "Phase Index")))), szFileLeft[0]);
                            }
                            if (Strings.Len(szHelp) > 0) { return Fail(); }
                            szFileRight[0] = Create.CreateStimFileName(ref lRow, 1);
                            if (!STIM.CheckStimulationFile(ref szFileRight[0]))
                            {
                                szHelp = Create.CreateStimulus(lRow, 1, System.Convert.ToInt32(Math.Round(Conversion.Val(withBlock.get_Item(lRow, "Phase Index")))), szFileRight[0]);
                            }
                            if (Strings.Len(szHelp) > 0) { return Fail(); }
                            // An empty or null Added Frequency is copied from row 1 before
                            // playback; Operators.CompareString treats null and the empty string
                            // as equal.
                            if (Operators.CompareString(withBlock.get_Item(lRow, "Added Frequency"), null, false) == 0) { withBlock.set_Item(lRow, "Added Frequency", withBlock.get_Item(1, "Added Frequency")); }
                            y = System.Convert.ToInt32(Math.Round(2.0 * (Conversions.ToDouble(INISettings.gconstExp[5].varValue) + Math.Abs(Conversions.ToDouble(INISettings.gconstExp[6].varValue))) + 100.0));
                            szHelp = Output.LoadStimulationFile(szFileLeft[0], szFileRight[0]);
                            if (Strings.Len(szHelp) > 0) { return Fail(); }

                            ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(0, 3);
                            ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(1, 3);

                            // q is still 0 in type 0, so every item gets the pre-stimulus break.
                            if (q == 0 && FWintern.WaitHP(ref StartDelay, INISettings.glPreStimBreak)) { return FullCancel(); }
                            if (FWintern.WaitHP(ref StartDelay, INISettings.glPreStimVisu)) { return FullCancel(); }
                            ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Starting stimulation");
                            if (INISettings.gStimOutput == STIM.GENMODE.genAcoustical)
                            {
                                Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPLeft - 1), INISettings.gfreqParL[0].sAmp + 100.0);
                                Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPRight - 1), INISettings.gfreqParR[0].sAmp + 100.0);
                            }
                            szHelp = Output.StartStimulation();
                            if (Strings.Len(szHelp) > 0) { return Fail(); }
                            szHelp = Output.WaitForReady(y);
                            if (Strings.Len(szHelp) > 0) { return Fail(); }
                            if (FWintern.WaitHP(ref StartDelay, INISettings.glPostStimVisu)) { return FullCancel(); }
                            ExpSuite.My.MyProject.Forms.frmExp.ShowStimScreen(256, 0);
                            ExpSuite.My.MyProject.Forms.frmExp.EnableResponse(true);
                            ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Waiting for subject response...");

                            wParam = -1;
                            // Accepts only alternatives 0 to 30 (below glExpAFC of the running
                            // type), code 258 or cancel; any other code keeps the loop polling.
                            do
                            {
                                Application.DoEvents();
                                dtResponse = DateTime.MinValue;
                                ExpSuite.My.MyProject.Forms.frmExp.GetResponse(ref wParam, ref dtResponse);
                            } while (!((wParam >= 0 & wParam < FWintern.glExpAFC[INISettings.glExpType]) | wParam == 258 | FWintern.gblnCancel));
                            ExpSuite.My.MyProject.Forms.frmExp.DisableResponse();

                            if (FWintern.gblnCancel) { return FullCancel(); }
                            if (wParam == 258) { return FullCancel(); }
                            // Response is centred on the middle alternative: −((31 − 1) / 2 −
                            // wParam) = wParam − 15. Position 0 stores −15, position 15 stores 0
                            // and position 30 stores 15.
                            withBlock.set_Item(withBlock.ItemIndex, "Response", Proc.TStr(-((FWintern.glExpAFC[0] - 1) / 2.0 - wParam)));
                            ExpSuite.My.MyProject.Forms.frmExp.ShowNextScreen("Drücken Sie auf die Position\r\nvon der Sie den Ton hörten.", System.Drawing.Color.Empty);
                            // The cursor is moved to the top-left corner after each answer.
                            System.Windows.Forms.Cursor.Position = new Point(0, 0);
                            Application.DoEvents();
                            if (withBlock.NextItem())
                            { break; }
                        }

                        break;

                    case 1:
                        // Type 1: three intervals per item, each with its own phase index,
                        // followed by a choice among the three.
                        while (true)
                        {
                            Application.DoEvents();
                            ExpSuite.My.MyProject.Forms.frmExp.EnableResponse(false);
                            withBlock.set_ItemStatus(withBlock.ItemIndex, "", clsItemList.Status.Processing);
                            ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Waiting for subject...");
                            wParam = -1;
                            do
                            {
                                Application.DoEvents();
                                dtResponse = DateTime.MinValue;
                                ExpSuite.My.MyProject.Forms.frmExp.GetResponse(ref wParam, ref dtResponse);
                            } while (!(wParam == 256 | wParam == 258 | wParam == 257 | FWintern.gblnCancel));
                            if (FWintern.gblnCancel) { return FullCancel(); }
                            if (wParam == 258) { return FullCancel(); }
                            ExpSuite.My.MyProject.Forms.frmExp.ShowStimScreen(256, 0);
                            FWintern.WaitHP(ref StartDelay, 0);
                            ExpSuite.My.MyProject.Forms.frmExp.DisableResponse();
                            lRow = withBlock.ItemIndex;

                            szHelp = "";
                            szFileLeft = new string[3];
                            szFileRight = new string[3];
                            szSeq = Strings.Split(withBlock.get_Item(lRow, "Phase Index"), ",", -1, CompareMethod.Binary);

                            szFileLeft[0] = Create.CreateStimSeqFileName(ref lRow, 0, ref szSeq[0]);
                            if (!STIM.CheckStimulationFile(ref szFileLeft[0]))
                            {
                                szHelp = Create.CreateStimulus(lRow, 0, Conversions.ToInteger(szSeq[0]), szFileLeft[0]);
                            }
                            if (Strings.Len(szHelp) > 0)
                                return Fail();
                            szFileRight[0] = Create.CreateStimSeqFileName(ref lRow, 1, ref szSeq[0]);
                            if (!STIM.CheckStimulationFile(ref szFileRight[0]))
                            {
                                szHelp = Create.CreateStimulus(lRow, 1, Conversions.ToInteger(szSeq[0]), szFileRight[0]);
                            }
                            if (Strings.Len(szHelp) > 0)
                                return Fail();

                            szFileLeft[1] = Create.CreateStimSeqFileName(ref lRow, 0, ref szSeq[1]);
                            if (!STIM.CheckStimulationFile(ref szFileLeft[1]))
                            {
                                szHelp = Create.CreateStimulus(lRow, 0, Conversions.ToInteger(szSeq[1]), szFileLeft[1]);
                            }
                            if (Strings.Len(szHelp) > 0)
                                return Fail();
                            szFileRight[1] = Create.CreateStimSeqFileName(ref lRow, 1, ref szSeq[1]);
                            if (!STIM.CheckStimulationFile(ref szFileRight[1]))
                            {
                                szHelp = Create.CreateStimulus(lRow, 1, Conversions.ToInteger(szSeq[1]), szFileRight[1]);
                            }
                            if (Strings.Len(szHelp) > 0) { return Fail(); }
                            szFileLeft[2] = Create.CreateStimSeqFileName(ref lRow, 0, ref szSeq[2]);
                            if (!STIM.CheckStimulationFile(ref szFileLeft[2]))
                            {
                                szHelp = Create.CreateStimulus(lRow, 0, Conversions.ToInteger(szSeq[2]), szFileLeft[2]);
                            }
                            if (Strings.Len(szHelp) > 0)
                                return Fail();
                            szFileRight[2] = Create.CreateStimSeqFileName(ref lRow, 1, ref szSeq[2]);
                            if (!STIM.CheckStimulationFile(ref szFileRight[2]))
                            {
                                szHelp = Create.CreateStimulus(lRow, 1, Conversions.ToInteger(szSeq[2]), szFileRight[2]);
                            }
                            if (Strings.Len(szHelp) > 0)
                                return Fail();

                            if (FWintern.gblnCancel) { return FullCancel(); }

                            // An empty Added Frequency is copied from row 0 here, while type 0
                            // copies it from row 1.
                            if (Operators.CompareString(withBlock.get_Item(lRow, "Added Frequency"), null, false) == 0) { withBlock.set_Item(lRow, "Added Frequency", withBlock.get_Item(0, "Added Frequency")); }

                            // Timeout for one interval of the sequence is 6 × (duration + |ITD|) +
                            // 2 × pre-break + 100, i.e. 7100 with the defaults and a 500 ms
                            // pre-break.
                            y = System.Convert.ToInt32(Math.Round(6.0 * (Conversions.ToDouble(INISettings.gconstExp[5].varValue) + Math.Abs(Conversions.ToDouble(INISettings.gconstExp[6].varValue))) + (2 * INISettings.glPreStimBreak) + 100.0));

                            q = 0;
                            do
                            {
                                szHelp = Output.LoadStimulationFile(szFileLeft[q], szFileRight[q]);
                                if (Strings.Len(szHelp) > 0) { return Fail(); }

                                ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(0, 3);
                                ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(1, 3);

                                if (q == 0)
                                {
                                    if (FWintern.WaitHP(ref StartDelay, INISettings.glPreStimBreak))
                                    { return FullCancel(); }
                                }
                                else if ((q == 1 || q == 2) && FWintern.WaitHP(ref StartDelay, INISettings.glInterStimBreak)) { return FullCancel(); }

                                // ShowStimScreen gets the interval number q before its visual
                                // lead-in, and 256 after the interval has played.
                                ExpSuite.My.MyProject.Forms.frmExp.ShowStimScreen(q, 0);
                                if (FWintern.WaitHP(ref StartDelay, INISettings.glPreStimVisu)) { return FullCancel(); }
                                ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Starting stimulation");

                                if (INISettings.gStimOutput == STIM.GENMODE.genAcoustical)
                                {
                                    Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPLeft - 1), INISettings.gfreqParL[0].sAmp + 100.0);
                                    Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPRight - 1), INISettings.gfreqParR[0].sAmp + 100.0);
                                }
                                szHelp = Output.StartStimulation();
                                if (Strings.Len(szHelp) > 0) { return Fail(); }
                                szHelp = Output.WaitForReady(y);
                                if (Strings.Len(szHelp) > 0) { return Fail(); }
                                if (FWintern.WaitHP(ref StartDelay, INISettings.glPostStimVisu)) { return FullCancel(); }
                                ExpSuite.My.MyProject.Forms.frmExp.ShowStimScreen(256, 0);
                                q = q + 1;
                            } while (!(q > 2));
                            ExpSuite.My.MyProject.Forms.frmExp.EnableResponse(true);
                            ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Waiting for subject response...");

                            wParam = -1;
                            do
                            {
                                Application.DoEvents();
                                dtResponse = DateTime.MinValue;
                                ExpSuite.My.MyProject.Forms.frmExp.GetResponse(ref wParam, ref dtResponse);
                            } while (!((wParam >= 0 & wParam < FWintern.glExpAFC[INISettings.glExpType]) | wParam == 258 | FWintern.gblnCancel));
                            ExpSuite.My.MyProject.Forms.frmExp.DisableResponse();
                            if (FWintern.gblnCancel) { return FullCancel(); }
                            if (wParam == 258) { return FullCancel(); }

                            // The Phase Index is split again and the chosen interval's phase index
                            // is stored. With "4,7,2", an answer of 1 stores "7".
                            szSeq = Strings.Split(FWintern.ItemList.get_Item(lRow, "Phase Index"), ",", -1, CompareMethod.Binary);

                            if (wParam == 0) { withBlock.set_Item(withBlock.ItemIndex, "Response", szSeq[0]); }
                            if (wParam == 1) { withBlock.set_Item(withBlock.ItemIndex, "Response", szSeq[1]); }
                            if (wParam == 2) { withBlock.set_Item(withBlock.ItemIndex, "Response", szSeq[2]); }

                            ExpSuite.My.MyProject.Forms.frmExp.ShowNextScreen("Welches Signal ist am weitesten auf der rechten Seite?", System.Drawing.Color.Empty);

                            Application.DoEvents();
                            if (withBlock.NextItem()) { break; }
                        }
                        break;
                    case 2:
                    case 3:
                        // Types 2 and 3: the subject adjusts the second sound with the trackbar
                        // until pressing Fertig. Each pass of the inner loop either replays target
                        // and adjusted sound (when not paused) or only reads input, and Pause
                        // switches replay off and on.
                        while (true)
                        {
                            blnPause = false;

                            // A Fresh item starts with empty RESPONSE and ILD CHANGE columns; a
                            // resumed item keeps them.
                            if (withBlock.get_ItemStatus(withBlock.ItemIndex, "") == clsItemList.Status.Fresh)
                            {
                                withBlock.set_Item(withBlock.ItemIndex, "RESPONSE", "");
                                withBlock.set_Item(withBlock.ItemIndex, "ILD CHANGE", "");
                            }

                            withBlock.set_ItemStatus(withBlock.ItemIndex, "", clsItemList.Status.Processing);

                            ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(0, 0);
                            ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(1, 0);

                            Application.DoEvents();
                            ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Waiting for subject...");
                            ExpSuite.My.MyProject.Forms.frmExp.EnableResponse(false);
                            wParam = -1;
                            do
                            {
                                Application.DoEvents();
                                dtResponse = DateTime.MinValue;
                                ExpSuite.My.MyProject.Forms.frmExp.GetResponse(ref wParam, ref dtResponse);
                            } while (!(wParam == 256 | wParam == 258 | wParam == 257 | FWintern.gblnCancel));

                            ExpSuite.My.MyProject.Forms.frmExp.DisableResponse();
                            if (FWintern.gblnCancel) { return FullCancel(); }
                            if (wParam == 258) { return FullCancel(); }
                            ExpSuite.My.MyProject.Forms.frmExp.ShowStimScreen(256, 0);
                            FWintern.WaitHP(ref StartDelay, 0);

                            ExpSuite.My.MyProject.Forms.frmExp.DisableResponse();
                            switch (INISettings.glExpType)
                            {
                                case 2:
                                    lRow = withBlock.ItemIndex;
                                    xILDATI = Conversion.Val(withBlock.get_Item(lRow, "START ILD"));
                                    xShift = Conversions.ToDouble(withBlock.get_Item(lRow, "START ILD"));
                                    // The trackbar starts at 10 × START ILD for type 2 (−3.4
                                    // becomes −34) and at 100 × START IC for type 3. xShift
                                    // remembers the start value so that only real changes are
                                    // logged.
                                    ExpSuite.My.MyProject.Forms.frmExp.Mode5TrackBar.Value = System.Convert.ToInt32(Math.Round(10.0 * Conversion.Val(withBlock.get_Item(lRow, "START ILD"))));

                                    // wParam is set to 256, a value that is neither a response (0
                                    // or 1) nor the cancel code 258, before the adjustment loop
                                    // reads it.
                                    wParam = 256;
                                    szHelp = "";

                                    break;
                                case 3:
                                    lRow = withBlock.ItemIndex;
                                    xICATI = Conversion.Val(withBlock.get_Item(lRow, "START IC"));
                                    xShift = Conversions.ToDouble(withBlock.get_Item(lRow, "START IC"));
                                    ExpSuite.My.MyProject.Forms.frmExp.Mode5TrackBar.Value = System.Convert.ToInt32(Math.Round(100.0 * Conversion.Val(withBlock.get_Item(lRow, "START IC"))));

                                    wParam = 256;
                                    szHelp = "";

                                    break;
                            }

                            szFileLeft = new string[1];
                            szFileRight = new string[1];

                            szFileLeft[0] = Create.CreateTargetFileName(ref lRow, 0);
                            if (!STIM.CheckStimulationFile(ref szFileLeft[0]))
                            {
                                szHelp = Create.CreateTarget(lRow, 0, szFileLeft[0]);
                            }
                            if (Strings.Len(szHelp) > 0)
                                return Fail();
                            szFileRight[0] = Create.CreateTargetFileName(ref lRow, 1);
                            if (!STIM.CheckStimulationFile(ref szFileRight[0]))
                            {
                                szHelp = Create.CreateTarget(lRow, 1, szFileRight[0]);
                            }
                            if (Strings.Len(szHelp) > 0)
                                return Fail();
                            if (FWintern.gblnCancel) { return FullCancel(); }
                            if (wParam == 258) { return FullCancel(); }

                            // Resize keeps the target pair in slot 0 and adds slot 1 for the
                            // adjusted sound, which is rebuilt on each pass.
                            Array.Resize(ref szFileLeft, 2);
                            Array.Resize(ref szFileRight, 2);

                            // Timeout is 2 × (6 × harmonics + 4 × pre-break + 4 × inter-break), as
                            // in OnStimulateSelected.
                            y = System.Convert.ToInt32(Math.Round(2.0 * (6.0 * Conversions.ToDouble(INISettings.gconstExp[0].varValue) + 4 * INISettings.glPreStimBreak + 4 * INISettings.glInterStimBreak)));

                            do
                            {
                                if (!blnPause)
                                {
                                    switch (INISettings.glExpType)
                                    {
                                        case 2:
                                            // For type 2 the ILD is the trackbar value / 10.
                                            // Pointer files are reused when they exist, since the
                                            // ILD is applied through the volume offsets, not the
                                            // file.
                                            xILDATI = ExpSuite.My.MyProject.Forms.frmExp.Mode5TrackBar.Value / 10.0;
                                            szFileLeft[1] = Create.CreatePointerFileName(ref lRow);
                                            if (!STIM.CheckStimulationFile(ref szFileLeft[1]))
                                            {
                                                szHelp = Create.CreatePointerSignal(lRow, 0, szFileLeft[1]);
                                            }
                                            if (Strings.Len(szHelp) > 0)
                                                return Fail();
                                            szFileRight[1] = Create.CreatePointerFileName(ref lRow);
                                            if (!STIM.CheckStimulationFile(ref szFileRight[1]))
                                            {
                                                szHelp = Create.CreatePointerSignal(lRow, 1, szFileRight[1]);
                                            }
                                            if (Strings.Len(szHelp) > 0)
                                                return Fail();
                                            break;
                                        case 3:
                                            // For type 3 the IC is the trackbar value / 100, and
                                            // the reference is rebuilt on every pass without the
                                            // existence check, because its content depends on the
                                            // IC. The ILD offset is fixed to constant slot 5.
                                            xICATI = ExpSuite.My.MyProject.Forms.frmExp.Mode5TrackBar.Value / 100.0;
                                            xILDATI = Conversions.ToDouble(INISettings.gconstExp[5].varValue);
                                            szFileLeft[1] = Create.CreateReferenceFileName(ref lRow, xICATI, 0);
                                            szHelp = Create.CreateReference(lRow, 0, xICATI, szFileLeft[1]);
                                            if (Strings.Len(szHelp) > 0)
                                                return Fail();
                                            szFileRight[1] = Create.CreateReferenceFileName(ref lRow, xICATI, 1);
                                            szHelp = Create.CreateReference(lRow, 1, xICATI, szFileRight[1]);
                                            if (Strings.Len(szHelp) > 0)
                                                return Fail();

                                            // At IC 1.0 or 0.0 the request text notes that an end
                                            // of the range is reached. If the previous logged
                                            // value was an end and the current one is not, the
                                            // plain text is restored.
                                            if (xICATI == 1.0)
                                            {
                                                ExpSuite.My.MyProject.Forms.frmExp.ShowNextScreen("Verändern Sie die Breite des zweiten Geräusches\r\nbis beide Geräusche gleich breit sind. \r\n\r\n\r\nSie haben das schmalste Signal erreicht.", System.Drawing.Color.Empty);
                                            }
                                            else if (xICATI == 0.0)
                                            {
                                                ExpSuite.My.MyProject.Forms.frmExp.ShowNextScreen("Verändern Sie die Breite des zweiten Geräusches\r\nbis beide Geräusche gleich breit sind. \r\n\r\n\r\nSie haben das breiteste Signal erreicht.", System.Drawing.Color.Empty);
                                            }
                                            else if (xShift == 1.0 || xShift == 0.0)
                                            {
                                                ExpSuite.My.MyProject.Forms.frmExp.ShowNextScreen("Verändern Sie die Breite des zweiten Geräusches\r\nbis beide Geräusche gleich breit sind. ", System.Drawing.Color.Empty);
                                            }
                                            break;
                                    }
                                    // r 0 to 2 play the target at slot 6/7 levels; r 3 to 5 play
                                    // the adjusted sound at slot 6/7 − slot 8 ∓ xILDATI/2. Slot 9
                                    // equal to 1 cuts this to r = 0 and r = 3.
                                    r = 0;
                                    do
                                    {
                                        szHelp = "";
                                        if (r == 0 | r == 1 | r == 2)
                                        {
                                            Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPLeft - 1), Conversion.Val(INISettings.gconstExp[6].varValue) + 100.0);
                                            Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPRight - 1), Conversion.Val(INISettings.gconstExp[7].varValue) + 100.0);
                                            szHelp = Proc.TStr(Math.Round(Conversion.Val(INISettings.gconstExp[6].varValue), 2)) + " dB FS / " + Proc.TStr(Math.Round(Conversion.Val(INISettings.gconstExp[7].varValue), 2)) + " dB FS";
                                        }
                                        else if (r == 3 | r == 4 | r == 5)
                                        {
                                            Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPLeft - 1), Conversion.Val(INISettings.gconstExp[6].varValue) + 100.0 - Conversion.Val(INISettings.gconstExp[8].varValue) - xILDATI / 2.0);
                                            Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPRight - 1), Conversion.Val(INISettings.gconstExp[7].varValue) + 100.0 - Conversion.Val(INISettings.gconstExp[8].varValue) + xILDATI / 2.0);
                                            szHelp = Proc.TStr(Math.Round(Conversion.Val(INISettings.gconstExp[6].varValue) - Conversion.Val(INISettings.gconstExp[8].varValue) - xILDATI / 2.0, 2)) + " dB FS / " + Proc.TStr(Math.Round(Conversion.Val(INISettings.gconstExp[7].varValue) - Conversion.Val(INISettings.gconstExp[8].varValue) + xILDATI / 2.0, 2)) + " dB FS";
                                        }
                                        ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Loading stimulus (Levels: " + szHelp + ")");

                                        if (r == 0 | r == 1 | r == 2)
                                        {
                                            szHelp = Output.LoadStimulationFile(szFileLeft[0], szFileRight[0]);
                                        }
                                        if (r == 3 | r == 4 | r == 5)
                                        {
                                            szHelp = Output.LoadStimulationFile(szFileLeft[1], szFileRight[1]);
                                        }
                                        if (Strings.Len(szHelp) > 0)
                                            return Fail();

                                        if (FWintern.gblnCancel) { return FullCancel(); }
                                        if (wParam == 258) { return FullCancel(); }

                                        // Type 2 waits before every interval: the pre-break before
                                        // r 0 and 3, the inter-break otherwise. Type 3 waits only
                                        // before r 0 and r 3.
                                        switch (INISettings.glExpType)
                                        {
                                            case 2:
                                                if (r == 0 || r == 3)
                                                {
                                                    if (FWintern.WaitHP(ref StartDelay, INISettings.glPreStimBreak))
                                                    { return FullCancel(); }
                                                }
                                                else if (r == 1 || r == 2 || r == 4 || r == 5)
                                                {
                                                    if (FWintern.WaitHP(ref StartDelay, INISettings.glInterStimBreak))
                                                    { return FullCancel(); }
                                                }
                                                break;
                                            case 3:
                                                if (r == 0)
                                                {
                                                    FWintern.WaitHP(ref StartDelay, 0);
                                                    if (FWintern.WaitHP(ref StartDelay, INISettings.glPreStimBreak))
                                                    { return FullCancel(); }
                                                }
                                                else if (r == 3)
                                                {
                                                    FWintern.WaitHP(ref StartDelay, 0);
                                                    if (FWintern.WaitHP(ref StartDelay, INISettings.glInterStimBreak))
                                                    { return FullCancel(); }
                                                }
                                                break;
                                        }

                                        ExpSuite.My.MyProject.Forms.frmExp.ShowStimScreen(0, 0);
                                        Application.DoEvents();
                                        ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Starting stimulation");
                                        szHelp = Output.StartStimulation();
                                        if (Strings.Len(szHelp) > 0) { return Fail(); }
                                        Application.DoEvents();
                                        // A cancel right after starting returns through Stop, so
                                        // the caller receives an empty string here rather than
                                        // "Experiment Canceled".
                                        if (FWintern.gblnCancel) { ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Stimulation canceled"); return Stop(); }

                                        szHelp = Output.WaitForReady(y);
                                        if (Strings.Len(szHelp) > 0) { return Fail(); }
                                        if (FWintern.gblnCancel) { return FullCancel(); }
                                        if (wParam == 258) { return FullCancel(); }

                                        if (Conversions.ToDouble(INISettings.gconstExp[9].varValue) == 1.0) { r = r + 2; }
                                        r = r + 1;
                                    } while (!(r > 5));
                                    // Both channel volumes are set to 0 after the six (or two)
                                    // intervals.
                                    Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPLeft - 1), 0);
                                    Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPRight - 1), 0);
                                    if (Strings.Len(szHelp) > 0)
                                        return Fail();
                                    if (FWintern.gblnCancel) { return FullCancel(); }
                                    if (wParam == 258) { return FullCancel(); }

                                    ExpSuite.My.MyProject.Forms.frmExp.ShowStimScreen(256, 0);

                                    ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(0, 0);
                                    ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(1, 0);

                                    Application.DoEvents();
                                    if (FWintern.gblnCancel) { return FullCancel(); }
                                    if (wParam == 258) { return FullCancel(); }

                                }
                                // A single GetResponse call per pass, unlike the polling loops
                                // elsewhere, so the loop keeps cycling whether or not an answer
                                // arrived.
                                FWintern.WaitHP(ref StartDelay, 0);
                                Application.DoEvents();
                                dtResponse = DateTime.MinValue;
                                ExpSuite.My.MyProject.Forms.frmExp.GetResponse(ref wParam, ref dtResponse);
                                Application.DoEvents();
                                // Response 0 toggles the pause flag and is replaced by 256, so it
                                // is not also taken as Fertig.
                                if (wParam == 0)
                                {
                                    blnPause = !blnPause;
                                    Console.WriteLine("Pause: " + blnPause);
                                    wParam = 256;
                                }

                                switch (INISettings.glExpType)
                                {
                                    case 2:
                                        // While not paused, each changed ILD is appended to ILD
                                        // Change. If any level exceeds 0 dB FS, a warning with the
                                        // highest one is appended to DESCRIPTION. For example,
                                        // slots 6 and 7 = −1, slot 8 = 0 and ILD 4 give −3 and 1,
                                        // so the note reads MCL EXCEEDED (1 dBFS).
                                        if (!blnPause & !(xILDATI == xShift))
                                        {
                                            withBlock.set_Item(withBlock.ItemIndex, "ILD Change", withBlock.get_Item(withBlock.ItemIndex, "ILD Change") + " " + Proc.TStr(xILDATI));
                                            if (Conversion.Val(INISettings.gconstExp[6].varValue) > 0 | Conversion.Val(INISettings.gconstExp[7].varValue) > 0 | Conversions.ToDouble(INISettings.gconstExp[6].varValue) - Conversions.ToDouble(INISettings.gconstExp[8].varValue) - xILDATI / 2.0 > 0 | Conversions.ToDouble(INISettings.gconstExp[7].varValue) - Conversions.ToDouble(INISettings.gconstExp[8].varValue) + xILDATI / 2.0 > 0)
                                            {
                                                withBlock.set_AppendToItem(withBlock.ItemIndex, "DESCRIPTION", false, " ", "WARNING: MCL EXCEEDED (" + Proc.TStr(Math.Max(Math.Max(Conversion.Val(INISettings.gconstExp[6].varValue), Conversion.Val(INISettings.gconstExp[7].varValue)), Math.Max(Conversions.ToDouble(INISettings.gconstExp[6].varValue) - Conversions.ToDouble(INISettings.gconstExp[8].varValue) - xILDATI / 2.0, Conversions.ToDouble(INISettings.gconstExp[7].varValue) - Conversions.ToDouble(INISettings.gconstExp[8].varValue) + xILDATI / 2.0))) + " dBFS)");
                                                withBlock.SetOptimalColWidth();
                                            }
                                            xShift = xILDATI;
                                        }
                                        break;
                                    case 3:
                                        // For type 3, each changed IC is appended to IC Change
                                        // while not paused, and xShift follows it so the same
                                        // value is not logged twice.
                                        if (!blnPause & !(xICATI == xShift))
                                        {
                                            withBlock.set_Item(withBlock.ItemIndex, "IC Change", withBlock.get_Item(withBlock.ItemIndex, "IC Change") + " " + Proc.TStr(xICATI));
                                            xShift = xICATI;
                                        }

                                        break;
                                }

                                // Responses are re-enabled and the trackbar is given focus. The
                                // second read then decides the loop: 1 (Fertig) ends the item,
                                // anything else repeats.
                                ExpSuite.My.MyProject.Forms.frmExp.EnableResponse(false);
                                ExpSuite.My.MyProject.Forms.frmExp.Mode5TrackBar.Select();
                                Application.DoEvents();
                                if (FWintern.gblnCancel) { return FullCancel(); }
                                if (wParam == 258) { return FullCancel(); }

                                dtResponse = DateTime.MinValue;
                                ExpSuite.My.MyProject.Forms.frmExp.GetResponse(ref wParam, ref dtResponse);
                            } while (!(wParam == 1));

                            switch (INISettings.glExpType)
                            {
                                case 2:
                                    // The last adjusted value is stored as Response and the item
                                    // is marked FinishedOK before NextItem moves on.
                                    withBlock.set_Item(withBlock.ItemIndex, "Response", Proc.TStr(xILDATI));
                                    withBlock.SetOptimalColWidth();
                                    withBlock.set_ItemStatus(lRow, "", clsItemList.Status.FinishedOK);
                                    ExpSuite.My.MyProject.Forms.frmExp.ShowNextScreen("Stellen Sie die Breite des zweite Geräusch so ein,\r\ndass sich beide Geräusche\r\nan der gleichen Position befinden.", System.Drawing.Color.Empty);
                                    withBlock.SetOptimalColWidth();
                                    System.Windows.Forms.Cursor.Position = new Point(0, 0);
                                    Application.DoEvents();
                                    break;
                                case 3:
                                    withBlock.set_Item(withBlock.ItemIndex, "Response", Proc.TStr(xICATI));
                                    withBlock.SetOptimalColWidth();
                                    withBlock.set_ItemStatus(lRow, "", clsItemList.Status.FinishedOK);
                                    ExpSuite.My.MyProject.Forms.frmExp.ShowNextScreen("Verändern Sie die Breite des zweiten Geräusches\r\nbis beide Geräusche gleich breit sind. ", System.Drawing.Color.Empty);
                                    withBlock.SetOptimalColWidth();
                                    System.Windows.Forms.Cursor.Position = new Point(0, 0);
                                    Application.DoEvents();
                                    break;
                            }
                            if (withBlock.NextItem())
                            {
                                break;
                            }
                        }
                        break;
                    case 4:
                        // Type 4: two intervals in the order set by Target Position, followed by a
                        // forced choice between them.
                        while (true)
                        {
                            withBlock.set_ItemStatus(withBlock.ItemIndex, "", clsItemList.Status.Processing);

                            ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(0, 0);
                            ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(1, 0);

                            Application.DoEvents();
                            ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Waiting for subject...");
                            ExpSuite.My.MyProject.Forms.frmExp.EnableResponse(false);
                            wParam = -1;
                            do
                            {
                                Application.DoEvents();
                                dtResponse = DateTime.MinValue;
                                ExpSuite.My.MyProject.Forms.frmExp.GetResponse(ref wParam, ref dtResponse);
                            } while (!(wParam == 256 | wParam == 258 | wParam == 257 | FWintern.gblnCancel));
                            ExpSuite.My.MyProject.Forms.frmExp.DisableResponse();
                            if (FWintern.gblnCancel) { return FullCancel(); }
                            if (wParam == 258) { return FullCancel(); }
                            ExpSuite.My.MyProject.Forms.frmExp.ShowStimScreen(256, 0);

                            FWintern.WaitHP(ref StartDelay, 0);

                            ExpSuite.My.MyProject.Forms.frmExp.DisableResponse();
                            lRow = withBlock.ItemIndex;

                            // y2 is 0, so the ILD terms in the level checks and volumes vanish for
                            // type 4.
                            y2 = 0;
                            wParam = 256;
                            szHelp = "";
                            szFileLeft = new string[2];
                            szFileRight = new string[2];

                            // The first pair follows constant slot 5 as in OnStimulateSelected: a
                            // reference at the row's C-Value when it equals 1, otherwise the
                            // target.
                            if (Conversions.ToDouble(INISettings.gconstExp[5].varValue) == 1.0)
                            {
                                x = Conversion.Val(withBlock.get_Item(lRow, "C-Value"));
                                szFileLeft[0] = Create.CreateReferenceFileName(ref lRow, x, 0);
                                if (!STIM.CheckStimulationFile(ref szFileLeft[0]))
                                {
                                    szHelp = Create.CreateReference(lRow, 0, x, szFileLeft[0]);
                                }
                                if (Strings.Len(szHelp) > 0)
                                    return Fail();
                                szFileRight[0] = Create.CreateReferenceFileName(ref lRow, x, 1);
                                if (!STIM.CheckStimulationFile(ref szFileRight[0]))
                                {
                                    szHelp = Create.CreateReference(lRow, 1, x, szFileRight[0]);
                                }
                            }
                            else
                            {
                                szFileLeft[0] = Create.CreateTargetFileName(ref lRow, 0);
                                if (!STIM.CheckStimulationFile(ref szFileLeft[0]))
                                {
                                    szHelp = Create.CreateTarget(lRow, 0, szFileLeft[0]);
                                }
                                if (Strings.Len(szHelp) > 0)
                                    return Fail();
                                szFileRight[0] = Create.CreateTargetFileName(ref lRow, 1);
                                if (!STIM.CheckStimulationFile(ref szFileRight[0]))
                                {
                                    szHelp = Create.CreateTarget(lRow, 1, szFileRight[0]);
                                }
                            }
                            if (Strings.Len(szHelp) > 0)
                                return Fail();
                            if (FWintern.gblnCancel) { return FullCancel(); }
                            if (wParam == 258) { return FullCancel(); }

                            x = Conversion.Val(withBlock.get_Item(lRow, "IC"));
                            szFileLeft[1] = Create.CreateReferenceFileName(ref lRow, x, 0);
                            if (!STIM.CheckStimulationFile(ref szFileLeft[1]))
                            {
                                szHelp = Create.CreateReference(lRow, 0, x, szFileLeft[1]);
                            }
                            if (Strings.Len(szHelp) > 0)
                                return Fail();
                            szFileRight[1] = Create.CreateReferenceFileName(ref lRow, x, 1);
                            if (!STIM.CheckStimulationFile(ref szFileRight[1]))
                            {
                                szHelp = Create.CreateReference(lRow, 1, x, szFileRight[1]);
                            }
                            if (Strings.Len(szHelp) > 0)
                                return Fail();
                            if (FWintern.gblnCancel) { return FullCancel(); }
                            if (wParam == 258) { return FullCancel(); }

                            y = System.Convert.ToInt32(Math.Round(2.0 * (6.0 * Conversions.ToDouble(INISettings.gconstExp[0].varValue) + 4 * INISettings.glPreStimBreak + 4 * INISettings.glInterStimBreak)));

                            if (Conversion.Val(withBlock.get_Item(lRow, "Target Position")) == 0.0) { s = 0; w = 1; v = 1; }
                            else if (Conversion.Val(withBlock.get_Item(lRow, "Target Position")) == 1.0) { s = 1; w = 0; v = -1; }

                            // k starts at 0 and becomes 1 after the first interval, so the screen
                            // marks the first and second presentation in time order, while q
                            // selects which file pair plays.
                            k = 0;
                            for (q = s; v < 0 ? q >= w : q <= w; q += v)
                            {
                                ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Loading stimulus");
                                szHelp = Output.LoadStimulationFile(szFileLeft[q], szFileRight[q]);
                                if (Strings.Len(szHelp) > 0)
                                    return Fail();
                                if (FWintern.gblnCancel) { return FullCancel(); }
                                if (wParam == 258) { return FullCancel(); }

                                ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(0, 3);
                                ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(1, 3);
                                FWintern.WaitHP(ref StartDelay, 0);
                                if ((q == 0 && Conversion.Val(withBlock.get_Item(lRow, "Target Position")) == 0.0) || (q == 1 && Conversion.Val(withBlock.get_Item(lRow, "Target Position")) == 1.0))
                                {
                                    if (FWintern.WaitHP(ref StartDelay, INISettings.glPreStimBreak))
                                    { return FullCancel(); }
                                }
                                if ((q == 1 && Conversion.Val(withBlock.get_Item(lRow, "Target Position")) == 0.0) || (q == 0 && Conversion.Val(withBlock.get_Item(lRow, "Target Position")) == 1.0))
                                {
                                    if (FWintern.WaitHP(ref StartDelay, INISettings.glInterStimBreak))
                                    { return FullCancel(); }
                                }
                                Application.DoEvents();
                                // t is taken from variable slot 3 at the position whose slot-0
                                // value matches the row's C-value, and is then added to both ears'
                                // first-pair level.
                                for (int j = 0; j <= Information.UBound(INISettings.gvarExp[0].varValue, 1); j++)
                                {
                                    if (Conversion.Val(INISettings.gvarExp[0].varValue[j]) == Conversion.Val(FWintern.ItemList.get_Item(lRow, "C-value")))
                                    {
                                        t = Conversion.Val(INISettings.gvarExp[3].varValue[j]);
                                    }
                                }
                                // szHelp is set first so any failing check reports "Level too
                                // high!"; the four limits are the same as in OnStimulateSelected
                                // for type 4.
                                szHelp = "Level too high!";
                                if (Conversions.ToDouble(INISettings.gconstExp[6].varValue) + t > 0)
                                {
                                    return Fail();
                                }
                                if (Conversions.ToDouble(INISettings.gconstExp[7].varValue) + t > 0)
                                {
                                    return Fail();
                                }
                                if (Conversions.ToDouble(INISettings.gconstExp[6].varValue) + Conversions.ToDouble(INISettings.gconstExp[8].varValue) - y2 / 2.0 > 0)
                                {
                                    return Fail();
                                }
                                if (Conversions.ToDouble(INISettings.gconstExp[7].varValue) + Conversions.ToDouble(INISettings.gconstExp[8].varValue) + y2 / 2.0 > 0)
                                {
                                    return Fail();
                                }
                                ExpSuite.My.MyProject.Forms.frmExp.ShowStimScreen(k, 0);
                                Application.DoEvents();

                                if (FWintern.WaitHP(ref StartDelay, INISettings.glPreStimVisu)) { return FullCancel(); }

                                k = 1;

                                ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Starting stimulation");

                                if (q == 0)
                                {
                                    Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPLeft - 1), Conversions.ToDouble(INISettings.gconstExp[6].varValue) + 100.0 + t);
                                    Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPRight - 1), Conversions.ToDouble(INISettings.gconstExp[7].varValue) + 100.0 + t);
                                }
                                else if (q == 1)
                                {
                                    Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPLeft - 1), Conversions.ToDouble(INISettings.gconstExp[6].varValue) + 100.0 + Conversions.ToDouble(INISettings.gconstExp[8].varValue) - y2 / 2.0);
                                    Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPRight - 1), Conversions.ToDouble(INISettings.gconstExp[7].varValue) + 100.0 + Conversions.ToDouble(INISettings.gconstExp[8].varValue) + y2 / 2.0);
                                }
                                szHelp = Output.StartStimulation();
                                if (Strings.Len(szHelp) > 0) { return Fail(); }
                                // Here the post-stimulus visual wait runs between starting the
                                // output and waiting for it to finish, unlike the other types.
                                if (FWintern.WaitHP(ref StartDelay, INISettings.glPostStimVisu)) { return FullCancel(); }
                                Application.DoEvents();
                                szHelp = Output.WaitForReady(y);
                                if (Strings.Len(szHelp) > 0) { return Fail(); }
                                if (FWintern.gblnCancel) { return FullCancel(); }
                                if (wParam == 258) { return FullCancel(); }
                                ExpSuite.My.MyProject.Forms.frmExp.ShowStimScreen(256, 0);
                                Application.DoEvents();
                                if (FWintern.gblnCancel)
                                {
                                    ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Stimulation canceled");
                                    return Stop();
                                }
                            }

                            if (FWintern.WaitHP(ref StartDelay, INISettings.glPostStimVisu)) { return FullCancel(); }

                            ExpSuite.My.MyProject.Forms.frmExp.ShowStimScreen(256, 0);
                            ExpSuite.My.MyProject.Forms.frmExp.EnableResponse(true);
                            ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Waiting for subject response...");

                            // The answer is read into o rather than wParam, accepting 0 or 1, code
                            // 258 or cancel.
                            o = -1;
                            do
                            {
                                Application.DoEvents();
                                dtResponse = DateTime.MinValue;
                                ExpSuite.My.MyProject.Forms.frmExp.GetResponse(ref o, ref dtResponse);
                            } while (!((o >= 0 & o < FWintern.glExpAFC[INISettings.glExpType]) | o == 258 | FWintern.gblnCancel));

                            ExpSuite.My.MyProject.Forms.frmExp.DisableResponse();

                            if (FWintern.gblnCancel) { return FullCancel(); }
                            if (o == 258) { return FullCancel(); }

                            withBlock.set_ItemStatus(withBlock.ItemIndex, "", clsItemList.Status.Processing);
                            // Return Value keeps the raw choice. Response is normalised to the
                            // file pairs: with Target Position 0 it equals the choice; with Target
                            // Position 1 it is inverted, so choosing the first interval (0) stores
                            // 1, because pair 1 played first.
                            withBlock.set_Item(withBlock.ItemIndex, "Return Value", Conversions.ToString(o));
                            if (Conversion.Val(withBlock.get_Item(lRow, "Target Position")) == 1.0 & o == 1)
                            {
                                withBlock.set_Item(withBlock.ItemIndex, "Response", Conversions.ToString(0));
                            }
                            if (Conversion.Val(withBlock.get_Item(lRow, "Target Position")) == 1.0 & o == 0)
                            {
                                withBlock.set_Item(withBlock.ItemIndex, "Response", Conversions.ToString(1));
                            }
                            if (Conversion.Val(withBlock.get_Item(lRow, "Target Position")) == 0.0)
                            {
                                withBlock.set_Item(withBlock.ItemIndex, "Response", Conversions.ToString(o));
                            }
                            withBlock.SetOptimalColWidth();
                            withBlock.set_ItemStatus(lRow, "", clsItemList.Status.FinishedOK);
                            ExpSuite.My.MyProject.Forms.frmExp.ShowNextScreen("Welcher Ton war breiter?", System.Drawing.Color.Empty);
                            System.Windows.Forms.Cursor.Position = new Point(0, 0);
                            Application.DoEvents();

                            if (withBlock.NextItem())
                            { break; }
                        }
                        break;

                    case 5:

                        // Type 5 reads its staircase parameters from constant slots 8 to 14:
                        // turnarounds n, turnarounds used for the result, initial, minimum and
                        // factor of the step size, interleaved items and correct answers per step.
                        // Levels never exceed levelMax of 150.
                        n = (int)Math.Round(Conversion.Val(INISettings.gconstExp[8].varValue));
                        int turnCalc = (int)Math.Round(Conversion.Val(INISettings.gconstExp[9].varValue));
                        double initialStep = Conversion.Val(INISettings.gconstExp[10].varValue);
                        double minStep = Conversion.Val(INISettings.gconstExp[11].varValue);
                        double factorStep = Conversion.Val(INISettings.gconstExp[12].varValue);
                        int interleaveItems = (int)Math.Round(Conversion.Val(INISettings.gconstExp[13].varValue));
                        int correctForStep = (int)Math.Round(Conversion.Val(INISettings.gconstExp[14].varValue));
                        int levelMax = 150;

                        // These checks stop before any item runs: n and turnCalc must be at least
                        // 1 with turnCalc not above n, the minimum step must not be below 0, the
                        // factor must not be above 1, and there must be at least one interleaved
                        // item.
                        if (n < 1)
                        {
                            szHelp = "Number of Turnarounds (" + Proc.TStr(n) + ") must be at least 1!\r\n(Settings -> Constants -> Turnarounds)";
                            return Fail();
                        }
                        if (turnCalc < 1)
                        {
                            szHelp = "Number of Turnarounds for Calculation (" + Proc.TStr(turnCalc) + ") must be at least 1!\r\n(Settings -> Constants -> Turnarounds for Calculation)";
                            return Fail();
                        }
                        if (turnCalc > n)
                        {
                            szHelp = "Number of Turnarounds (" + Proc.TStr(n) + ") may not be less than Number of Turnarounds for Calculation (" + Proc.TStr(turnCalc) + ")!\r\n(Settings -> Constants -> Turnarounds)" + "\r\n(Settings -> Constants -> Turnarounds for Calculation)";
                            return Fail();
                        }
                        if (minStep < 0)
                        {
                            szHelp = "Minimum Step size (" + Proc.TStr(minStep) + ") may not be negative!\r\n(Settings -> Constants -> Min. Step Size)";
                            return Fail();
                        }
                        if (factorStep > 1)
                        {
                            szHelp = "Factor to decrease Stepsize (" + Proc.TStr(factorStep) + ") must be between 0 and 1!\r\n(Settings -> Constants -> Factor to decrease Step)";
                            return Fail();
                        }
                        if (interleaveItems < 1)
                        {
                            szHelp = "Number of interleaved items must be at least 1!\r\n(1: No items interleaved)\r\n(Settings -> Constants -> Number of Interleaved Items)";
                            return Fail();
                        }
                        // An odd turnCalc only warns. OK continues; Cancel ends the experiment as
                        // canceled.
                        if (turnCalc % 2 == 1 && Interaction.MsgBox("Number of Turnarounds for Calculation (" + Proc.TStr(turnCalc) + ") is odd! It is recommended to use even values!\r\nYou can continue now, change the value later and Re-Calculate the Results (Results Box)!\r\n(Settings -> Constants -> Turnarounds for Calculation)\r\n\r\nClick OK to start the experiment!", MsgBoxStyle.OkCancel | MsgBoxStyle.Information) == MsgBoxResult.Cancel)
                        {
                            return FullCancel();
                        }

                        while (true)
                        {

                            FWintern.WaitHP(ref StartDelay, 0);

                            // A Fresh item starts with empty staircase columns; a resumed item
                            // keeps its history and continues from it.
                            if (withBlock.get_ItemStatus(withBlock.ItemIndex, "") == clsItemList.Status.Fresh)
                            {
                                withBlock.set_Item(withBlock.ItemIndex, "SPL RESPONSES", "");
                                withBlock.set_Item(withBlock.ItemIndex, "RESPONSES", "");
                                withBlock.set_Item(withBlock.ItemIndex, "TURNAROUNDS", "");
                                withBlock.set_Item(withBlock.ItemIndex, "Thr", "");
                                withBlock.set_Item(withBlock.ItemIndex, "Std", "");
                                withBlock.SetOptimalColWidth();
                            }

                            FWintern.WaitHP(ref StartDelay, 0);

                            ki = 0;
                            lRow = withBlock.ItemIndex;

                            // x is the reference C value from constant slot 15.
                            x = Conversion.Val(INISettings.gconstExp[15].varValue);
                            szFileLeft = new string[2];
                            szFileRight = new string[2];

                            szFileLeft[0] = Create.CreateTargetFileName(ref lRow, 0);
                            // The target for this item is rebuilt on every trial with the row's
                            // C-value, without checking for an existing file. The reference with C
                            // = x is created only when missing.
                            szHelp = Create.CreateSPHCStimulus(lRow, Conversion.Val(withBlock.get_Item(lRow, "C-value")), 0, szFileLeft[0]);
                            if (Strings.Len(szHelp) > 0)
                            {
                                return Fail();
                            }

                            szFileRight[0] = Create.CreateTargetFileName(ref lRow, 1);
                            szHelp = Create.CreateSPHCStimulus(lRow, Conversion.Val(withBlock.get_Item(lRow, "C-value")), 1, szFileRight[0]);
                            if (Strings.Len(szHelp) > 0)
                            {
                                return Fail();
                            }

                            if (FWintern.gblnCancel) { return FullCancel(); }
                            if (wParam == 258) { return FullCancel(); }

                            szFileLeft[1] = Create.CreateSPHCReferenceFileName(ref lRow, x, 0);
                            if (!STIM.CheckStimulationFile(ref szFileLeft[1]))
                            {
                                szHelp = Create.CreateSPHCStimulus(lRow, x, 0, szFileLeft[1]);
                                if (Strings.Len(szHelp) > 0)
                                {
                                    return Fail();
                                }

                            }
                            szFileRight[1] = Create.CreateSPHCReferenceFileName(ref lRow, x, 1);
                            if (!STIM.CheckStimulationFile(ref szFileRight[1]))
                            {
                                szHelp = Create.CreateSPHCStimulus(lRow, x, 1, szFileRight[1]);
                                if (Strings.Len(szHelp) > 0)
                                {
                                    return Fail();
                                }
                            }
                            if (FWintern.gblnCancel) { return FullCancel(); }
                            if (wParam == 258) { return FullCancel(); }

                            // y is twice constant slot 4, and WaitForReady is later given 2 × y,
                            // so slot 4 = 300 gives 1200.
                            y = 2 * Conversions.ToInteger(INISettings.gconstExp[4].varValue);

                            // SPL RESPONSES and RESPONSES are parallel space-separated lists. On
                            // the first trial the level is Start SPL. Afterwards they normally
                            // have equal length and the new level is appended below, so the last
                            // level in the list is the one being played.
                            if (Strings.Len(withBlock.get_Item(withBlock.ItemIndex, "RESPONSES")) == 0)
                            {
                                withBlock.set_Item(withBlock.ItemIndex, "SPL RESPONSES", withBlock.get_Item(withBlock.ItemIndex, "Start SPL"));
                                xATI = Conversion.Val(withBlock.get_Item(withBlock.ItemIndex, "Start SPL"));
                            }
                            else
                            {
                                szSeq = Strings.Split(withBlock.get_Item(withBlock.ItemIndex, "SPL RESPONSES"), " ", -1, CompareMethod.Binary);
                                szPress = Strings.Split(withBlock.get_Item(withBlock.ItemIndex, "RESPONSES"), " ", -1, CompareMethod.Binary);

                                // If a level was appended but its trial got no response, as after
                                // an interrupted trial, the level list is cut back to the response
                                // count and rejoined. The level is then recomputed instead of
                                // duplicated.
                                if (Information.UBound(szSeq, 1) > Information.UBound(szPress, 1))
                                {
                                    Array.Resize(ref szSeq, Information.UBound(szPress, 1) + 1);
                                    szHelp = szSeq[0];
                                    if (Information.UBound(szSeq, 1) > 0)
                                    {
                                        for (i = 1; i <= Information.UBound(szSeq, 1); i++)
                                            szHelp = szHelp + " " + szSeq[i];
                                    }
                                    withBlock.set_Item(withBlock.ItemIndex, "SPL RESPONSES", szHelp);
                                }

                                xATI = Conversion.Val(szSeq[Information.UBound(szSeq, 1)]);
                                if (Strings.Len(withBlock.get_Item(withBlock.ItemIndex, "TURNAROUNDS")) > 0)
                                {
                                    szTurns = Strings.Split(withBlock.get_Item(withBlock.ItemIndex, "TURNAROUNDS"), " ", -1, CompareMethod.Binary);
                                    // The step shrinks with each turnaround: initial × factor^T,
                                    // rounded to 0.01 and kept at or above minStep. With initial 4
                                    // and factor 0.5, T = 2 gives 1, T = 3 gives 0.5, and T = 4
                                    // gives 0.25, raised to a minimum of 0.5.
                                    dStep = initialStep * Math.Pow(factorStep, Information.UBound(szTurns, 1) + 1);
                                    dStep = Math.Round(100.0 * dStep) / 100.0;
                                    if (dStep < minStep)
                                    {
                                        dStep = minStep;
                                    }
                                }
                                else
                                {
                                    dStep = initialStep;
                                }

                                // Dec. Rule 0 gives w = −1 and rule 1 gives w = +1, the direction
                                // of the level change.
                                w = (int)Math.Round(Conversion.Val(withBlock.get_Item(withBlock.ItemIndex, "Dec. Rule"))) * 2 - 1;

                                // After a 0 response the level moves by +w × step. After a 1,
                                // trailing 1s are counted, and the level moves by −w × step only
                                // when that count is a multiple of correctForStep. With rule 1,
                                // step 2 and correctForStep 2, responses "0 1 1" lower the level
                                // by 2 and "0 1" leave it.
                                if (Conversions.ToDouble(szPress[Information.UBound(szPress, 1)]) == 0.0)
                                {
                                    xATI = xATI + w * dStep;
                                }
                                else
                                {
                                    for (i = Information.UBound(szPress, 1); i >= Information.LBound(szPress, 1); i--)
                                    {
                                        if (Conversions.ToDouble(szPress[i]) == 1.0)
                                        {
                                            ki = ki + 1;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                    lCorrectInStep = ki % correctForStep;
                                    if (lCorrectInStep == 0L)
                                    {
                                        xATI = xATI - w * dStep;
                                    }
                                }

                                // Levels above 150 are clamped. If the last played level already
                                // was 150, the item is marked FinishedError with "MCL L reached
                                // again!", the list advances with interleaving, and continue skips
                                // the presentation. Otherwise "MCL L reached!" is prefixed and the
                                // trial runs at 150.
                                if (xATI > levelMax)
                                {
                                    xATI = levelMax;

                                    if (Conversion.Val(szSeq[Information.UBound(szSeq, 1)]) == levelMax)
                                    {
                                        FWintern.ItemList.set_Item(withBlock.ItemIndex, "DESCRIPTION", "MCL L reached again! " + FWintern.ItemList.get_Item(withBlock.ItemIndex, "DESCRIPTION"));
                                        FWintern.ItemList.set_ItemStatus(withBlock.ItemIndex, "", clsItemList.Status.FinishedError);
                                        withBlock.SetOptimalColWidth();
                                        if (withBlock.NextItem(interleaveItems))
                                        {
                                            break;
                                        }
                                        continue;
                                    }
                                    FWintern.ItemList.set_Item(withBlock.ItemIndex, "DESCRIPTION", "MCL L reached! " + FWintern.ItemList.get_Item(withBlock.ItemIndex, "DESCRIPTION"));
                                }

                                // The new level is appended only when the level list is not
                                // already longer than the response list, which keeps the two lists
                                // one apart during a trial.
                                if (Information.UBound(szSeq, 1) <= Information.UBound(szPress, 1))
                                {

                                    withBlock.set_Item(withBlock.ItemIndex, "SPL RESPONSES", withBlock.get_Item(withBlock.ItemIndex, "SPL RESPONSES") + " " + Proc.TStr(xATI));
                                }
                                withBlock.SetOptimalColWidth();
                            }
                            // Randomize reseeds, then lRefInterval picks interval 0 or 1 for the
                            // reference at level xATI. The other interval plays the target with
                            // constant slot 7 as its level offset.
                            VBMath.Randomize();
                            lRefInterval = System.Convert.ToInt32(Math.Round(Math.Floor(2.0F * VBMath.Rnd())));

                            ExpSuite.My.MyProject.Forms.frmExp.EnableResponse(false);
                            wParam = -1;
                            do
                            {
                                Application.DoEvents();
                                dtResponse = DateTime.MinValue;
                                ExpSuite.My.MyProject.Forms.frmExp.GetResponse(ref wParam, ref dtResponse);
                            } while (!(wParam == 256 | wParam == 258 | wParam == 257 | FWintern.gblnCancel));
                            ExpSuite.My.MyProject.Forms.frmExp.DisableResponse();
                            if (FWintern.gblnCancel) { return FullCancel(); }
                            if (wParam == 258) { return FullCancel(); }

                            ExpSuite.My.MyProject.Forms.frmExp.ShowStimScreen(256, 0);

                            for (i = 0; i <= 1; i++)
                            {
                                if (lRefInterval == i)
                                {
                                    xLevel = xATI;

                                    Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPLeft - 1), Conversions.ToDouble(INISettings.gconstExp[5].varValue) + 100.0 + xLevel);
                                    Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPRight - 1), Conversions.ToDouble(INISettings.gconstExp[6].varValue) + 100.0 + xLevel);
                                    szHelp = Output.LoadStimulationFile(szFileLeft[1], szFileRight[1]);
                                    ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Lref: " + szFileLeft[1]);
                                    ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Rref: " + szFileRight[1]);
                                }
                                else
                                {
                                    Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPLeft - 1), Conversions.ToDouble(INISettings.gconstExp[5].varValue) + 100.0 + Conversions.ToDouble(INISettings.gconstExp[7].varValue));
                                    Output.Send("/DAC/SetVol/" + Proc.TStr(INIOptions.glPlayerHPRight - 1), Conversions.ToDouble(INISettings.gconstExp[6].varValue) + 100.0 + Conversions.ToDouble(INISettings.gconstExp[7].varValue));
                                    szHelp = Output.LoadStimulationFile(szFileLeft[0], szFileRight[0]);
                                    ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Ltar: " + szFileLeft[0]);
                                    ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Rtar: " + szFileRight[0]);
                                }
                                if (Strings.Len(szHelp) > 0)
                                {
                                    return Fail();
                                }
                                // The first interval is preceded by the pre-stimulus break and the
                                // second by the inter-stimulus break.
                                if (i == 0)
                                {
                                    FWintern.WaitHP(ref StartDelay, 0);
                                    if (FWintern.WaitHP(ref StartDelay, INISettings.glPreStimBreak))
                                    { return FullCancel(); }
                                    if (FWintern.gblnCancel)
                                    {
                                        ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Stimulation canceled");
                                        return Stop();
                                    }
                                }
                                else
                                {
                                    FWintern.WaitHP(ref StartDelay, 0);
                                    if (FWintern.WaitHP(ref StartDelay, INISettings.glInterStimBreak))
                                    { return FullCancel(); }
                                    if (FWintern.gblnCancel)
                                    {
                                        ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Stimulation canceled");
                                        return Stop();
                                    }
                                }
                                ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(0, 3);
                                ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(1, 3);
                                Application.DoEvents();
                                ExpSuite.My.MyProject.Forms.frmExp.ShowStimScreen(i, 0);
                                Application.DoEvents();
                                FWintern.WaitHP(ref StartDelay, 0);

                                if (FWintern.WaitHP(ref StartDelay, INISettings.glPreStimVisu))
                                { return FullCancel(); }

                                if (FWintern.gblnCancel)
                                {
                                    ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Stimulation canceled");
                                    return Stop();
                                }

                                szHelp = Output.StartStimulation();
                                if (Strings.Len(szHelp) > 0)
                                {
                                    return Fail();
                                }

                                ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Stimulation in process - Please wait...");
                                szHelp = Output.WaitForReady(2 * y, 0);
                                if (Strings.Len(szHelp) > 0)
                                {
                                    return Fail();
                                }
                                if (FWintern.gblnCancel)
                                {
                                    ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Stimulation canceled");
                                    return Stop();
                                }
                                if (FWintern.WaitHP(ref StartDelay, INISettings.glPostStimVisu))
                                { return FullCancel(); }

                                ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(0, 0);
                                ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(1, 0);
                                ExpSuite.My.MyProject.Forms.frmExp.ShowStimScreen(256, 0);

                            }

                            // The status shows the interval order (R T or T R) and the Dec. Rule,
                            // for the experimenter only.
                            if (lRefInterval == 0)
                            {
                                ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Waiting for response... (R T) (DR: " + withBlock.get_Item(withBlock.ItemIndex, "DEC. RULE") + ")");
                            }
                            else if (lRefInterval == 1)
                            {
                                ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Waiting for response... (T R) (DR: " + withBlock.get_Item(withBlock.ItemIndex, "DEC. RULE") + ")");
                            }
                            wParam = -1;
                            ExpSuite.My.MyProject.Forms.frmExp.EnableResponse(false);

                            do
                            {
                                Application.DoEvents();
                                dtResponse = DateTime.MinValue;
                                ExpSuite.My.MyProject.Forms.frmExp.GetResponse(ref wParam, ref dtResponse);
                            } while (!(wParam == 0 | wParam == 1 | wParam == 258 | FWintern.gblnCancel));

                            ExpSuite.My.MyProject.Forms.frmExp.DisableResponse();
                            if (FWintern.gblnCancel) { return FullCancel(); }
                            if (wParam == 258) { return FullCancel(); }
                            ki = 0;

                            withBlock.set_ItemStatus(withBlock.ItemIndex, "", clsItemList.Status.Processing);
                            ExpSuite.My.MyProject.Forms.frmExp.ShowNextScreen("Antwort: Ton " + Proc.TStr(wParam + 1), System.Drawing.Color.Black);
                            // A response scores 1 when choice + reference interval + Dec. Rule is
                            // odd. With rule 0, picking the target scores 1 (reference in 1,
                            // choice 0: 0 + 1 + 0 = 1). With rule 1, picking the reference scores
                            // 1 (0 + 0 + 1 = 1).
                            if ((wParam + lRefInterval + Conversion.Val(withBlock.get_Item(withBlock.ItemIndex, "DEC. RULE"))) % 2 == 1)
                            {

                                if (Strings.Len(withBlock.get_Item(withBlock.ItemIndex, "RESPONSES")) == 0)
                                {
                                    withBlock.set_Item(withBlock.ItemIndex, "RESPONSES", "1");
                                }
                                else
                                {
                                    withBlock.set_Item(withBlock.ItemIndex, "RESPONSES", withBlock.get_Item(withBlock.ItemIndex, "RESPONSES") + " 1");
                                }

                                szPress = Strings.Split(withBlock.get_Item(withBlock.ItemIndex, "RESPONSES"), " ", -1, CompareMethod.Binary);
                                // After a 1, trailing 1s are counted. On each multiple of
                                // correctForStep, a turnaround is recorded at xATI if the response
                                // correctForStep places before the end is 0. With correctForStep
                                // 2, "1 0 1 1" records one and "0 1 1 1 1" does not.
                                for (i = Information.UBound(szPress, 1); i >= Information.LBound(szPress, 1); i--)
                                {
                                    if (Conversions.ToDouble(szPress[i]) == 1.0)
                                    {
                                        ki = ki + 1;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                lCorrectInStep = ki % correctForStep;
                                if (lCorrectInStep == 0L)
                                {
                                    // lCorrectInStep is set to correctForStep only for the status
                                    // text, which then shows e.g. "#2/2".
                                    lCorrectInStep = correctForStep;
                                    if (Information.UBound(szPress, 1) >= correctForStep)
                                    {
                                        if (Conversions.ToDouble(szPress[Information.UBound(szPress, 1) - correctForStep]) == 0.0)
                                        {
                                            Console.WriteLine("TURNAROUND");
                                            szTurn = Proc.TStr(xATI);
                                            if (Strings.Len(withBlock.get_Item(withBlock.ItemIndex, "TURNAROUNDS")) == 0)
                                            {
                                                withBlock.set_Item(withBlock.ItemIndex, "TURNAROUNDS", szTurn);
                                            }
                                            else
                                            {
                                                withBlock.set_Item(withBlock.ItemIndex, "TURNAROUNDS", withBlock.get_Item(withBlock.ItemIndex, "TURNAROUNDS") + " " + szTurn);
                                            }
                                            szTurns = Strings.Split(withBlock.get_Item(withBlock.ItemIndex, "TURNAROUNDS"), " ", -1, CompareMethod.Binary);
                                            ExpSuite.My.MyProject.Forms.frmMain.SetStatus("** Item: " + Proc.TStr(withBlock.ItemIndex + 1) + " Correct! #" + Proc.TStr(lCorrectInStep) + "/" + Proc.TStr(correctForStep) + "; Number of Turnarounds: " + Proc.TStr(Information.UBound(szTurns, 1) + 1) + "/" + Proc.TStr(n));
                                            // Reaching n turnarounds computes the result through
                                            // Result.CalcThrStdForItem on a copy of the index,
                                            // restores ItemIndex from it, and then marks the item
                                            // FinishedOK.
                                            if (Information.UBound(szTurns, 1) + 1 >= n)
                                            {
                                                i = withBlock.ItemIndex;
                                                szHelp = Result.CalcThrStdForItem(ref i);
                                                withBlock.ItemIndex = i;
                                                if (Strings.Len(szHelp) > 0)
                                                {
                                                    return Fail();
                                                }
                                                withBlock.set_ItemStatus(withBlock.ItemIndex, "", clsItemList.Status.FinishedOK);
                                            }
                                        }
                                        else
                                        {
                                            ExpSuite.My.MyProject.Forms.frmMain.SetStatus("** Item: " + Proc.TStr(withBlock.ItemIndex + 1) + " Correct! #" + Proc.TStr(lCorrectInStep) + "/" + Proc.TStr(correctForStep));
                                        }
                                    }
                                    else
                                    {
                                        ExpSuite.My.MyProject.Forms.frmMain.SetStatus("** Item: " + Proc.TStr(withBlock.ItemIndex + 1) + " Correct! #" + Proc.TStr(lCorrectInStep) + "/" + Proc.TStr(correctForStep));
                                    }
                                }
                                else
                                {
                                    ExpSuite.My.MyProject.Forms.frmMain.SetStatus("** Item: " + Proc.TStr(withBlock.ItemIndex + 1) + " Correct! #" + Proc.TStr(lCorrectInStep) + "/" + Proc.TStr(correctForStep));
                                }
                            }
                            else
                            {
                                // After a 0, a turnaround is recorded when the correctForStep
                                // responses just before it were all 1. With correctForStep 2, "1 1
                                // 0" sums to 2 and records one; "0 1 0" sums to 1 and does not.
                                if (Strings.Len(withBlock.get_Item(withBlock.ItemIndex, "RESPONSES")) == 0)
                                {
                                    withBlock.set_Item(withBlock.ItemIndex, "RESPONSES", "0");
                                }
                                else
                                {
                                    withBlock.set_Item(withBlock.ItemIndex, "RESPONSES", withBlock.get_Item(withBlock.ItemIndex, "RESPONSES") + " 0");
                                }

                                szPress = Strings.Split(withBlock.get_Item(withBlock.ItemIndex, "RESPONSES"), " ", -1, CompareMethod.Binary);

                                if (Information.UBound(szPress, 1) >= correctForStep)
                                {
                                    x2 = 0;
                                    for (i = 1; i <= correctForStep; i++)
                                        x2 = (int)Math.Round(x2 + Conversion.Val(szPress[Information.UBound(szPress, 1) - i]));
                                    if (x2 == correctForStep)
                                    {
                                        Console.WriteLine("TURNAROUND");
                                        szTurn = Proc.TStr(xATI);
                                        if (Strings.Len(withBlock.get_Item(withBlock.ItemIndex, "TURNAROUNDS")) == 0)
                                        {
                                            withBlock.set_Item(withBlock.ItemIndex, "TURNAROUNDS", szTurn);
                                        }
                                        else
                                        {
                                            withBlock.set_Item(withBlock.ItemIndex, "TURNAROUNDS", withBlock.get_Item(withBlock.ItemIndex, "TURNAROUNDS") + " " + szTurn);
                                        }

                                        szTurns = Strings.Split(withBlock.get_Item(withBlock.ItemIndex, "TURNAROUNDS"), " ", -1, CompareMethod.Binary);

                                        if (Information.UBound(szTurns, 1) + 1 >= n)
                                        {
                                            // In this branch the item is marked FinishedOK before
                                            // CalcThrStdForItem runs, the reverse of the order
                                            // used after a correct answer.
                                            withBlock.set_ItemStatus(withBlock.ItemIndex, "", clsItemList.Status.FinishedOK);
                                            i = withBlock.ItemIndex;
                                            szHelp = Result.CalcThrStdForItem(ref i);
                                            withBlock.ItemIndex = i;
                                            if (Strings.Len(szHelp) > 0)
                                            {
                                                return Fail();
                                            }
                                        }

                                        ExpSuite.My.MyProject.Forms.frmMain.SetStatus("** Item: " + Proc.TStr(withBlock.ItemIndex + 1) + " Wrong! Number of Turnarounds: " + Proc.TStr(Information.UBound(szTurns, 1) + 1) + "/" + Proc.TStr(n));
                                    }
                                    else
                                    {
                                        ExpSuite.My.MyProject.Forms.frmMain.SetStatus("** Item: " + Proc.TStr(withBlock.ItemIndex + 1) + " Wrong!");
                                    }
                                }
                                else
                                {
                                    ExpSuite.My.MyProject.Forms.frmMain.SetStatus("** Item: " + Proc.TStr(withBlock.ItemIndex + 1) + " Wrong!");
                                }
                            }

                            // szHelp holds the text of the last step that set it, so a non-empty
                            // value from CalcThrStdForItem ends the experiment through Fail.
                            if (Strings.Len(szHelp) > 0)
                            {
                                return Fail();
                            }

                            withBlock.SetOptimalColWidth();
                            // NextItem receives the interleave count, and a true result ends the
                            // staircase loop.
                            if (withBlock.NextItem(interleaveItems))
                            {
                                break;
                            }
                        }
                        break;
                }
            }

            // After the last item, type 1 results are computed over the whole list before the
            // final column widths.
            if (INISettings.glExpType == 1) { Result.CalculateResultsExp2(); }
            FWintern.ItemList.SetOptimalColWidth();
            ExpSuite.My.MyProject.Forms.frmMain.SetStatus("Experiment finished.");

            return Stop();

            // Resets both output status indicators and returns "". It serves the normal finish and
            // a few cancel points inside trials.
            string Stop()
            {
                ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(0, 0);
                ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(1, 0);
                Application.DoEvents();
                return "";
            }

            // Resets both output indicators and returns "Experiment Canceled", the text callers
            // receive for every other cancel point.
            string FullCancel()
            {
                ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(0, 0);
                ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(1, 0);
                Application.DoEvents();
                return "Experiment Canceled";
            }

            // Marks the list's current ItemIndex (not lRow) as FinishedError, resets the output
            // indicators and prefixes szHelp.
            string Fail()
            {
                FWintern.ItemList.set_ItemStatus(FWintern.ItemList.ItemIndex, "", clsItemList.Status.FinishedError);
                ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(0, 0);
                ExpSuite.My.MyProject.Forms.frmMain.SetOutputStatus(1, 0);
                Application.DoEvents();
                return "Experiment Error: " + szHelp;
            }
        }

        public static void OnSnapshot()
        {
        }

        /// <summary>
        /// Sets both connection flags to true without any further check.
        /// </summary>
        public static void OnConnect()
        {
            FWintern.gblnConnectLeft = true;
            FWintern.gblnConnectRight = true;
        }

        public static void OnDisconnect()
        {
        }

        public static void OnOutputResponse(ref string szCmd, ref object[] varArgs)
        {
        }
    }
}
