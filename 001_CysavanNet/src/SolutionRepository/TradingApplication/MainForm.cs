using System.Drawing;
using System.Windows.Forms;
using Cysavan.Net.Diagnostics;
using Cysavan.Net.SolutionRepository.TradingApplication.Currencies;

namespace Cysavan.Net.SolutionRepository.TradingApplication
{
    /// <summary>
    /// The main window: the live currency cross-rates above the log of the application's messages.
    /// </summary>
    public class MainForm : Form
    {
        private readonly CurrencyViewer currencyViewer;
        private readonly LogViewer logViewer;

        public MainForm()
        {
            currencyViewer = new CurrencyViewer();
            currencyViewer.Dock = DockStyle.Fill;
            logViewer = new LogViewer();
            logViewer.Dock = DockStyle.Bottom;
            logViewer.Height = 200;
            // Docking lays out the last added control first. The log must be added after the
            // viewer so it takes its 200 pixels before the viewer fills the rest.
            Controls.Add(currencyViewer);
            Controls.Add(logViewer);
            ClientSize = new Size(1000, 640);
            Text = "Trading Application";
        }
    }
}
