using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraBars.Alerter;
using Xunit;

namespace NorviRix.Tests
{
    /// <summary>
    /// Desktop alerts through TaskTrayApplication over the stand-in spooler; the tray lives on an
    /// STA thread that runs a message loop.
    /// </summary>
    public class TrayTests : IDisposable
    {
        private static SynchronizationContext _ui;
        private TaskTrayApplication _tray;
        private AlertUserControl _alerts;
        private string _strPrinter;

        public TrayTests()
        {
            TestEnv.Init();
            if (_ui == null)
            {
                ManualResetEvent ready = new ManualResetEvent(false);
                Thread thread = new Thread(() =>
                {
                    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                    _ui = SynchronizationContext.Current;
                    ready.Set();
                    Application.Run();
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                ready.WaitOne();
            }
        }

        public void Dispose()
        {
            if (_tray != null)
            {
                ((PrinterManager)Field("_printerManager")).Dispose();
                ((System.Timers.Timer)Field("_alertTimer")).Dispose();
                ((System.Timers.Timer)Field("_iconTimer")).Dispose();
                _ui.Send(_ => { Alerts().ForEach(f => f.Close()); _tray.Dispose(); }, null);
                TestEnv.RemovePrinter(_strPrinter);
            }
            AppConfig.GetConfig(false).SetOption("alertMsgEnable", "True");
        }

        private object Field(string strName)
        {
            return typeof(TaskTrayApplication).GetField(strName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_tray);
        }

        /// <summary>
        /// Starts the tray over a new printer holding the jobs' statuses.
        /// </summary>
        private string StartTray(params int[] statuses)
        {
            string strPrinter = _strPrinter = TestEnv.NewPrinterName("Tray");
            TestEnv.AddPrinter(strPrinter);
            _ui.Send(_ => { _tray = new TaskTrayApplication(new ModelExtender()); }, null);
            _alerts = (AlertUserControl)Field("_alertControl");
            for (int nJob = 0; nJob < statuses.Length; nJob++)
            {
                TestEnv.WriteJob(strPrinter, nJob + 1, "user", "doc", statuses[nJob]);
            }
            return strPrinter;
        }

        private List<AlertForm> Alerts(string strPrinter = null, int nID = -1)
        {
            return _alerts.AlertFormList.Where(f => (strPrinter == null) ||
                ((((PrinterEventArgs)f.Tag).PrinterName == strPrinter) && (((PrinterEventArgs)f.Tag).DeviceID == nID))).ToList();
        }

        private static int Logged(string strPrinter, int nID)
        {
            return Program.GetSystemEvents(strPrinter).Count(x => (x.PrinterName.Trim() == strPrinter) && (x.DeviceID == nID));
        }

        [Fact]
        public void DeviceErrorShowsAlertLogsAndStartsTimers()
        {
            string strPrinter = StartTray(2);

            Assert.True(TestEnv.WaitFor(() => Alerts(strPrinter, 2).Count == 1));
            Assert.NotNull(Alerts(strPrinter, 2)[0].Controls.Cast<Control>().FirstOrDefault(c => c.Text == "Card jam"));
            Assert.Equal(1, Logged(strPrinter, 2));
            Assert.True(TestEnv.WaitFor(() => ((System.Timers.Timer)Field("_iconTimer")).Enabled && ((System.Timers.Timer)Field("_alertTimer")).Enabled));
        }

        [Fact]
        public void SecondEventOrAlertsOffShowsNoAlert()
        {
            // One query loop reports the errors in order, so a later error's log entry means the
            // earlier ones were handled.
            string strPrinter = StartTray(2, 2);
            Assert.True(TestEnv.WaitFor(() => Logged(strPrinter, 2) == 2));
            AppConfig.GetConfig(false).SetOption("alertMsgEnable", "False");
            TestEnv.WriteJob(strPrinter, 3, "user", "doc", 32 | 64);
            Assert.True(TestEnv.WaitFor(() => Logged(strPrinter, 64) == 1));

            Assert.Single(Alerts(strPrinter, 2));
            Assert.Empty(Alerts(strPrinter, 32));
        }

        [Fact]
        public void SweepClosesClearedUnpinnedAlertsOnly()
        {
            // Alerts for 2 (pinned, cleared), 32 (standing), 64 (cleared): the sweep walks them
            // in that order.
            string strPrinter = StartTray(2 | 32 | 64);
            Assert.True(TestEnv.WaitFor(() => Alerts(strPrinter, 64).Count == 1));
            AlertForm pinned = Alerts(strPrinter, 2)[0];
            _ui.Send(_ => { pinned.Controls.OfType<CheckBox>().Single().Checked = true; }, null);

            ((System.Timers.Timer)Field("_alertTimer")).Interval = 100;
            TestEnv.WriteJob(strPrinter, 1, "user", "doc", 32);
            Assert.True(TestEnv.WaitFor(() => Alerts(strPrinter, 64).Count == 0));
            Assert.Single(Alerts(strPrinter, 2));
            Assert.Single(Alerts(strPrinter, 32));
        }

        [Fact]
        public void AlertButtonsRaiseTheirEventsWithTheAlertsArgs()
        {
            AlertUserControl alerts = null;
            PrinterEventArgs printerArgs = new PrinterEventArgs("P", PrinterEventArgs.EventType.eDeviceError, System.Diagnostics.EventLogEntryType.Error, 1, "user", 2);
            List<string> raised = new List<string>();
            _ui.Send(_ =>
            {
                alerts = new AlertUserControl { Duration = 60, Opacity = 90 };
                alerts.On_ButtonClick_activeJobs += (s, e) => raised.Add("activeJobs " + (e == printerArgs));
                alerts.On_ButtonClick_sysLog     += (s, e) => raised.Add("sysLog " + (e == printerArgs));
                alerts.On_ButtonClick_logItem    += (s, e) => raised.Add("logItem " + (e == printerArgs));
                alerts.On_AlertClick             += (s, e) => raised.Add("alert " + (e == printerArgs));
                alerts.DisplayDesktopMessage(printerArgs, "Card jam");

                AlertForm alertForm = alerts.AlertFormList.Single();
                foreach (Button button in alertForm.Controls.OfType<Button>())
                {
                    button.PerformClick();
                }
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(alertForm.Controls.Cast<Control>().Single(c => c.Text == "Card jam"), new object[] { EventArgs.Empty });
                alertForm.Close();
            }, null);

            Assert.Equal(new[] { "activeJobs True", "sysLog True", "logItem True", "alert True" }, raised);
        }
    }
}
