/*
 * Builds the settings of experiment types 2 to 5 when the type changes: the shared item list is
 * reset and given its columns, and the global constant and variable arrays are replaced and filled
 * with names, descriptions, units, flags and defaults. Parts common to all four types are written
 * first and the switch then fills or overrides the slots that differ, so a slot set in both places
 * ends with the switch's value. Constant and Variable write straight into INISettings.gconstExp
 * and gvarExp, so those arrays must be allocated before the first call. Types below 2 are handed
 * to Events.OnLoad and nothing here is touched.
 */
namespace ExpSuite
{
    // the experiment's settings events
    internal static class EventsSettings
    {
        /// <summary>
        /// A table whose row 0 holds column names; Result.CalculateResultsExp1 reads it that way
        /// and needs it set before it runs.
        /// </summary>
        public static string[,] PreviousItemList;

        /// <summary>
        /// Numeric, visible and valid; the base flags of every number setting here.
        /// </summary>
        private const FWintern.VariableFlags vfNumber = FWintern.VariableFlags.vfNumeric | FWintern.VariableFlags.vfVisible | FWintern.VariableFlags.vfValid;
        /// <summary>
        /// Adds the integer and minimum flags, so each whole-number constant also carries the dMin
        /// passed with it.
        /// </summary>
        private const FWintern.VariableFlags vfWhole = vfNumber | FWintern.VariableFlags.vfInteger | FWintern.VariableFlags.vfMinimum;

        public static void OnLoad()
        {
        }

        public static void OnSet()
        {
        }

        public static void OnChange()
        {
        }

