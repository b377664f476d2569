/*
 * Starts the program with the main form, showing any unhandled UI exception in a message box
 * rather than ending.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace ExpSuite
{
    internal static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.ThreadException += (s, e) => Interaction.MsgBox(e.Exception.Message, MsgBoxStyle.Critical, "Error");
            Application.Run(ExpSuite.My.MyProject.Forms.frmMain);
        }
    }
}
