/*
 * Checks printer discovery, job polling, device error tracking and the texts and options of each
 * model against the test spooler that TestEnv writes to. The constructor saves a short query
 * interval and timeout before Start ever builds a PrinterManager. Start subscribes Record to both
 * the manager's and the job manager's events, so every event lands in one locked list. The asserts
 * poll that list through Has and Count. Monitored reads, by reflection, the printers the
 * JobManager polls, and Dispose removes every printer the test added.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;
using EventType = NorviRix.PrinterEventArgs.EventType;

namespace NorviRix.Tests
{
    /// <summary>
    /// PrinterManager, JobManager and ModelExtender over the stand-in spooler.
    /// </summary>
    public class PrinterTests : IDisposable
    {
        /// <summary>
        /// A driver that has no model in ELBETO.xml, so its printers are not monitored and have no
        /// error texts.
        /// </summary>
        private const string OtherDriver = "Other Driver";
        private readonly ModelExtender _modelExtender = new ModelExtender();
        /// <summary>
        /// Filled from the threads that raise the events while the test thread reads it, so every
        /// use takes its lock.
        /// </summary>
        private readonly List<PrinterEventArgs> _events = new List<PrinterEventArgs>();
        /// <summary>
        /// Every printer this test added, so that Dispose can remove it.
        /// </summary>
        private readonly List<string> _printers = new List<string>();
        private PrinterManager _printerManager;

        public PrinterTests()
        {
            TestEnv.Init();
            AppConfig config = AppConfig.GetConfig(false);
            // Set and saved here, ahead of any PrinterManager that Start makes.
            config.SetOption("queryInterval", "100");
            config.SetOption("queryTimeout", "1");
            AppConfig.SetConfig(config);
        }

        /// <summary>
        /// A printer the test already removed, as strFirst in
        /// PrintersAddedAndRemovedStartAndEndTheirMonitors, has no spooler folder left and is
        /// skipped. _printerManager stays null in tests that never call Start, hence ?.
        /// </summary>
        public void Dispose()
        {
            _printerManager?.Dispose();
            // Each printer left behind would be monitored by the tests that follow.
            _printers.Where(x => Directory.Exists(Path.Combine(TestEnv.SpoolerDir, x))).ToList().ForEach(TestEnv.RemovePrinter);
        }

        [Fact]
        public void EnumPrinterInstancesListsThePrintersOfThatDriver()
        {
            string strPrinter = AddPrinter();
            string strOther = AddPrinter(OtherDriver);

            Assert.True(PrinterManager.EnumPrinterInstances(TestEnv.Driver).Contains(strPrinter));
            Assert.False(PrinterManager.EnumPrinterInstances(TestEnv.Driver).Contains(strOther));
            Assert.True(PrinterManager.EnumPrinterInstances(OtherDriver).Contains(strOther));
        }

        [Fact]
        public void PrintersAddedAndRemovedStartAndEndTheirMonitors()
        {
            // strFirst exists before Start and is found by Initialize; strAdded and strOther are
            // added afterwards and come through eAddPrinter.
            string strFirst = AddPrinter();
            Start();
            Assert.True(Monitored().Contains(strFirst));

            // Only a printer of a model in ELBETO.xml is monitored.
            string strAdded = AddPrinter();
            string strOther = AddPrinter(OtherDriver);
            // strOther also raises eAddPrinter (with DeviceID 0) yet is left unmonitored; waiting
            // for both adds means the manager has handled both before Monitored is read.
            Assert.True(TestEnv.WaitFor(() => Has(x => x.PrinterEvent == EventType.eAddPrinter && x.PrinterName == strAdded && x.DriverName == TestEnv.Driver) &&
                                              Count(strOther, EventType.eAddPrinter, 0) == 1));
            Assert.True(Monitored().Contains(strAdded));
            Assert.False(Monitored().Contains(strOther));

            TestEnv.RemovePrinter(strFirst);
            Assert.True(TestEnv.WaitFor(() => Count(strFirst, EventType.eDeletePrinter, 0) == 1));
            Assert.False(Monitored().Contains(strFirst));
        }

        [Fact]
        public void SpooledJobIsPolledUntilItsFileIsGone()
        {
            string strPrinter = AddPrinter();
            Start();

            // Status 16 comes back as the DeviceID of an eJobStatus event; once the job file is
            // gone, an eDeleteJob for job 3 follows.
            TestEnv.WriteJob(strPrinter, 3, "ann", "card.doc", 16);
            Assert.True(TestEnv.WaitFor(() => Has(x => x.PrinterName == strPrinter && x.PrinterEvent == EventType.eJobStatus &&
                                                       x.JobNumber == 3 && x.UserID == "ann" && x.DeviceID == 16)));
            TestEnv.RemoveJob(strPrinter, 3);
            Assert.True(TestEnv.WaitFor(() => Has(x => x.PrinterName == strPrinter && x.PrinterEvent == EventType.eDeleteJob && x.JobNumber == 3)));
        }

        [Fact]
        public void DeviceErrorIsReportedOnceAndSeenUntilItClears()
        {
            string strPrinter = AddPrinter();
            JobManager jobManager = Start().PrintJobManager;

            // A Warning: one event however many polls see it; the job's status is without its bit.
            TestEnv.WriteJob(strPrinter, 1, "ann", "card.doc", 16 | 64);
            Assert.True(TestEnv.WaitFor(() => Count(strPrinter, EventType.eDeviceError, 64) == 1));
            int nStatus = Count(strPrinter, EventType.eJobStatus, 16);
            // Waits for at least four more status polls after the first error, so that a repeated
            // error event would have had time to appear.
            Assert.True(TestEnv.WaitFor(() => Count(strPrinter, EventType.eJobStatus, 16) > nStatus + 3));
            Assert.Equal(1, Count(strPrinter, EventType.eDeviceError, 64));
            Assert.True(Has(x => x.DeviceID == 64 && x.LogLevel == EventLogEntryType.Warning));
            Assert.True(jobManager.DeviceError(strPrinter, 64));
            // Going by these asserts, the one-argument DeviceError is false while only the Warning
            // bit 64 is set, and true once the Error bit 2 is.
            Assert.False(jobManager.DeviceError(strPrinter));
            Assert.Equal(1, jobManager.GetEventCount());

            // An Error, and a UserPrompt that comes as ePromptUser.
            TestEnv.WriteJob(strPrinter, 1, "ann", "card.doc", 16 | 64 | 2 | 1024);
            // 16 | 64 | 2 | 1024 adds an Error (2) and a UserPrompt (1024); with 64 still active,
            // GetEventCount becomes 3.
            Assert.True(TestEnv.WaitFor(() => Count(strPrinter, EventType.ePromptUser, 1024) == 1 && Count(strPrinter, EventType.eDeviceError, 2) == 1));
            Assert.True(Has(x => x.DeviceID == 2 && x.LogLevel == EventLogEntryType.Error));
            Assert.True(jobManager.DeviceError(strPrinter));
            Assert.Equal(3, jobManager.GetEventCount());

            TestEnv.WriteJob(strPrinter, 1, "ann", "card.doc", 16);
            // With only 16 left, every error clears and the count falls to 0.
            Assert.True(TestEnv.WaitFor(() => !jobManager.DeviceError(strPrinter, 64)));
            Assert.Equal(0, jobManager.GetEventCount());
        }

        [Fact]
        public void PrinterWithEveryOptionOffIsNotPolled()
        {
            string strOff = AddPrinter();
            string strOn = AddPrinter();
            // A new PrinterOptionGrid has every option off. A printer with nothing saved instead
            // starts with LogWarning on, as the last assert of SavedOptionsComeBackAfterAReload
            // shows.
            _modelExtender.SetPrinterOptions(strOff, new PrinterOptionGrid());
            Start();

            TestEnv.WriteJob(strOff, 1, "ann", "card.doc", 16);
            TestEnv.WriteJob(strOn, 1, "ann", "card.doc", 16);
            // More than three polls of strOn give strOff the same time, and in that time strOff
            // must have raised no event at all.
            Assert.True(TestEnv.WaitFor(() => Count(strOn, EventType.eJobStatus, 16) > 3));
            Assert.False(Has(x => x.PrinterName == strOff));
        }

        [Fact]
        public void TextsOfKnownAndUnknownIDs()
        {
            string strPrinter = AddPrinter();
            string strDesc, strCause, strResolve;

            // 64 is an error ID with three texts and 16 a status ID. Each is found only in its own
            // table, and a miss returns false with the out strings set to "".
            Assert.True(_modelExtender.GetErrorString(strPrinter, 64, out strDesc, out strCause, out strResolve));
            Assert.Equal(new[] { "Out of cards", "The input hopper is empty", "Load cards" }, new[] { strDesc, strCause, strResolve });
            Assert.True(_modelExtender.GetStatusString(strPrinter, 16, out strDesc));
            Assert.Equal("Printing", strDesc);

            Assert.False(_modelExtender.GetErrorString(strPrinter, 16, out strDesc, out strCause, out strResolve));
            Assert.Equal("", strDesc + strCause + strResolve);
            Assert.False(_modelExtender.GetStatusString(strPrinter, 64, out strDesc));
            Assert.Equal("", strDesc);
            // A printer of OtherDriver has no texts, not even for 64.
            Assert.False(_modelExtender.GetErrorString(AddPrinter(OtherDriver), 64, out strDesc, out strCause, out strResolve));
        }

        [Fact]
        public void SavedOptionsComeBackAfterAReload()
        {
            string strPrinter = AddPrinter();
            _modelExtender.SetPrinterOptions(strPrinter, new PrinterOptionGrid { LogError = true, AlertPassword = true });
            // The configuration is reloaded, so the values are read back from what was saved.
            AppConfig.GetConfig(true);

            PrinterOptionGrid options = _modelExtender.GetPrinterOptions(strPrinter);
            // Only LogError and AlertPassword were set; the other six are false, in the order the
            // array lists them.
            Assert.Equal(new[] { true, false, false, false, false, false, false, true },
                         new[] { options.LogError, options.LogWarning, options.LogInformation, options.LogPrintJobs,
                                 options.AlertError, options.AlertWarning, options.AlertInformation, options.AlertPassword });
            Assert.True(_modelExtender.GetPrinterOptions(AddPrinter()).LogWarning);
        }

        /// <summary>
        /// TestEnv.Driver can be a default argument only because it is a constant.
        /// </summary>
        private string AddPrinter(string strDriver = TestEnv.Driver)
        {
            string strPrinter = TestEnv.NewPrinterName("Card");
            TestEnv.AddPrinter(strPrinter, strDriver);
            _printers.Add(strPrinter);
            return strPrinter;
        }

        /// <summary>
        /// The handlers are attached after Initialize, so events raised before that are not
        /// recorded.
        /// </summary>
        private PrinterManager Start()
        {
            _printerManager = new PrinterManager(_modelExtender);
            Assert.True(_printerManager.Initialize());
            _printerManager.OnPrinterManagerEvent += Record;
            _printerManager.PrintJobManager.OnJobManagerEvent += Record;
            return _printerManager;
        }

        private void Record(object sender, PrinterEventArgs e)
        {
            lock (_events)
            {
                _events.Add(e);
            }
        }

        private bool Has(Func<PrinterEventArgs, bool> match)
        {
            lock (_events)
            {
                return _events.Any(match);
            }
        }

        /// <summary>
        /// Add and delete printer events are matched with nDeviceID 0, the DeviceID they are
        /// expected to carry.
        /// </summary>
        private int Count(string strPrinter, EventType eType, int nDeviceID)
        {
            lock (_events)
            {
                return _events.Count(x => x.PrinterName == strPrinter && x.PrinterEvent == eType && x.DeviceID == nDeviceID);
            }
        }

        /// <summary>
        /// The printers whose jobs the JobManager monitors.
        /// </summary>
        private List<string> Monitored()
        {
            // Reads the JobManager's private _queryPrinterList; a rename leaves GetField returning
            // null, and this throws. It needs Start to have run first.
            FieldInfo field = typeof(JobManager).GetField("_queryPrinterList", BindingFlags.NonPublic | BindingFlags.Instance);
            return ((List<PrinterEventMonitor>)field.GetValue(_printerManager.PrintJobManager)).Select(x => x.PrinterName).ToList();
        }
    }
}
