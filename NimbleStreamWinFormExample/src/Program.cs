using System;
using System.Windows.Forms;

namespace NimbleStreamWinFormExample
{
    static class Program
    {
        /// <summary>
        /// The program's start: runs the main form.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain());
        }
    }
}
