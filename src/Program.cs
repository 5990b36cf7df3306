/*
 * Starts the program by running a MainWindow as the main form until it is closed.
 */
using System;
using System.Windows.Forms;

namespace LorneNor
{
    static class Program
    {
        /// <summary>
        /// WinForms needs the single-threaded apartment on its UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainWindow());
        }
    }
}
