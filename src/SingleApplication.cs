using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace SingleInstance
{
    /// <summary>
    /// Runs the application context only in the one instance that holds the lock on a file named
    /// after the program in the temp folder.
    /// </summary>
    public static class SingleApplication
    {
        /// <summary>
        /// Set for an instance that this program launched itself: it waits for the old instance to
        /// exit instead of leaving.
        /// </summary>
        public static bool bLaunchInternal = false;

        private const int LAUNCH_INTERNAL_WAIT = 10000;

        /// ---------------------------------------------------------------------
        /// <summary>
        /// Runs the context's message loop while holding the lock; returns at once when another
        /// instance holds it.
        /// </summary>
        public static void Run(ApplicationContext context)
        {
            FileStream lockFile = AcquireLock();
            if (lockFile == null)
            {
                return;
            }

            try
            {
                Application.Run(context);
            }
            finally
            {
                lockFile.Close();
            }
        }

        /// ---------------------------------------------------------------------
        /// <summary>
        /// The locked file, or null when another instance holds it past the wait.
        /// </summary>
        private static FileStream AcquireLock()
        {
            string strFile = Path.Combine(Path.GetTempPath(), Assembly.GetExecutingAssembly().GetName().Name + ".lock");
            int nWait = bLaunchInternal ? LAUNCH_INTERNAL_WAIT : 0;
            while (true)
            {
                FileStream lockFile = null;
                try
                {
                    lockFile = new FileStream(strFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                    lockFile.Lock(0, 1);
                    return lockFile;
                }
                catch (IOException)
                {
                    if (lockFile != null)
                    {
                        lockFile.Close();
                    }
                }

                if (nWait <= 0)
                {
                    return null;
                }
                nWait -= 100;
                Thread.Sleep(100);
            }
        }
    }
}
