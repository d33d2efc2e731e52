/*
 * Entry point that turns on visual styles and runs MainForm on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace XboxControlForm
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
