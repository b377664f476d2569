using System;
using System.Windows.Forms;

namespace ExpSuite
{
    internal static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(ExpSuite.My.MyProject.Forms.frmMain);
        }
    }
}
