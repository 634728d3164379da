/*
 * Enables visual styles and runs the message loop on Form1, whose constructor may end the process
 * before the loop starts.
 */
using System;
using System.Windows.Forms;

namespace meFW
{
    static class Program
    {
        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
