/*
 * Keeps one instance per form, so any code can reach the same main, experiment or settings window.
 */
using System.Windows.Forms;

namespace ExpSuite.My
{
    internal static class MyProject
    {
        // the Visual Basic default instances: one form each, made anew when missing or disposed
        internal static class Forms
        {
            private static frmMain m_frmMain;
            private static frmExp m_frmExp;
            private static frmSettings m_frmSettings;

            public static frmMain frmMain => Instance(ref m_frmMain);

            public static frmExp frmExp => Instance(ref m_frmExp);

            public static frmSettings frmSettings => Instance(ref m_frmSettings);

            private static T Instance<T>(ref T instance) where T : Form, new()
            {
                // Passing the field by ref stores the new form in it; once a form is disposed, as
                // after closing it, the next access makes a new one and earlier state is gone.
                if (instance == null || instance.IsDisposed) instance = new T();
                return instance;
            }
        }
    }
}