        public static void OnExpTypeChange(int lExpType)
        {
            // Returns before the reset below, so for types 0 and 1 the item list and both arrays
            // are left for Events.OnLoad to build.
            if (lExpType < 2)
            {
                Events.OnLoad();
                return;
            }
            clsItemList IL = FWintern.ItemList;
            // Reset drops both rows and columns, so Index is always column 0 and each case's
            // columns follow it.
            IL.Reset();
            IL.AddCol("Index", clsItemList.ItemListFlags.ifInteger);
            // Fresh arrays discard every value entered for the previous type; slots no call below
            // writes keep the struct defaults, with null strings.
            INISettings.gconstExp = new FWintern.ExpConstant[16];
            INISettings.gvarExp = new FWintern.ExpVariable[4];
            // The last argument is the minimum: e.g. a stimulus duration must be at least 1, while
            // the ramp may be 0.
            Constant(0, "Stimulus duration", "Duration of each stimulus.", "ms", vfWhole, 300, 1.0);
            Constant(1, "Ramp duration", "Duration of the raised cosine ramps.", "ms", vfWhole, 20, 0.0);
            Constant(2, "Fundamental Frequency", "Fundamental frequency of the harmonic complex and the noise band.", "Hz", vfNumber | FWintern.VariableFlags.vfMinimum, 100, 1.0);
            Constant(3, "Lowest Frequency", "Lowest frequency of the harmonic complex and the noise band.", "Hz", vfNumber | FWintern.VariableFlags.vfMinimum, 200, 1.0);
            Constant(4, "Highest Frequency", "Highest frequency of the harmonic complex and the noise band.", "Hz", vfNumber | FWintern.VariableFlags.vfMinimum, 4000, 1.0);
            // Constants 10 to 15 start disabled with default 0; only type 5 writes them again in
            // its case.
            for (int i = 10; i <= 15; i++)
                Constant(i, "not used", "", "", FWintern.VariableFlags.vfDisabled, 0);
            // Variables take a ';'-separated list as their default; a non-empty default makes them
            // numeric rather than disabled.
            Variable(0, "C-Value", "Schroeder phase C values of the targets, separated by ';' (-1 to 1).", "-1;0;1");
            // An empty default makes these disabled; types 2 to 4 reuse some of these slots in
            // their cases.
            for (int i = 1; i <= 3; i++)
                Variable(i, "not used", "", "");

            // Only types 2 to 5 have a case; each fills constants 5 to 9, through Levels for 6 to
            // 8 in types 2 to 4.
            switch (lExpType)
            {
                case 2:
                    IL.AddCol("ITD", clsItemList.ItemListFlags.ifNumeric, "us");
                    IL.AddCol("C-Value", clsItemList.ItemListFlags.ifNumeric);
                    IL.AddCol("Start ILD", clsItemList.ItemListFlags.ifNumeric, "dB");
                    IL.AddCol("Response", clsItemList.ItemListFlags.ifNumeric, "dB");
                    IL.AddCol("ILD Change", clsItemList.ItemListFlags.ifString, "dB");
                    // A null default stores a null value, which the description gives as random.
                    Constant(5, "Start ILD", "ILD of the pointer at the start of the first ITD's items (empty: random).", "dB", vfNumber, null);
                    Levels("Pointer attenuation", "Attenuation of the pointer.", 0);
                    // vfWhole plus vfMaximum with bounds 0 and 1 allow only 0 or 1.
                    Constant(9, "Play once", "1: target and pointer are played once, else three times each.", "", vfWhole | FWintern.VariableFlags.vfMaximum, 0, 0.0, 1.0);
                    Variable(1, "ITD", "ITDs of the targets, separated by ';'.", "0;500");
                    Variable(2, "C-Value for the first ITD", "C values of the items of the first ITD, separated by ';'.", "0");
                    break;
                case 3:
                    IL.AddCol("ITD", clsItemList.ItemListFlags.ifNumeric, "us");
                    IL.AddCol("C-Value", clsItemList.ItemListFlags.ifNumeric);
                    IL.AddCol("Start IC", clsItemList.ItemListFlags.ifNumeric);
                    IL.AddCol("Response", clsItemList.ItemListFlags.ifNumeric);
                    IL.AddCol("IC Change", clsItemList.ItemListFlags.ifString);
                    Constant(5, "Pointer ILD", "ILD of the reference.", "dB", vfNumber, 0);
                    Levels("Reference attenuation", "Attenuation of the reference.", 0);
                    Constant(9, "Play once", "1: target and reference are played once, else three times each.", "", vfWhole | FWintern.VariableFlags.vfMaximum, 0, 0.0, 1.0);
                    Variable(1, "ITD", "ITDs of the targets, separated by ';'.", "0");
                    break;
                case 4:
                    IL.AddCol("IC", clsItemList.ItemListFlags.ifNumeric);
                    IL.AddCol("C-Value", clsItemList.ItemListFlags.ifNumeric);
                    IL.AddCol("Target Position", clsItemList.ItemListFlags.ifInteger);
                    IL.AddCol("Return Value", clsItemList.ItemListFlags.ifInteger);
                    IL.AddCol("Response", clsItemList.ItemListFlags.ifInteger);
                    Constant(5, "Reference as target", "1: a noise of the item's C-Value as coherence takes the place of the target.", "", vfWhole | FWintern.VariableFlags.vfMaximum, 0, 0.0, 1.0);
                    Levels("Reference level offset", "Level of the reference relative to the target.", 0);
                    // Default 1, unlike the play-once switches of types 2 and 3.
                    Constant(9, "Both target positions", "1: each pair is played with the target first and with the target second.", "", vfWhole | FWintern.VariableFlags.vfMaximum, 1, 0.0, 1.0);
                    Variable(2, "IC", "Interaural coherences of the reference, separated by ';'.", "0.5;0.9");
                    Variable(3, "Level correction", "Level correction of the target, one value for each C-Value, separated by ';'.", "0;0;0");
                    break;
                case 5:
                    IL.AddCol("C-Value", clsItemList.ItemListFlags.ifNumeric);
                    IL.AddCol("Start SPL", clsItemList.ItemListFlags.ifNumeric, "dB");
                    IL.AddCol("Dec. Rule", clsItemList.ItemListFlags.ifInteger);
                    IL.AddCol("SPL Responses", clsItemList.ItemListFlags.ifString, "dB");
                    IL.AddCol("Responses", clsItemList.ItemListFlags.ifString);
                    IL.AddCol("Turnarounds", clsItemList.ItemListFlags.ifString, "dB");
                    IL.AddCol("Thr", clsItemList.ItemListFlags.ifNumeric, "dB");
                    IL.AddCol("Std", clsItemList.ItemListFlags.ifNumeric, "dB");
                    // Type 5 writes constants 5 to 15 itself, overriding the disabled slots 10 to
                    // 15 from above.
                    Constant(5, "Level left", "Level of the left channel.", "dB FS", vfNumber, -30);
                    Constant(6, "Level right", "Level of the right channel.", "dB FS", vfNumber, -30);
                    Constant(7, "Target level", "Level of the target relative to the levels left and right.", "dB", vfNumber, 0);
                    Constant(8, "Turnarounds", "Number of turnarounds of a track.", "", vfWhole, 8, 1.0);
                    Constant(9, "Turnarounds for Calculation", "Number of the last turnarounds that threshold and spread are calculated from.", "", vfWhole, 6, 1.0);
                    Constant(10, "Initial Step Size", "Step of the reference level at the start.", "dB", vfNumber, 4);
                    Constant(11, "Min. Step Size", "Smallest step of the reference level.", "dB", vfNumber | FWintern.VariableFlags.vfMinimum, 1, 0.0);
                    // Both minimum and maximum flags are set, so this factor carries the bounds 0
                    // and 1.
                    Constant(12, "Factor to decrease Step", "The step is multiplied by this factor at each turnaround.", "", vfNumber | FWintern.VariableFlags.vfMinimum | FWintern.VariableFlags.vfMaximum, 0.5, 0.0, 1.0);
                    Constant(13, "Number of Interleaved Items", "Number of tracks run in turn (1: none interleaved).", "", vfWhole, 2, 1.0);
                    Constant(14, "Correct answers for a step", "Number of correct answers in a row that lower the level.", "", vfWhole, 2, 1.0);
                    Constant(15, "Reference C value", "Schroeder phase C value of the reference.", "", vfNumber, 0);
                    // Two entries, one for each decision rule, matching the item list's "Dec.
                    // Rule" column.
                    Variable(1, "Start SPL", "Two start levels of the reference, one for each decision rule, separated by ';'.", "-10;10");
                    break;
            }
            // Added after the switch so Description is always the last column.
            IL.AddCol("Description", clsItemList.ItemListFlags.ifString);
        }

