/*
 * Starts SpiderShell by running MainForm's message loop on an STA thread with visual styles
 * enabled.
 */
using System;
using System.Windows.Forms;

namespace BRIDAVAN.Products.SpiderShell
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
