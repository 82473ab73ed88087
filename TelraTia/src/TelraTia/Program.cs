/*
 * Runs the updater window with the command-line arguments until it closes.
 */
namespace TelraTia
{
    using System;
    using System.Windows.Forms;

    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new LiveUpdater(args));
        }
    }
}
