using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorviRix.Tests
{
    /// <summary>
    /// One folder per test run holding the event log, the settings and the spool folder, set up
    /// before the program's classes are first touched; the event source is made as Main makes it.
    /// </summary>
    public static class TestEnv
    {
        public const string Driver = "NorviRix CX30 Card Printer";
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "NorviRix.Tests." + Process.GetCurrentProcess().Id);
        public static readonly string EventLogDir = Path.Combine(Root, "eventlog");
        public static readonly string SpoolerDir = Path.Combine(Root, "spooler");
        private static int _nPrinter;

        static TestEnv()
        {
            Directory.CreateDirectory(SpoolerDir);
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + EventLogDir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("SPOOLER_DIR", SpoolerDir);

            string strSource = "NorviRix:Printer Event";
            if (!EventLog.SourceExists(strSource))
            {
                EventLog.CreateEventSource(strSource, "NorviRix");
            }
            EventLog eventLog = (EventLog)typeof(Program).GetField("_eventLog", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            eventLog.Source = strSource;
        }

        /// <summary>
        /// Sets the environment up; each test class calls it first.
        /// </summary>
        public static void Init()
        {
        }

        /// <summary>
        /// A new printer name, unique in this run.
        /// </summary>
        public static string NewPrinterName(string prefix)
        {
            return prefix + Interlocked.Increment(ref _nPrinter);
        }

        /// <summary>
        /// Installs a printer with the driver in the stand-in spooler.
        /// </summary>
        public static void AddPrinter(string printerName, string driverName = Driver)
        {
            Directory.CreateDirectory(Path.Combine(SpoolerDir, printerName, "jobs"));
            File.WriteAllText(Path.Combine(SpoolerDir, printerName, "driver"), driverName + "\n");
        }

        public static void RemovePrinter(string printerName)
        {
            Directory.Delete(Path.Combine(SpoolerDir, printerName), true);
        }

        /// <summary>
        /// Spools a job, or rewrites its status.
        /// </summary>
        public static void WriteJob(string printerName, int jobId, string user, string document, int status)
        {
            File.WriteAllText(Path.Combine(SpoolerDir, printerName, "jobs", jobId.ToString()),
                              user + "\n" + document + "\n" + status + "\n");
        }

        public static void RemoveJob(string printerName, int jobId)
        {
            File.Delete(Path.Combine(SpoolerDir, printerName, "jobs", jobId.ToString()));
        }

        /// <summary>
        /// Polls the condition until it holds or the time runs out; returns its last value.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int timeout = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeout)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
