/*
 * Starts the trading application. It enables visual styles, logs the start, and runs MainForm's
 * message loop until that form closes.
 */
using System;
using System.Windows.Forms;
using Cysavan.Net.Diagnostics;

namespace Cysavan.Net.SolutionRepository.TradingApplication
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Logger.Info("Start application");
            Application.Run(new MainForm());
        }
    }
}
