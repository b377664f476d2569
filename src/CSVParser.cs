/*
 * Turns a text file into a rectangular string table handed back through the ref array; the return
 * value is "" on success or an error message.
 */
using System;
using System.IO;
using Microsoft.VisualBasic;

namespace ExpSuite
{
    internal class CSVParser
    {
        // reads a file saved by clsItemList: one line a row, cells separated by ';', row 0 the header
        public string ReadArr(string szFile, ref string[,] szArr)
        {
            string[] szLines;
            try
            {
                szLines = File.ReadAllLines(szFile);
            }
            catch (Exception ex)
            {
                // On a read error the message is returned and szArr is left as the caller passed
                // it.
                return ex.Message;
            }
            // A file with no lines counts as an error, so a success always yields at least one
            // row.
            if (szLines.Length == 0) return "Empty file: " + szFile;
            string[][] szCells = new string[szLines.Length][];
            int lCols = 0;
            for (int i = 0; i < szLines.Length; i++)
            {
                // No quoting is handled: every ';' ends a cell.
                szCells[i] = Strings.Split(szLines[i], ";");
                // The widest line sets the column count; shorter lines are padded with "" below,
                // e.g. "a;b;c" and "1;2" give a 2x3 table whose cell [1,2] is "".
                lCols = Math.Max(lCols, szCells[i].Length);
            }
            szArr = new string[szLines.Length, lCols];
            for (int i = 0; i < szLines.Length; i++)
                for (int j = 0; j < lCols; j++)
                    szArr[i, j] = j < szCells[i].Length ? szCells[i][j] : "";
            return "";
        }
    }
}
