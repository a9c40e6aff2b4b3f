using System;
using System.Windows.Forms;

namespace NorviRix
{
    /// <summary>
    /// The configuration window: skeleton until issue 5.
    /// </summary>
    public partial class MainForm : Form
    {
        public MainForm(ModelExtender modelExtender)
        {
        }

        public void JobManagerCallback(object sender, PrinterEventArgs e)
        {
            throw new NotImplementedException("issue 5");
        }

        public void PrinterManagerCallback(object sender, PrinterEventArgs e)
        {
            throw new NotImplementedException("issue 5");
        }

        public void ShowSystemLog()
        {
            throw new NotImplementedException("issue 5");
        }

        public void ShowPrinterLog(string printerName)
        {
            throw new NotImplementedException("issue 5");
        }

        public void ShowActiveJobs(string printerName)
        {
            throw new NotImplementedException("issue 5");
        }
    }
}
