/*
 * Drives TaskTrayApplication on one STA thread that runs a WinForms message loop, shared by all
 * tests through the static _ui context. Tests write job files into the spooler folder, then poll
 * until alerts, log entries, timers or dialogs appear. Private fields of the tray are read by
 * reflection. Every read of UI state goes through Send, which runs on the UI thread and waits.
 * Clicks that may open a modal box go through Post instead, because Send would wait on the box's
 * loop. Dispose stops the poller and the timers, closes the UI and removes the printer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraBars.Alerter;
using DevExpress.XtraTreeList;
using Microsoft.Win32;
using Xunit;

namespace NorviRix.Tests
{
    /// <summary>
    /// Desktop alerts through TaskTrayApplication over the stand-in spooler; the tray lives on an
    /// STA thread that runs a message loop.
    /// </summary>
    public class TrayTests : IDisposable
    {
        /// <summary>
        /// Static because xUnit makes a new instance for each test, while the UI thread must start
        /// only once per process.
        /// </summary>
        private static SynchronizationContext _ui;
        private TaskTrayApplication _tray;
        private AlertUserControl _alerts;
        private string _strPrinter;

        public TrayTests()
        {
            TestEnv.Init();
            // Tests run one at a time (see the assembly's CollectionBehavior), so two constructors
            // never both find _ui null.
            if (_ui == null)
            {
                ManualResetEvent ready = new ManualResetEvent(false);
                Thread thread = new Thread(() =>
                {
                    // The context has to be installed on this thread before the loop runs, so work
                    // posted to it runs in that loop.
                    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                    _ui = SynchronizationContext.Current;
                    // Setting the event after _ui is assigned ensures the constructor never reads
                    // a null context.
                    ready.Set();
                    // A background thread does not keep the test process alive once the run ends.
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
            // Only tests that started a tray have anything to tear down. The printer manager and
            // the timers are stopped from this thread, then the alerts, the main form and the tray
            // are closed on the UI thread.
            if (_tray != null)
            {
                // A dialog left open would keep a poller waiting on the UI thread.
                _ui.Send(_ => Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => f.Close()), null);
                ((PrinterManager)Field("_printerManager")).Dispose();
                ((System.Timers.Timer)Field("_alertTimer")).Dispose();
                ((System.Timers.Timer)Field("_iconTimer")).Dispose();
                _ui.Send(_ => { Alerts().ForEach(f => f.Close()); ((Form)Field("_mainForm")).Dispose(); _tray.Dispose(); }, null);
                TestEnv.RemovePrinter(_strPrinter);
            }
            // One test turns desktop alerts off in the cached settings; this turns them back on
            // for the next test, whether or not a tray was started.
            AppConfig.GetConfig(false).SetOption("alertMsgEnable", "True");
        }

        private object Field(string strName)
        {
            return typeof(TaskTrayApplication).GetField(strName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_tray);
        }

        private static T Ui<T>(Func<T> func)
        {
            T result = default(T);
            // Send waits until func has run, so result is set before it is returned.
            _ui.Send(_ => result = func(), null);
            return result;
        }

        /// <summary>
        /// Raises the component's event as a user would, through its protected On... method.
        /// </summary>
        private static void Raise(object component, string strMethod)
        {
            _ui.Send(_ => component.GetType().GetMethod(strMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(component, new object[] { EventArgs.Empty }), null);
        }

        /// <summary>
        /// Pops the tray menu up, as a right-click does, and clicks its item.
        /// </summary>
        private void Menu(string strItem)
        {
            // Raising OnPopup first fills in the menu as a right-click would, before an item is
            // picked by its exact text; Single throws if that text is missing or appears twice.
            ContextMenu menu = ((NotifyIcon)Field("_notifyIcon")).ContextMenu;
            Raise(menu, "OnPopup");
            _ui.Send(_ => menu.MenuItems.Cast<MenuItem>().Single(x => x.Text == strItem).PerformClick(), null);
        }

        /// <summary>
        /// Clicks the form's button from a posted call, since one that opens a modal box blocks in
        /// the box's loop; later calls to the UI thread run after it.
        /// </summary>
        private static void Click(Form form, string strButton)
        {
            // Post returns at once. Later Send calls are queued behind this click, so they run
            // once it is done.
            _ui.Post(_ => form.Controls.OfType<Button>().Single(b => b.Text == strButton).PerformClick(), null);
        }

        private static void Answer(Form dialog, string strButton)
        {
            Click(dialog, strButton);
            // Waits until no modal box is visible, so the next step sees the box closed.
            Assert.True(TestEnv.WaitFor(() => Dialog() == null));
        }

        private static Form Dialog()
        {
            // The first visible modal form, or null if none is open.
            return Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible));
        }

        private static Form WaitDialog()
        {
            Form dialog = null;
            // The lambda keeps the last form found, so the dialog is returned once it is not null.
            Assert.True(TestEnv.WaitFor(() => (dialog = Dialog()) != null));
            return dialog;
        }

        /// <summary>
        /// The window: shown, its tab and the focused printer.
        /// </summary>
        private string Window()
        {
            return Ui(() =>
            {
                Form form = (Form)Field("_mainForm");
                TreeList tree = (TreeList)form.Controls.Find("treeListPrinters", true)[0];
                // The result reads "visible tab printer". For example, "True System Log " has an
                // empty printer part because no node is focused.
                return form.Visible + " " + ((TabControl)form.Controls.Find("tabControl", true)[0]).SelectedTab.Text + " " +
                       ((tree.FocusedNode == null) ? "" : ((PrinterNode)tree.GetDataRecordByNode(tree.FocusedNode)).Name);
            });
        }

        /// <summary>
        /// Starts the tray over a new printer holding the jobs' statuses.
        /// </summary>
        private string StartTray(params int[] statuses)
        {
            // The printer is added before the tray exists, so the tray's poll sees it from the
            // start.
            string strPrinter = _strPrinter = TestEnv.NewPrinterName("Tray");
            TestEnv.AddPrinter(strPrinter);
            _ui.Send(_ => { _tray = new TaskTrayApplication(new ModelExtender()); }, null);
            _alerts = (AlertUserControl)Field("_alertControl");
            for (int nJob = 0; nJob < statuses.Length; nJob++)
            {
                // Job IDs start at 1; StartTray(2, 2) writes jobs 1 and 2, each with status 2.
                TestEnv.WriteJob(strPrinter, nJob + 1, "user", "doc", statuses[nJob]);
            }
            return strPrinter;
        }

        private List<AlertForm> Alerts(string strPrinter = null, int nID = -1)
        {
            // The alerter's own list changes on the UI thread, so it is read there.
            List<AlertForm> alerts = null;
            // With no printer given, every alert is returned. Otherwise the alert's Tag must match
            // both the printer and the ID.
            _ui.Send(_ => { alerts = _alerts.AlertFormList.Where(f => (strPrinter == null) ||
                ((((PrinterEventArgs)f.Tag).PrinterName == strPrinter) && (((PrinterEventArgs)f.Tag).DeviceID == nID))).ToList(); }, null);
            return alerts;
        }

        private static int Logged(string strPrinter, int nID)
        {
            // The logged printer name is trimmed before it is compared.
            return Program.GetSystemEvents(strPrinter).Count(x => (x.PrinterName.Trim() == strPrinter) && (x.DeviceID == nID));
        }

        [Fact]
        public void DeviceErrorShowsAlertLogsAndStartsTimers()
        {
            string strPrinter = StartTray(2);

            // Status 2 gives one alert whose text is "Card jam", one log entry, and then both
            // timers running.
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
            // Two jobs with status 2 give two entries. Alerts are turned off only after both
            // entries exist.
            Assert.True(TestEnv.WaitFor(() => Logged(strPrinter, 2) == 2));
            AppConfig.GetConfig(false).SetOption("alertMsgEnable", "False");
            TestEnv.WriteJob(strPrinter, 3, "user", "doc", 32 | 64);
            // 32 and 64 come from one status. Per the comment above, the 64 entry means 32 was
            // handled too.
            Assert.True(TestEnv.WaitFor(() => Logged(strPrinter, 64) == 1));

            // The second status-2 event logs but adds no alert, and 32 shows none because alerts
            // were off.
            Assert.Single(Alerts(strPrinter, 2));
            Assert.Empty(Alerts(strPrinter, 32));
        }

        [Fact]
        public void SweepClosesClearedUnpinnedAlertsOnly()
        {
            // Alerts for 2 (pinned, cleared), 32 (standing), 64 (cleared): the sweep walks them
            // in that order.
            string strPrinter = StartTray(2 | 32 | 64);
            // 64 is the last alert of the three, so once it appears all three exist.
            Assert.True(TestEnv.WaitFor(() => Alerts(strPrinter, 64).Count == 1));
            AlertForm pinned = Alerts(strPrinter, 2)[0];
            // Checking the alert's box pins it, so the sweep must pass it over.
            _ui.Send(_ => { pinned.Controls.OfType<CheckBox>().Single().Checked = true; }, null);

            ((System.Timers.Timer)Field("_alertTimer")).Interval = 100;
            // Job 1 now has only 32, so 2 and 64 are cleared. The sweep closes 64, skips the
            // pinned 2, and leaves the standing 32.
            TestEnv.WriteJob(strPrinter, 1, "user", "doc", 32);
            Assert.True(TestEnv.WaitFor(() => Alerts(strPrinter, 64).Count == 0));
            Assert.Single(Alerts(strPrinter, 2));
            Assert.Single(Alerts(strPrinter, 32));

            // Once no error stands, one sweep closes every unpinned alert, not only the first.
            ((System.Timers.Timer)Field("_alertTimer")).Interval = 60000;
            // The slow sweep keeps alerts open while the pin is removed and the error cleared.
            _ui.Send(_ => { pinned.Controls.OfType<CheckBox>().Single().Checked = false; }, null);
            TestEnv.WriteJob(strPrinter, 1, "user", "doc", 0);
            // No event stands once the printer manager counts none.
            Assert.True(TestEnv.WaitFor(() => ((PrinterManager)Field("_printerManager")).PrintJobManager.GetEventCount() == 0));
            // Well before the alerts' own 10 s close.
            ((System.Timers.Timer)Field("_alertTimer")).Interval = 100;
            // The 2 s limit is well under the alerts' own close, so only the sweep can explain all
            // of them going.
            Assert.True(TestEnv.WaitFor(() => Alerts().Count == 0, 2000));
        }

        [Fact]
        public void AlertButtonsRaiseTheirEventsWithTheAlertsArgs()
        {
            // The control is built on its own, without a tray, so only these handlers get the
            // clicks.
            AlertUserControl alerts = null;
            PrinterEventArgs printerArgs = new PrinterEventArgs("P", PrinterEventArgs.EventType.eDeviceError, System.Diagnostics.EventLogEntryType.Error, 1, "user", 2);
            List<string> raised = new List<string>();
            _ui.Send(_ =>
            {
                alerts = new AlertUserControl { Duration = 60, Opacity = 90 };
                // Each handler records whether it got the same args that were displayed.
                alerts.On_ButtonClick_activeJobs += (s, e) => raised.Add("activeJobs " + (e == printerArgs));
                alerts.On_ButtonClick_sysLog     += (s, e) => raised.Add("sysLog " + (e == printerArgs));
                alerts.On_ButtonClick_logItem    += (s, e) => raised.Add("logItem " + (e == printerArgs));
                alerts.On_AlertClick             += (s, e) => raised.Add("alert " + (e == printerArgs));
                alerts.DisplayDesktopMessage(printerArgs, "Card jam");

                AlertForm alertForm = alerts.AlertFormList.Single();
                // The buttons are clicked in the order of the form's controls, which fixes the
                // order of the list checked below.
                foreach (Button button in alertForm.Controls.OfType<Button>())
                {
                    button.PerformClick();
                }
                // OnClick is protected, so it is called by reflection on the control showing the
                // message text.
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(alertForm.Controls.Cast<Control>().Single(c => c.Text == "Card jam"), new object[] { EventArgs.Empty });
                alertForm.Close();
            }, null);

            Assert.Equal(new[] { "activeJobs True", "sysLog True", "logItem True", "alert True" }, raised);
        }

        [Fact]
        public void TrayMenuTogglesSavedOptionsAndShowsAndHidesTheWindow()
        {
            string strRun = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            // Creating the Run key ensures OpenSubKey in startup never returns null.
            Registry.CurrentUser.CreateSubKey(strRun).Close();
            string[] items = { "Desktop Alert", "Icon Alert", "Audible Alert", "Launch on Startup" };
            Func<bool[]> saved = () => new[] { "alertMsgEnable", "alertFlashIcon", "alertAudible", "launchOnStartup" }
                                       .Select(x => Convert.ToBoolean(AppConfig.GetConfig(true).GetOption(x))).ToArray();
            Func<bool> startup = () => Registry.CurrentUser.OpenSubKey(strRun).GetValue("NorviRix") != null;
            StartTray();
            bool[] before = saved();

            // Each click flips the saved option; a second click restores it.
            try
            {
                // The first click on each item flips its saved option, and "Launch on Startup"
                // also adds or removes the Run value.
                Array.ForEach(items, Menu);
                Assert.Equal(before.Select(x => !x), saved());
                Assert.Equal(!before[3], startup());
            }
            finally
            {
                // Clicking again in finally puts the options and the Run value back, even if an
                // assert failed.
                Array.ForEach(items, Menu);
            }
            Assert.Equal(before, saved());
            Assert.Equal(before[3], startup());

            // "Configuration" shows the main window and "Close Configuration" hides it.
            Menu("Configuration");
            Assert.StartsWith("True ", Window());
            Menu("Close Configuration");
            Assert.StartsWith("False ", Window());
        }

        [Fact]
        public void CancelledPromptShowsAnAlertAndIsLogged()
        {
            string strPrinter = StartTray(1024);
            // Status 1024 opens a modal prompt titled with the printer name, with no alert while
            // it is open.
            Form prompt = WaitDialog();
            Assert.Equal(strPrinter, Ui(() => prompt.Text));
            Assert.Empty(Alerts(strPrinter, 1024));

            // Cancelling the prompt is what brings the alert and the log entry.
            Answer(prompt, "Cancel");
            Assert.True(TestEnv.WaitFor(() => Alerts(strPrinter, 1024).Count == 1));
            Assert.Equal(1, Logged(strPrinter, 1024));
        }

        [Fact]
        public void AlertButtonsShowJobsLogAndDetails()
        {
            // 2 is an error of the model; 4 is not, but its text was kept locally.
            string strPrinter = StartTray();
            // The last argument false keeps the text locally, where the Details box for ID 4 finds
            // it.
            Program.LogEvent(strPrinter, 4, "Lid open", "The cover is up", "Close it", EventLogEntryType.Error, LogItem.LogType.eError, false);
            foreach (int nID in new[] { 2, 4 })
            {
                // Calling ShowDesktopMessage directly makes the alerts without any spooled job.
                _tray.ShowDesktopMessage(new PrinterEventArgs(strPrinter, PrinterEventArgs.EventType.eDeviceError, EventLogEntryType.Error, 1, "user", nID), "text");
            }

            Click(Alerts(strPrinter, 2)[0], "Active Jobs");
            // Each button shows the window on its own tab, with the alert's printer focused.
            Assert.Equal("True Active Jobs " + strPrinter, Window());
            Click(Alerts(strPrinter, 2)[0], "System Log");
            Assert.Equal("True System Log " + strPrinter, Window());

            Click(Alerts(strPrinter, 2)[0], "Details");
            // For ID 2 the Details box is titled with the printer name.
            Form box = WaitDialog();
            Assert.Equal(strPrinter, Ui(() => box.Text));
            Answer(box, "OK");

            Click(Alerts(strPrinter, 4)[0], "Details");
            // For ID 4, Details opens a LogItemForm filled from the text kept locally.
            LogItemForm item = (LogItemForm)WaitDialog();
            Assert.Equal(new[] { strPrinter, "Lid open", "The cover is up", "Close it" },
                         Ui(() => new[] { item.PrinterName, item.Description, item.Cause, item.Resolution }));
            Answer(item, "OK");
        }

        [Fact]
        public void DoubleClickAfterAnErrorStopsTheFlashAndShowsTheSystemLog()
        {
            StartTray(2);
            System.Timers.Timer iconTimer = (System.Timers.Timer)Field("_iconTimer");
            // Status 2 starts the icon timer once its error is handled.
            Assert.True(TestEnv.WaitFor(() => iconTimer.Enabled));

            // The double click stops the flash and opens the System Log tab, with no printer
            // focused.
            Raise(Field("_notifyIcon"), "OnDoubleClick");
            Assert.False(iconTimer.Enabled);
            Assert.Equal("True System Log ", Window());
        }
    }
}
