using System;
using System.Collections.Generic;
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
        private readonly ModelExtender _modelExtender = new ModelExtender();
        private readonly List<PrinterEventArgs> _events = new List<PrinterEventArgs>();
        private readonly List<PrinterManager> _managers = new List<PrinterManager>();

        public PrinterTests()
        {
            TestEnv.Init();
            AppConfig config = AppConfig.GetConfig(false);
            config.SetOption("queryInterval", "100");
            config.SetOption("queryTimeout", "1");
            AppConfig.SetConfig(config);
        }

        public void Dispose()
        {
            _managers.ForEach(x => x.Dispose());
        }

        [Fact]
        public void EnumPrinterInstancesListsThePrintersOfThatDriver()
        {
            string strPrinter = TestEnv.NewPrinterName("Enum");
            string strOther = TestEnv.NewPrinterName("Enum");
            TestEnv.AddPrinter(strPrinter);
            TestEnv.AddPrinter(strOther, "Other Driver");

            Assert.True(PrinterManager.EnumPrinterInstances(TestEnv.Driver).Contains(strPrinter));
            Assert.False(PrinterManager.EnumPrinterInstances(TestEnv.Driver).Contains(strOther));
            Assert.True(PrinterManager.EnumPrinterInstances("Other Driver").Contains(strOther));
            Assert.False(PrinterManager.EnumPrinterInstances("Other Driver").Contains(strPrinter));
        }

        [Fact]
        public void PrintersAddedAndRemovedStartAndEndTheirMonitors()
        {
            string strFirst = AddPrinter();
            PrinterManager printerManager = Start();
            Assert.True(Monitored(printerManager).Contains(strFirst));

            string strAdded = AddPrinter();
            string strOther = TestEnv.NewPrinterName("Other");
            TestEnv.AddPrinter(strOther, "Other Driver");
            Assert.True(TestEnv.WaitFor(() => Has(x => x.PrinterEvent == EventType.eAddPrinter && x.PrinterName == strOther) &&
                                              Has(x => x.PrinterEvent == EventType.eAddPrinter && x.PrinterName == strAdded && x.DriverName == TestEnv.Driver)));
            Assert.True(Monitored(printerManager).Contains(strAdded));
            Assert.False(Monitored(printerManager).Contains(strOther));

            TestEnv.RemovePrinter(strFirst);
            Assert.True(TestEnv.WaitFor(() => Has(x => x.PrinterEvent == EventType.eDeletePrinter && x.PrinterName == strFirst)));
            Assert.False(Monitored(printerManager).Contains(strFirst));
        }

        [Fact]
        public void SpooledJobIsPolledUntilItsFileIsGone()
        {
            string strPrinter = AddPrinter();
            Start();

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
            TestEnv.WriteJob(strPrinter, 1, "ann", "card.doc", 16);
            Assert.True(TestEnv.WaitFor(() => Count(strPrinter, EventType.eJobStatus, 16) > 0));

            // A Warning: one event however many polls see it; DeviceError(printer) counts Errors only.
            TestEnv.WriteJob(strPrinter, 1, "ann", "card.doc", 16 | 64);
            Assert.True(TestEnv.WaitFor(() => Count(strPrinter, EventType.eDeviceError, 64) > 0));
            int nStatus = Count(strPrinter, EventType.eJobStatus, 16);
            Assert.True(TestEnv.WaitFor(() => Count(strPrinter, EventType.eJobStatus, 16) > nStatus + 3));
            Assert.Equal(1, Count(strPrinter, EventType.eDeviceError, 64));
            Assert.True(Has(x => x.DeviceID == 64 && x.LogLevel == System.Diagnostics.EventLogEntryType.Warning));
            Assert.True(jobManager.DeviceError(strPrinter, 64));
            Assert.False(jobManager.DeviceError(strPrinter));
            Assert.Equal(1, jobManager.GetEventCount());

            // An Error, and a UserPrompt that comes as ePromptUser.
            TestEnv.WriteJob(strPrinter, 1, "ann", "card.doc", 16 | 64 | 2 | 1024);
            Assert.True(TestEnv.WaitFor(() => Count(strPrinter, EventType.ePromptUser, 1024) == 1 && Count(strPrinter, EventType.eDeviceError, 2) == 1));
            Assert.True(Has(x => x.DeviceID == 2 && x.LogLevel == System.Diagnostics.EventLogEntryType.Error));
            Assert.True(jobManager.DeviceError(strPrinter));
            Assert.Equal(3, jobManager.GetEventCount());

            TestEnv.WriteJob(strPrinter, 1, "ann", "card.doc", 16);
            Assert.True(TestEnv.WaitFor(() => !jobManager.DeviceError(strPrinter, 64)));
            Assert.Equal(0, jobManager.GetEventCount());
            TestEnv.RemoveJob(strPrinter, 1);
        }

        [Fact]
        public void PrinterWithEveryOptionOffIsNotPolled()
        {
            string strOff = AddPrinter();
            string strOn = AddPrinter();
            _modelExtender.SetPrinterOptions(strOff, new PrinterOptionGrid());
            Start();

            TestEnv.WriteJob(strOff, 1, "ann", "card.doc", 16);
            TestEnv.WriteJob(strOn, 1, "ann", "card.doc", 16);
            Assert.True(TestEnv.WaitFor(() => Count(strOn, EventType.eJobStatus, 16) > 3));
            Assert.False(Has(x => x.PrinterName == strOff));
            TestEnv.RemoveJob(strOff, 1);
            TestEnv.RemoveJob(strOn, 1);
        }

        [Fact]
        public void TextsOfKnownAndUnknownIDs()
        {
            string strPrinter = AddPrinter();
            string strOther = TestEnv.NewPrinterName("Other");
            TestEnv.AddPrinter(strOther, "Other Driver");
            string strDesc, strCause, strResolve;

            Assert.True(_modelExtender.GetErrorString(strPrinter, 64, out strDesc, out strCause, out strResolve));
            Assert.Equal(new[] { "Out of cards", "The input hopper is empty", "Load cards" }, new[] { strDesc, strCause, strResolve });
            Assert.True(_modelExtender.GetStatusString(strPrinter, 16, out strDesc));
            Assert.Equal("Printing", strDesc);

            Assert.False(_modelExtender.GetErrorString(strPrinter, 16, out strDesc, out strCause, out strResolve));
            Assert.Equal("", strDesc + strCause + strResolve);
            Assert.False(_modelExtender.GetStatusString(strPrinter, 64, out strDesc));
            Assert.Equal("", strDesc);
            Assert.False(_modelExtender.GetErrorString(strOther, 64, out strDesc, out strCause, out strResolve));
        }

        [Fact]
        public void SavedOptionsComeBackAfterAReload()
        {
            string strPrinter = AddPrinter();
            Assert.True(_modelExtender.GetPrinterOptions(strPrinter).LogWarning);

            _modelExtender.SetPrinterOptions(strPrinter, new PrinterOptionGrid { LogError = true, AlertPassword = true });
            AppConfig.GetConfig(true);

            PrinterOptionGrid options = _modelExtender.GetPrinterOptions(strPrinter);
            Assert.Equal(new[] { true, false, false, false, false, false, false, true },
                         new[] { options.LogError, options.LogWarning, options.LogInformation, options.LogPrintJobs,
                                 options.AlertError, options.AlertWarning, options.AlertInformation, options.AlertPassword });
            Assert.True(_modelExtender.GetPrinterOptions(AddPrinter()).AlertError);
        }

        private string AddPrinter()
        {
            string strPrinter = TestEnv.NewPrinterName("Card");
            TestEnv.AddPrinter(strPrinter);
            return strPrinter;
        }

        private PrinterManager Start()
        {
            PrinterManager printerManager = new PrinterManager(_modelExtender);
            _managers.Add(printerManager);
            Assert.True(printerManager.Initialize());
            printerManager.OnPrinterManagerEvent += Record;
            printerManager.PrintJobManager.OnJobManagerEvent += Record;
            return printerManager;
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
        private static List<string> Monitored(PrinterManager printerManager)
        {
            object list = typeof(JobManager).GetField("_queryPrinterList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(printerManager.PrintJobManager);
            lock (list)
            {
                return ((List<PrinterEventMonitor>)list).Select(x => x.PrinterName).ToList();
            }
        }
    }
}
