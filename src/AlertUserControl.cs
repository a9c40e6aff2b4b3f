using System;
using System.Collections.Generic;
using System.Media;
using System.Windows.Forms;
using DevExpress.XtraBars.Alerter;

namespace NorviRix
{
    /// <summary>
    /// The desktop alerts: each alert carries its PrinterEventArgs in its form's Tag and has
    /// buttons for active jobs, system log and log item, and a pin button.
    /// </summary>
    public partial class AlertUserControl : UserControl
    {
        #region Declarations

        private AlertControl _alertControl         = new AlertControl();
        private AlertButton _alertButtonActiveJobs = new AlertButton("Active Jobs");
        private AlertButton _alertButtonSysLog     = new AlertButton("System Log");
        private AlertButton _alertButtonLogItem    = new AlertButton("Details");

        #endregion Declarations

        #region Member functions

        /// ---------------------------------------------------------------------
        /// <summary>
        /// Set-up the alert buttons and events.
        /// </summary>
        public AlertUserControl()
        {
            _alertControl.Buttons.Add(_alertButtonActiveJobs);
            _alertControl.Buttons.Add(_alertButtonSysLog);
            _alertControl.Buttons.Add(_alertButtonLogItem);
            _alertControl.Buttons.Add(new AlertPinButton());
            _alertControl.ButtonClick += alertControl_ButtonClick;
            _alertControl.AlertClick  += alertControl_AlertClick;
        }

        /// <summary>
        /// The open alerts.
        /// </summary>
        public List<AlertForm> AlertFormList { get { return _alertControl.AlertFormList; } }

        /// <summary>
        /// Percent.
        /// </summary>
        public int Opacity { get; set; }

        /// <summary>
        /// Seconds before an unpinned alert closes.
        /// </summary>
        public int Duration { get; set; }
        public bool AudibleAlert { get; set; }

        /// ---------------------------------------------------------------------
        /// <summary>
        /// Show an alert captioned with the printer; call on the UI thread.
        /// </summary>
        public void DisplayDesktopMessage(PrinterEventArgs printerArgs, string strText)
        {
            _alertControl.FormOpacity = Opacity / 100.0;
            _alertControl.FormDelay = Duration * 1000;
            _alertControl.Show(printerArgs.PrinterName, strText, printerArgs);
            if (AudibleAlert)
            {
                SystemSounds.Exclamation.Play();
            }
        }

        #endregion Member functions

        #region Event handler

        /// ---------------------------------------------------------------------
        /// <summary>
        /// Raise the event of the clicked button with the alert's PrinterEventArgs.
        /// </summary>
        private void alertControl_ButtonClick(object sender, AlertButtonClickEventArgs e)
        {
            ChangePrinterEvent handler = null;
            if (_alertButtonActiveJobs.Caption == e.Button.Caption)
            {
                handler = On_ButtonClick_activeJobs;
            }
            else if (_alertButtonSysLog.Caption == e.Button.Caption)
            {
                handler = On_ButtonClick_sysLog;
            }
            else if (_alertButtonLogItem.Caption == e.Button.Caption)
            {
                handler = On_ButtonClick_logItem;
            }

            if (handler != null)
            {
                handler(this, e.AlertForm.Tag as PrinterEventArgs);
            }
        }

        private void alertControl_AlertClick(object sender, AlertClickEventArgs e)
        {
            ChangePrinterEvent handler = On_AlertClick;
            if (handler != null)
            {
                handler(this, e.AlertForm.Tag as PrinterEventArgs);
            }
        }

        #endregion Event handler

        #region Events

        public event ChangePrinterEvent On_ButtonClick_activeJobs;
        public event ChangePrinterEvent On_ButtonClick_sysLog;
        public event ChangePrinterEvent On_ButtonClick_logItem;
        public event ChangePrinterEvent On_AlertClick;

        #endregion Events
    }
}
