using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraBars.Alerter;

namespace NorviRix
{
    /// <summary>
    /// The desktop alerts: skeleton until issue 4.
    /// </summary>
    public partial class AlertUserControl : UserControl
    {
        public event ChangePrinterEvent On_ButtonClick_activeJobs;
        public event ChangePrinterEvent On_ButtonClick_sysLog;
        public event ChangePrinterEvent On_ButtonClick_logItem;
        public event ChangePrinterEvent On_AlertClick;

        public List<AlertForm> AlertFormList { get { throw new NotImplementedException("issue 4"); } }
        public int Opacity { get; set; }
        public int Duration { get; set; }
        public bool AudibleAlert { get; set; }

        public void DisplayDesktopMessage(PrinterEventArgs printerArgs, string strText)
        {
            throw new NotImplementedException("issue 4");
        }
    }
}