        // constants 6 to 8 of the types 2 to 4
        private static void Levels(string szName, string szDescription, double dDefault)
        {
            // Left and right levels are identical for types 2 to 4; only the third level constant
            // differs per type.
            Constant(6, "Level left", "Level of the left channel.", "dB FS", vfNumber, -30);
            Constant(7, "Level right", "Level of the right channel.", "dB FS", vfNumber, -30);
            Constant(8, szName, szDescription, "dB", vfNumber, dDefault);
        }

        /// <summary>
        /// Overwrites slot i of gconstExp in place; the array element itself is assigned, so no
        /// copy of the struct is involved, and i must be below 16.
        /// </summary>
        private static void Constant(int i, string szName, string szDescription, string szUnit, FWintern.VariableFlags lFlags, double? dDefault, double dMin = 0.0, double dMax = 0.0)
        {
            INISettings.gconstExp[i].szName = szName;
            INISettings.gconstExp[i].szDescription = szDescription;
            INISettings.gconstExp[i].szUnit = szUnit;
            INISettings.gconstExp[i].Flags = lFlags;
            // Numbers become strings through Proc.TStr; a null default stays null.
            INISettings.gconstExp[i].varDefault = dDefault.HasValue ? Proc.TStr(dDefault.Value) : null;
            // The current value starts equal to the default, so no earlier value survives a type
            // change.
            INISettings.gconstExp[i].varValue = INISettings.gconstExp[i].varDefault;
            INISettings.gconstExp[i].dMin = dMin;
            INISettings.gconstExp[i].dMax = dMax;
        }

        /// <summary>
        /// Fills slot i of gvarExp, which must be below 4; varValue is not set here and keeps what
        /// the fresh array holds.
        /// </summary>
        private static void Variable(int i, string szName, string szDescription, string szDefault)
        {
            INISettings.gvarExp[i].szName = szName;
            INISettings.gvarExp[i].szDescription = szDescription;
            // An empty default is what marks a variable as disabled; any other default makes it
            // numeric and visible.
            INISettings.gvarExp[i].Flags = szDefault.Length == 0 ? FWintern.VariableFlags.vfDisabled : vfNumber;
            INISettings.gvarExp[i].szDefault = szDefault;
        }
    }
}
