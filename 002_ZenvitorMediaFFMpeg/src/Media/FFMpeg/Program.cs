/*
 * Entry point that reads the current directory and sets up Windows Forms visual styles; it opens
 * no form and exits.
 */
using System;
using System.Windows.Forms;

namespace Media.FFMpeg
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            string path = System.IO.Directory.GetCurrentDirectory();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }

}
