using System;
using System.Windows.Forms;

namespace RSBinTool
{
    static class Program
    {
        /// <summary>
        /// Reads the languages and settings, then runs the main window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Global.InitializeSettings();
            Application.Run(new MainFormNew());
        }
    }
}
