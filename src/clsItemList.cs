/*
 * Keeps the experiment's table in memory: named columns with units, rows of strings and a status
 * per row, plus the current row index. Columns are added before or after rows, as AddCol widens
 * existing rows. Cells are read and written by column name, and setting a status also refreshes
 * that row in the main window. The NextItem overloads move ItemIndex on, either in order or round
 * robin over a few unfinished rows, and Save writes the whole table as ';'-separated text.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ExpSuite
{
    internal class clsItemList
    {
        public enum ItemListFlags
        {
            ifInteger,
            ifNumeric,
            ifString
        }

        public enum Status
        {
            Fresh,
            Processing,
            FinishedOK,
            FinishedError
        }

        private readonly List<string> mszColName = new List<string>();
        private readonly List<string> mszColUnit = new List<string>();
        private readonly List<string[]> mszItems = new List<string[]>();
        /// <summary>
        /// Parallel to mszItems: entry i is the status of row i, and ItemCount keeps both lists the
        /// same length.
        /// </summary>
        private readonly List<Status> mStatus = new List<Status>();

        /// <summary>
        /// The row that NextItem moves from; nothing here checks it against ItemCount.
        /// </summary>
        public int ItemIndex { get; set; }

        public int ColCount => mszColName.Count;

        public string get_ColName(int lCol) => mszColName[lCol];

        public string get_ColUnit(int lCol) => mszColUnit[lCol];

        public int ItemCount
        {
            get => mszItems.Count;
            set
            {
                while (mszItems.Count < value)
                {
                    // New rows are as wide as the current column list, with null cells that
                    // get_Item reads as "".
                    mszItems.Add(new string[mszColName.Count]);
                    mStatus.Add(Status.Fresh);
                }
                if (mszItems.Count > value)
                {
                    // Shrinking drops rows from the end, together with their statuses.
                    mszItems.RemoveRange(value, mszItems.Count - value);
                    mStatus.RemoveRange(value, mStatus.Count - value);
                }
            }
        }

        public void Reset()
        {
            // Clear removes only rows and the index; Reset also removes the columns.
            Clear();
            mszColName.Clear();
            mszColUnit.Clear();
        }

        public void Clear()
        {
            ItemCount = 0;
            ItemIndex = 0;
        }

        public void AddCol(string szName, ItemListFlags lFlags, string szUnit = "")
        {
            mszColName.Add(szName);
            mszColUnit.Add(szUnit);
            // Existing rows grow by one null cell, so every row keeps one cell per column.
            for (int i = 0; i < mszItems.Count; i++)
            {
                string[] szRow = mszItems[i];
                Array.Resize(ref szRow, mszColName.Count);
                mszItems[i] = szRow;
            }
        }

        // column names are matched without regard to case; -1 when there is no such column
        public int get_ColIndex(string szCol)
        {
            return mszColName.FindIndex(sz => string.Equals(sz, szCol, StringComparison.OrdinalIgnoreCase));
        }

        public string get_Item(int lRow, string szCol)
        {
            int lCol = get_ColIndex(szCol);
            // An unknown column or a row out of range reads as "", the same as an empty cell.
            if (lCol < 0 || lRow < 0 || lRow >= mszItems.Count) return "";
            return mszItems[lRow][lCol] ?? "";
        }

        public void set_Item(int lRow, string szCol, string szValue)
        {
            int lCol = get_ColIndex(szCol);
            // An unknown column is ignored, while a row out of range throws from the list indexer.
            if (lCol >= 0) mszItems[lRow][lCol] = szValue;
        }

        public void set_AppendToItem(int lRow, string szCol, bool blnPrepend, string szSeparator, string szValue)
        {
            // E.g. old "4", separator " ", value "2" gives "4 2", or "2 4" when prepending; an
            // empty cell just takes the value.
            string szOld = get_Item(lRow, szCol);
            if (szOld.Length == 0)
                set_Item(lRow, szCol, szValue);
            else
                set_Item(lRow, szCol, blnPrepend ? szValue + szSeparator + szOld : szOld + szSeparator + szValue);
        }

        public Status get_ItemStatus(int lRow, string szDummy)
        {
            return mStatus[lRow];
        }

        public void set_ItemStatus(int lRow, string szDummy, Status value)
        {
            mStatus[lRow] = value;
            // Goes through the main form's instance, which is made if it is missing.
            ExpSuite.My.MyProject.Forms.frmMain.ShowItem(lRow);
        }

        // marks the current item as finished and goes to the next one; true past the last
        public bool NextItem()
        {
            set_ItemStatus(ItemIndex, "", Status.FinishedOK);
            // The last row is marked finished but ItemIndex stays on it.
            if (ItemIndex + 1 >= mszItems.Count) return true;
            ItemIndex++;
            return false;
        }

        // goes round robin to the next unfinished item among the first lInterleave unfinished ones;
        // true when no item is unfinished
        public bool NextItem(int lInterleave)
        {
            List<int> lOpen = new List<int>();
            // Only the first lInterleave rows still Fresh or Processing are candidates; finished
            // rows are skipped.
            for (int i = 0; i < mszItems.Count && lOpen.Count < lInterleave; i++)
            {
                if (mStatus[i] == Status.Fresh || mStatus[i] == Status.Processing) lOpen.Add(i);
            }
            if (lOpen.Count == 0) return true;
            // Find returns 0 when no candidate lies beyond ItemIndex, which sends the index back
            // to the first candidate: with open rows 2, 3, 5 and ItemIndex 3 the next is 5, and
            // from 5 it is 2.
            int lNext = lOpen.Find(i => i > ItemIndex);
            ItemIndex = lNext > ItemIndex ? lNext : lOpen[0];
            return false;
        }

        // shows the rows in the main window's grid and fits its columns
        public void SetOptimalColWidth()
        {
            ExpSuite.My.MyProject.Forms.frmMain.ShowItemList();
        }

        // writes the list as CSV: header row first, ';' between cells
        public string Save(string szFile)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(szFile))
                {
                    // Column names form the header row, which CSVParser.ReadArr returns as row 0.
                    sw.WriteLine(string.Join(";", mszColName));
                    foreach (string[] szRow in mszItems)
                        sw.WriteLine(string.Join(";", Array.ConvertAll(szRow, sz => sz ?? "")));
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return "";
        }
    }
}
