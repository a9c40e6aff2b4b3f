using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NorviRix
{
    /// <summary>
    /// The printer models of ELBETO.xml: skeleton until issue 3.
    /// </summary>
    public class ModelExtender
    {
        public List<string> DriverNames { get { throw new NotImplementedException("issue 3"); } }

        public bool GetErrorString(string printerName, int id, out string desc, out string cause, out string resolve)
        {
            throw new NotImplementedException("issue 3");
        }

        public bool GetStatusString(string printerName, int id, out string desc)
        {
            throw new NotImplementedException("issue 3");
        }

        public bool QueryPrinterStatus(string printerName, out bool bJobQueueStatus, out List<JobParam> jobParams)
        {
            throw new NotImplementedException("issue 3");
        }

        public bool QueryPrinterError(string printerName, out List<ErrorParam> errorParams)
        {
            throw new NotImplementedException("issue 3");
        }

        public PrinterOptionGrid GetPrinterOptions(string printerName)
        {
            throw new NotImplementedException("issue 3");
        }

        public void SetPrinterOptions(string printerName, PrinterOptionGrid options)
        {
            throw new NotImplementedException("issue 3");
        }

        public int ShowErrorDlg(Control owner, string printerName, int id)
        {
            throw new NotImplementedException("issue 3");
        }

        public int PromptUserDlg(Control owner, string printerName, int id)
        {
            throw new NotImplementedException("issue 3");
        }

        public void ShowHelpTopic(Control owner, string printerName, int id)
        {
            throw new NotImplementedException("issue 3");
        }
    }
}
