/*
 * Computes results from the shared item list once a row or a run is done. Type 1 first ranks the
 * phase indices of an earlier list by mean response and writes three of them, in turn over six
 * orders, into the current row, then takes the phase index chosen most often and writes its phase
 * into every row. Type 5 turns a track's turnaround levels into a threshold and a spread. Cells
 * are strings throughout; Conversion.Val reads "" as 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualBasic;

namespace ExpSuite
{
    internal static class Result
    {
        /// <summary>
        /// All six orders of three items; row r uses order r mod 6.
        /// </summary>
        private static readonly int[,] glOrders = { { 0, 1, 2 }, { 0, 2, 1 }, { 1, 0, 2 }, { 1, 2, 0 }, { 2, 0, 1 }, { 2, 1, 0 } };

        // type 1, once a row: the three phase indices of the previous (Absolute Lateralization) list with the
        // highest mean response; the last row's "Phase Index" becomes the next of their six orders
        public static void CalculateResultsExp1()
        {
            string[,] szPrev = EventsSettings.PreviousItemList;
            // Both columns must be in row 0 of the previous list; their names are matched without
            // regard to case.
            int lPhaseCol = ColIndex(szPrev, "Phase index");
            int lResponseCol = ColIndex(szPrev, "Response");
            Dictionary<int, List<double>> dResponses = new Dictionary<int, List<double>>();
            for (int i = 1; i <= szPrev.GetUpperBound(0); i++)
            {
                // Rows without a response take no part in the means.
                if (Strings.Len(szPrev[i, lResponseCol]) == 0) continue;
                int lPhase = (int)Conversion.Val(szPrev[i, lPhaseCol]);
                if (!dResponses.ContainsKey(lPhase)) dResponses[lPhase] = new List<double>();
                dResponses[lPhase].Add(Conversion.Val(szPrev[i, lResponseCol]));
            }
            // Highest mean first, the lower phase index first when means tie; at most three keys
            // remain.
            int[] lBest = dResponses.OrderByDescending(p => p.Value.Average()).ThenBy(p => p.Key).Take(3).Select(p => p.Key).ToArray();
            Events.GlobalVariables.bestphases = string.Join(",", lBest);
            // With fewer than three phase indices the current row is left as it was.
            if (lBest.Length < 3) return;
            int lRow = FWintern.ItemList.ItemCount - 1;
            // E.g. with bestphases 5,2,7 and lRow 7, 7 mod 6 = 1 picks order {0,2,1} and the cell
            // becomes "5,7,2".
            FWintern.ItemList.set_Item(lRow, "Phase Index", string.Join(",", lBest[glOrders[lRow % 6, 0]], lBest[glOrders[lRow % 6, 1]], lBest[glOrders[lRow % 6, 2]]));
        }

        // end of type 1: the phase index chosen most often wins; its phase goes into every row's
        // "Optimal phase" at the tested component
        public static void CalculateResultsExp2()
        {
            clsItemList IL = FWintern.ItemList;
            Dictionary<int, int> lVotes = new Dictionary<int, int>();
            for (int i = 0; i < IL.ItemCount; i++)
            {
                if (Strings.Len(IL.get_Item(i, "Response")) == 0) continue;
                int lPhase = (int)Conversion.Val(IL.get_Item(i, "Response"));
                lVotes[lPhase] = lVotes.TryGetValue(lPhase, out int n) ? n + 1 : 1;
            }
            if (lVotes.Count == 0) return;
            // Most votes win; a tie goes to the lower phase index.
            int lWinner = lVotes.OrderByDescending(p => p.Value).ThenBy(p => p.Key).First().Key;
            // Phase index k maps to 2π(k-1)/n, n from constant 1: e.g. k = 3 and n = 8 give π/2,
            // written as 1.570796.
            double dPhase = 2.0 * Math.PI * (lWinner - 1) / Conversion.Val(INISettings.gconstExp[1].varValue);
            for (int i = 0; i < IL.ItemCount; i++)
            {
                // The cell is split on single spaces; Create.TestedComponent picks which of its
                // entries is replaced.
                string[] szPhase = Strings.Split(Strings.Trim(IL.get_Item(i, "Optimal phase")), " ");
                int lTested = Create.TestedComponent(i);
                // Rows whose index falls outside the split cell keep their value.
                if (lTested < 0 || lTested >= szPhase.Length) continue;
                szPhase[lTested] = Proc.TStr(Math.Round(dPhase, 6));
                IL.set_Item(i, "Optimal phase", string.Join(" ", szPhase));
            }
        }

        // type 5: mean and standard deviation of the last "Turnarounds for Calculation" (constant 9) levels
        public static string CalcThrStdForItem(ref int lRow)
        {
            string szTurn = Strings.Trim(FWintern.ItemList.get_Item(lRow, "Turnarounds"));
            string[] szLevels = szTurn.Length == 0 ? new string[0] : Strings.Split(szTurn, " ");
            int lCalc = (int)Math.Round(Conversion.Val(INISettings.gconstExp[9].varValue));
            // Too few turnarounds leaves Thr and Std as they were and returns a message naming the
            // 1-based item.
            if (szLevels.Length < lCalc)
                return "Item " + Proc.TStr(lRow + 1) + ": " + Proc.TStr(szLevels.Length) + " turnarounds, " + Proc.TStr(lCalc) + " needed for the calculation";
            // The last lCalc levels are used: e.g. "4 0 6 2 4" with lCalc 4 gives 0, 6, 2, 4, mean
            // 3.
            double[] dLevels = szLevels.Skip(szLevels.Length - lCalc).Select(sz => Conversion.Val(sz)).ToArray();
            double dMean = dLevels.Average();
            // Divides by n, not n-1: the deviations 9, 9, 1, 1 above give sqrt(20/4) ≈ 2.24.
            double dStd = Math.Sqrt(dLevels.Select(d => (d - dMean) * (d - dMean)).Average());
            FWintern.ItemList.set_Item(lRow, "Thr", Proc.TStr(Math.Round(dMean, 2)));
            FWintern.ItemList.set_Item(lRow, "Std", Proc.TStr(Math.Round(dStd, 2)));
            return "";
        }

        /// <summary>
        /// Looks only at row 0 of the table; -1 when the name is missing.
        /// </summary>
        private static int ColIndex(string[,] szArr, string szCol)
        {
            for (int j = 0; j <= szArr.GetUpperBound(1); j++)
                if (string.Equals(szArr[0, j], szCol, StringComparison.OrdinalIgnoreCase)) return j;
            return -1;
        }
    }
}
