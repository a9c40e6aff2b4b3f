/*
 * Checks Program's event log calls, the saved settings and DeviceState inside this process, then
 * starts the built program twice under mono. The mono run checks that only one copy stays running
 * and that this copy logs the event of a spooled job. Each test takes new printer names from
 * TestEnv, so entries that other tests leave in the shared log fall outside its filters. The
 * settings test points XDG_CONFIG_HOME at a new folder and restores it in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace NorviRix.Tests
{
    /// <summary>
    /// The event log hub, the settings and the device state that the jobs rest on.
    /// </summary>
    public class ProgramTests
    {
        public ProgramTests()
        {
            // Calling the empty Init makes TestEnv's static constructor run. That constructor
            // points the event log, the settings and the spooler at the run's folder before any
            // Program member is used.
            TestEnv.Init();
        }

        [Fact]
        public void SystemEventComesBackUnderItsOwnPrinterOnly()
        {
            // Each run gets a unique name, so events from other tests in the shared log never
            // match this filter.
            string strPrinter = TestEnv.NewPrinterName("Log");
            Program.LogEvent(strPrinter, 64, "Out of cards", "Hopper empty", "Load cards", EventLogEntryType.Warning, LogItem.LogType.eError, true);
            // The second printer's name is this printer's name plus a character, so the Single
            // below shows that the filter matches the whole name, not a prefix.
            Program.LogEvent(strPrinter + "0", 2, "Card jam", "Stuck", "Open", EventLogEntryType.Error, LogItem.LogType.eError, true);

            LogItem item = Assert.Single(Program.GetSystemEvents(strPrinter));
            Assert.Equal(strPrinter, item.PrinterName);
            Assert.Equal(EventLogEntryType.Warning, item.Level);
            Assert.Equal(LogItem.LogType.eError, item.Category);
            Assert.Equal(64, item.DeviceID);
            // The fields are trimmed because they come back with spaces around them, as the
            // network printer's " Card jam " below shows.
            Assert.Equal(new[] { "Out of cards", "Hopper empty", "Load cards" },
                         new[] { item.Description.Trim(), item.Cause.Trim(), item.Resolution.Trim() });
            // An event sent to the system log (last argument true) is not also kept locally for
            // this printer.
            Assert.Null(Program.GetLocalEvent(strPrinter, 64));

            // A network printer's name keeps its backslashes.
            Program.LogEvent(@"\\srv\" + strPrinter, 2, "Card jam", "Stuck", "Open", EventLogEntryType.Error, LogItem.LogType.eError, true);
            Assert.Equal(" Card jam ", Assert.Single(Program.GetSystemEvents(@"\\srv\" + strPrinter)).Description);
        }

        [Fact]
        public void EventNotForTheSystemLogIsKeptLocally()
        {
            string strPrinter = TestEnv.NewPrinterName("Local");
            Program.LogEvent(strPrinter, 1024, "Insert the card", "Manual feed", "Press OK", EventLogEntryType.Information, LogItem.LogType.ePromptUser, false);

            // With false as the last argument, the event is kept only locally, under its printer
            // and ID.
            LogItem item = Program.GetLocalEvent(strPrinter, 1024);
            Assert.Equal("Insert the card", item.Description);
            Assert.Equal(LogItem.LogType.ePromptUser, item.Category);
            Assert.Empty(Program.GetSystemEvents(strPrinter));
        }

        [Fact]
        public void ExportedLogReadsBackAndClearEmptiesIt()
        {
            string strPrinter = TestEnv.NewPrinterName("Export");
            Program.LogEvent(strPrinter, 2, "Card jam", "Stuck", "Open the cover", EventLogEntryType.Error, LogItem.LogType.eError, true);
            Program.LogEvent(strPrinter, 1024, "Insert the card", "Manual feed", "Press OK", EventLogEntryType.Information, LogItem.LogType.ePromptUser, true);
            Program.LogEvent(@"\\srv\" + strPrinter, 32, "Printer offline", "No answer", "Check the cable", EventLogEntryType.Error, LogItem.LogType.eError, true);
            // The file name comes from the unique printer name, so it does not exist before the
            // first export.
            string strFile = Path.Combine(TestEnv.Root, strPrinter + ".evtx");

            // "*" exports every entry, so it is compared with GetSystemEvents(""), which the test
            // takes to list the whole log.
            Program.WriteSystemEventsToFile(strFile, "*");
            var written = Program.GetSystemEvents("");
            var read = Program.ReadSystemEventsFromFile(strFile);

            Assert.Equal(written.Select(x => x.PrinterName + x.Level + x.DeviceID + x.Description + x.Cause + x.Resolution),
                         read.Select(x => x.PrinterName + x.Level + x.DeviceID + x.Description + x.Cause + x.Resolution));
            // Only the two plain-named entries match; the \\srv entry keeps its own full name
            // through the file.
            Assert.Equal(2, read.Count(x => x.PrinterName == strPrinter));
            Assert.Equal(" Printer offline ", Assert.Single(read, x => x.PrinterName == @"\\srv\" + strPrinter).Description);

            // A second export refuses the file that exists, and leaves it as it was.
            Program.LogEvent(strPrinter, 64, "Out of cards", "", "", EventLogEntryType.Warning, LogItem.LogType.eError, true);
            // The log now holds one more entry than the file, so an equal count read back shows
            // that the file was not rewritten.
            Program.WriteSystemEventsToFile(strFile, "*");
            Assert.Equal(read.Count, Program.ReadSystemEventsFromFile(strFile).Count);

            Program.ClearSystemEventLog();
            Assert.Empty(Program.GetSystemEvents(""));
        }

        [Fact]
        public void SettingsStartAtTheirDefaultsAndSurviveAReload()
        {
            string strHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // A new folder per run means no settings file exists yet, so GetConfig has to fall
            // back to its defaults.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(TestEnv.Root, "settings-" + Guid.NewGuid()));
            try
            {
                AppConfig config = AppConfig.GetConfig(true);
                // The options come back as strings, for example "90" for opacity and "1000" for
                // the query interval.
                Assert.Equal(new[] { "True", "True", "False", "90", "10", "1000", "60", "False" },
                             new[] { "alertMsgEnable", "alertFlashIcon", "alertAudible", "alertMsgOpacity", "alertMsgDuration",
                                     "queryInterval", "queryTimeout", "launchOnStartup" }.Select(config.GetOption));

                config.SetOption("alertAudible", "True");
                AppConfig.SetConfig(config);
                // Reading with true after SetConfig gets the value back from the saved file, not
                // only from memory.
                Assert.Equal("True", AppConfig.GetConfig(true).GetOption("alertAudible"));
                Assert.Equal("90", AppConfig.GetConfig(false).GetOption("alertMsgOpacity"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", strHome);
                // Reloads from the restored folder, so later tests don't keep this test's
                // settings.
                AppConfig.GetConfig(true);
            }
        }

        [Fact]
        public void DeviceStateReportsAnErrorOnceAndAGoneJobAsRemoved()
        {
            DeviceState deviceState = new DeviceState();
            JobParam job1 = new JobParam(1, "ann", 0, "a.doc", ModelExtenderPlugin.ResponseType.Success);
            JobParam job2 = new JobParam(2, "bob", 0, "b.doc", ModelExtenderPlugin.ResponseType.Success);
            ErrorParam jam = new ErrorParam(1, "ann", 2, "Card jam", ModelExtenderPlugin.ResponseType.Error);

            // The first pass records both jobs; the jam belongs to job 1.
            deviceState.UpdateJobStatus(new[] { job1, job2 }.ToList());
            deviceState.UpdatePrintError(new[] { jam }.ToList());
            Assert.Equal(new[] { jam }, deviceState.ErrorList);

            // Job 1 is gone from this pass, and job 2 is still present with another status.
            deviceState.UpdateJobStatus(new[] { new JobParam(2, "bob", 16, "b.doc", ModelExtenderPlugin.ResponseType.Success) }.ToList());
            // The same error arrives again. It is reported once already, so ErrorList comes back
            // empty.
            deviceState.UpdatePrintError(new[] { new ErrorParam(1, "ann", 2, "Card jam", ModelExtenderPlugin.ResponseType.Error) }.ToList());
            Assert.Empty(deviceState.ErrorList);
            // Job 1 is missing from the new list, so it is listed for removal.
            Assert.Equal(new[] { job1 }, deviceState.JobRemoveList);
        }
    }

    /// <summary>
    /// The program as a user starts it: mono NorviRix.exe, twice.
    /// </summary>
    public class StartTests
    {
        public StartTests()
        {
            TestEnv.Init();
        }

        [Fact]
        public void ProgramStartsOnceAndMonitorsThePrintersOfItsModels()
        {
            string strPrinter = TestEnv.NewPrinterName("Start");
            // The printer gets the default driver, which is the model the program monitors.
            TestEnv.AddPrinter(strPrinter);
            Process first = StartProgram();
            try
            {
                // The first copy has to hold the lock before the second one starts, or both could
                // race for it.
                Assert.True(TestEnv.WaitFor(LockHeld, 30000));
                Process second = StartProgram();
                // The second copy finds the lock taken and exits on its own within 20 s, while the
                // first keeps running.
                Assert.True(second.WaitForExit(20000));
                Assert.False(first.HasExited);

                // The job file is written as the spooler would write it. The running copy picks up
                // status 64 on its own poll and logs an event that this process can read from the
                // same log folder.
                TestEnv.WriteJob(strPrinter, 1, "ann", "card.doc", 64);
                Assert.True(TestEnv.WaitFor(() => Program.GetSystemEvents(strPrinter).Any(x => x.DeviceID == 64), 20000));
            }
            finally
            {
                // Killing the process releases the lock file for later runs; the printer folder is
                // then removed.
                first.Kill();
                first.WaitForExit();
                TestEnv.RemovePrinter(strPrinter);
            }
        }

        /// <summary>
        /// The child process gets this process's environment variables, so it uses the same log,
        /// settings and spooler folders as the tests.
        /// </summary>
        private static Process StartProgram()
        {
            string strExe = typeof(Program).Assembly.Location;
            return Process.Start(new ProcessStartInfo("mono", "\"" + strExe + "\"")
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(strExe)
            });
        }

        /// <summary>
        /// True while another process holds the program's single-instance lock.
        /// </summary>
        private static bool LockHeld()
        {
            // FileShare.ReadWrite lets this open succeed while the program holds the file open.
            using (FileStream lockFile = new FileStream(Path.Combine(Path.GetTempPath(), "NorviRix.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                try
                {
                    // Locking byte 0 fails with IOException while another process holds that byte.
                    // A lock taken here is released at once, so the check never blocks the
                    // program.
                    lockFile.Lock(0, 1);
                    lockFile.Unlock(0, 1);
                    return false;
                }
                catch (IOException)
                {
                    return true;
                }
            }
        }
    }
}
