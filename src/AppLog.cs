using System;
using System.IO;

namespace NorviRix
{
    /// <summary>
    /// The application's own log: timestamped lines in NorviRix/NorviRix.log under the user's
    /// application-data folder, echoed to the console. Logging never throws.
    /// </summary>
    public static class AppLog
    {
        private static readonly object _lock = new object();

        public static void Info(string format, params object[] args)
        {
            Write("Info", format, args);
        }

        public static void Warning(string format, params object[] args)
        {
            Write("Warning", format, args);
        }

        public static void Error(string format, params object[] args)
        {
            Write("Error", format, args);
        }

        /// ---------------------------------------------------------------------
        /// <summary>
        /// Formats one line and appends it to the log file and the console.
        /// </summary>
        private static void Write(string level, string format, object[] args)
        {
            try
            {
                string strText = (args.Length > 0) ? string.Format(format, args) : format;
                string strLine = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, strText);
                Console.WriteLine(strLine);

                string strFolder = AppConfig.ConfigFolder;
                lock (_lock)
                {
                    Directory.CreateDirectory(strFolder);
                    File.AppendAllText(Path.Combine(strFolder, "NorviRix.log"), strLine + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // A log line that cannot be written is dropped.
            }
        }
    }
}
