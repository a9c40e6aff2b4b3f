/*
 * Watches the Windows spooler and raises OnEvent with a PrinterEventArgs for each change it
 * recognises. Start opens either a named printer, to watch job adds and deletes, or, given an
 * empty name, the local print server, to watch printer adds and deletes with names requested
 * through an unmanaged options block. The notification handle is placed inside a ManualResetEvent
 * so a one-shot thread-pool wait fires PrinterNotifyCallback, which reads the change, raises the
 * event, frees the spooler's data and registers the next wait. Stop closes the handles and polls
 * _activeThread, which it shares with the callback under _threadLock.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using System.Collections.Generic;

namespace NorviRix
{
    public delegate void ChangePrinterEvent(object sender, PrinterEventArgs args);

    public class PrinterEventMonitor
    {
        #region Printer Notification Structures
        /// <summary>
        /// Values match the spooler's notify type codes; the callback keeps only items whose Type
        /// is PRINTER_NOTIFY_TYPE.
        /// </summary>
        public enum PRINTERNOTIFICATIONTYPES
        {
            PRINTER_NOTIFY_TYPE = 0,
            JOB_NOTIFY_TYPE = 1,
        }

        public enum PRINTERJOBNOTIFICATIONTYPES
        {
            JOB_NOTIFY_FIELD_PRINTER_NAME,
            JOB_NOTIFY_FIELD_MACHINE_NAME,
            JOB_NOTIFY_FIELD_PORT_NAME,
            JOB_NOTIFY_FIELD_USER_NAME,
            JOB_NOTIFY_FIELD_NOTIFY_NAME,
            JOB_NOTIFY_FIELD_DATATYPE,
            JOB_NOTIFY_FIELD_PRINT_PROCESSOR,
            JOB_NOTIFY_FIELD_PARAMETERS,
            JOB_NOTIFY_FIELD_DRIVER_NAME,
            JOB_NOTIFY_FIELD_DEVMODE,
            JOB_NOTIFY_FIELD_STATUS,
            JOB_NOTIFY_FIELD_STATUS_STRING,
            JOB_NOTIFY_FIELD_SECURITY_DESCRIPTOR,
            JOB_NOTIFY_FIELD_DOCUMENT,
            JOB_NOTIFY_FIELD_PRIORITY,
            JOB_NOTIFY_FIELD_POSITION,
            JOB_NOTIFY_FIELD_SUBMITTED,
            JOB_NOTIFY_FIELD_START_TIME,
            JOB_NOTIFY_FIELD_UNTIL_TIME,
            JOB_NOTIFY_FIELD_TIME,
            JOB_NOTIFY_FIELD_TOTAL_PAGES,
            JOB_NOTIFY_FIELD_PAGES_PRINTED,
            JOB_NOTIFY_FIELD_TOTAL_BYTES,
            JOB_NOTIFY_FIELD_BYTES_PRINTED,
        }

        /// <summary>
        /// Each code is its position counting from 0, so PRINTER_NOTIFY_FIELD_PRINTER_NAME is 1 and
        /// PRINTER_NOTIFY_FIELD_DRIVER_NAME is 4; reordering entries would change the codes sent
        /// and compared.
        /// </summary>
        public enum PRINTERPRINTERNOTIFICATIONTYPES
        {
            PRINTER_NOTIFY_FIELD_SERVER_NAME,
            PRINTER_NOTIFY_FIELD_PRINTER_NAME,
            PRINTER_NOTIFY_FIELD_SHARE_NAME,
            PRINTER_NOTIFY_FIELD_PORT_NAME,
            PRINTER_NOTIFY_FIELD_DRIVER_NAME,
            PRINTER_NOTIFY_FIELD_COMMENT,
            PRINTER_NOTIFY_FIELD_LOCATION,
            PRINTER_NOTIFY_FIELD_DEVMODE,
            PRINTER_NOTIFY_FIELD_SEPFILE,
            PRINTER_NOTIFY_FIELD_PRINT_PROCESSOR,
            PRINTER_NOTIFY_FIELD_PARAMETERS,
            PRINTER_NOTIFY_FIELD_DATATYPE,
            PRINTER_NOTIFY_FIELD_SECURITY_DESCRIPTOR,
            PRINTER_NOTIFY_FIELD_ATTRIBUTES,
            PRINTER_NOTIFY_FIELD_PRIORITY,
            PRINTER_NOTIFY_FIELD_DEFAULT_PRIORITY,
            PRINTER_NOTIFY_FIELD_START_TIME,
            PRINTER_NOTIFY_FIELD_UNTIL_TIME,
            PRINTER_NOTIFY_FIELD_STATUS,
            PRINTER_NOTIFY_FIELD_STATUS_STRING,
            PRINTER_NOTIFY_FIELD_CJOBS,
            PRINTER_NOTIFY_FIELD_AVERAGE_PPM,
            PRINTER_NOTIFY_FIELD_TOTAL_PAGES,
            PRINTER_NOTIFY_FIELD_PAGES_PRINTED,
            PRINTER_NOTIFY_FIELD_TOTAL_BYTES,
            PRINTER_NOTIFY_FIELD_BYTES_PRINTED,
        }

        /// <summary>
        /// Bit flags for the change filter and for the change word
        /// FindNextPrinterChangeNotification returns; each group mask covers every bit of its
        /// group, as PRINTER_CHANGE_JOB covers 0x100 through 0x800.
        /// </summary>
        public class PRINTER_CHANGES
        {
            public const UInt32 PRINTER_CHANGE_ADD_PRINTER = (0x00000001);
            public const UInt32 PRINTER_CHANGE_SET_PRINTER = (0x00000002);
            public const UInt32 PRINTER_CHANGE_DELETE_PRINTER = (0x00000004);
            public const UInt32 PRINTER_CHANGE_FAILED_CONNECTION_PRINTER = (0x00000008);
            public const UInt32 PRINTER_CHANGE_PRINTER = (0x000000FF);

            public const UInt32 PRINTER_CHANGE_ADD_JOB = (0x00000100);
            public const UInt32 PRINTER_CHANGE_SET_JOB = (0x00000200);
            public const UInt32 PRINTER_CHANGE_DELETE_JOB = (0x00000400);
            public const UInt32 PRINTER_CHANGE_WRITE_JOB = (0x00000800);
            public const UInt32 PRINTER_CHANGE_JOB = (0x0000FF00);

            public const UInt32 PRINTER_CHANGE_ADD_FORM = (0x00010000);
            public const UInt32 PRINTER_CHANGE_SET_FORM = (0x00020000);
            public const UInt32 PRINTER_CHANGE_DELETE_FORM = (0x00040000);
            public const UInt32 PRINTER_CHANGE_FORM = (0x00070000);

            public const UInt32 PRINTER_CHANGE_ADD_PORT = (0x00100000);
            public const UInt32 PRINTER_CHANGE_CONFIGURE_PORT = (0x00200000);
            public const UInt32 PRINTER_CHANGE_DELETE_PORT = (0x00400000);
            public const UInt32 PRINTER_CHANGE_PORT = (0x00700000);

            public const UInt32 PRINTER_CHANGE_ADD_PRINT_PROCESSOR = (0x01000000);
            public const UInt32 PRINTER_CHANGE_DELETE_PRINT_PROCESSOR = (0x04000000);
            public const UInt32 PRINTER_CHANGE_PRINT_PROCESSOR = (0x07000000 );

            public const UInt32 PRINTER_CHANGE_ADD_PRINTER_DRIVER = (0x10000000);
            public const UInt32 PRINTER_CHANGE_SET_PRINTER_DRIVER = (0x20000000);
            public const UInt32 PRINTER_CHANGE_DELETE_PRINTER_DRIVER = (0x40000000);
            public const UInt32 PRINTER_CHANGE_PRINTER_DRIVER = (0x70000000);

            public const UInt32 PRINTER_CHANGE_TIMEOUT = (0x80000000);
            public const UInt32 PRINTER_CHANGE_ALL = (0x7777FFFF);
        }
        #endregion

        private const int PRINTER_NOTIFY_OPTIONS_REFRESH = 0x01;

        /// <summary>
        /// ANSI entry point with the name marshalled as LPStr; a null name opens the local print
        /// server, and 0 for pDefault passes no defaults.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Auto, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter, int pDefault);
        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter",   SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        /// <summary>
        /// Returns INVALID_HANDLE_VALUE, -1, on failure, which is what Start tests for rather than
        /// zero.
        /// </summary>
        [DllImport("winspool.drv", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "FindFirstPrinterChangeNotification")]
        private static extern IntPtr FindFirstPrinterChangeNotification(IntPtr hPrinter, int fwFlags, int fwOptions, IntPtr pPrinterNotifyOptions);
        /// <summary>
        /// Reports the fired change bits in pdwChange and, when options were given, hands back a
        /// spooler-allocated info block that FreePrinterNotifyInfo must release.
        /// </summary>
        [DllImport("winspool.drv", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "FindNextPrinterChangeNotification")]
        private static extern bool FindNextPrinterChangeNotification(IntPtr hChangeObject, out int pdwChange, IntPtr pPrinterNotifyOptions, out IntPtr lppPrinterNotifyInfo);
        [DllImport("winspool.drv", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "FindClosePrinterChangeNotification")]
        private static extern bool FindClosePrinterChangeNotification(IntPtr hChangeObject);

        [DllImport("winspool.drv", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "FreePrinterNotifyInfo")]
        private static extern bool FreePrinterNotifyInfo(IntPtr pPrinterNotifyInfo);

        private IntPtr _printerHandle = IntPtr.Zero;
        private IntPtr _changeHandle = IntPtr.Zero;
        /// <summary>
        /// Allocated only in print-server mode by InitNotifyOptions and freed by Stop; zero means
        /// no options are sent.
        /// </summary>
        private IntPtr _pNotifyOptions = IntPtr.Zero;

        /// <summary>
        /// Serves only as a waitable wrapper: Start replaces its SafeWaitHandle with the
        /// notification handle so the thread pool can wait on it.
        /// </summary>
        private ManualResetEvent _mrEvent = new ManualResetEvent (false);
        /// <summary>
        /// Makes Stop's closing of the wrapper exclusive with the callback's closed-check and
        /// re-registration, so no wait is registered on a handle being closed.
        /// </summary>
        private readonly object _threadLock = new object();
        private RegisteredWaitHandle _waitHandle;

        public event ChangePrinterEvent OnEvent;

        public string PrinterName { get; private set; }
        public bool ContinueToMonitor { get; set; }
        public List<ErrorParam> DeviceError { get; set; }

        /// <summary>
        /// True from the first successful registration until the callback chain ends or Stop
        /// cancels a pending wait; Start refuses to run while it is set, and Stop's wait loop polls
        /// it.
        /// </summary>
        bool _activeThread;

        public PrinterEventMonitor()
        {
            DeviceError = new List<ErrorParam>();
        }

        /// <summary>
        /// Opens the printer, creates the notification and registers the first wait; on a failure
        /// after the active check it calls Stop to release whatever was opened and returns false.
        /// strPrinterName must not be null since its Length is read, and an empty name selects
        /// print-server mode.
        /// </summary>
        public virtual bool Start (string strPrinterName)
        {
            bool bRet = true;
            // Named-printer filter: 0x100 | 0x400 = 0x500, a job added or deleted.
            UInt32 uiMonitorFilter = PRINTER_CHANGES.PRINTER_CHANGE_ADD_JOB |
                                     PRINTER_CHANGES.PRINTER_CHANGE_DELETE_JOB;

            if (_activeThread)
            {
                bRet = false;
                AppLog.Error("PrinterEventMonitor.Start - {0} thread currently active", strPrinterName);
            }
            else if (strPrinterName.Length == 0) // Monitor printer add / delete messages
            {
                // Server filter 0x1 | 0x4 = 0x5, plus an options block so each notification
                // carries printer and driver names.
                uiMonitorFilter = PRINTER_CHANGES.PRINTER_CHANGE_ADD_PRINTER |
                                  PRINTER_CHANGES.PRINTER_CHANGE_DELETE_PRINTER;
                if (!InitNotifyOptions())
                {
                    bRet = false;
                }
            }

            if (bRet)
            {
                // The empty name becomes null so OpenPrinter opens the local print server.
                string strPrinter = strPrinterName.Length > 0 ? strPrinterName : null;

                PrinterName = strPrinterName;

                if (!OpenPrinter(strPrinter, out _printerHandle, 0))
                {
                    AppLog.Error("PrinterEventMonitor.Start - failed to open printer {0}, {1}", PrinterName, Marshal.GetLastWin32Error());
                    bRet = false;
                }
                else if (_printerHandle == IntPtr.Zero)
                {
                    AppLog.Error("PrinterEventMonitor.Start - NULL printer handle for {0}", PrinterName);
                    bRet = false;
                }
                else
                {
                    _changeHandle = FindFirstPrinterChangeNotification(_printerHandle, (int)uiMonitorFilter, 0, _pNotifyOptions);
                    // The IntPtr is cast to int so INVALID_HANDLE_VALUE compares as -1 in both 32-
                    // and 64-bit processes.
                    if (-1 == (int)_changeHandle)
                    {
                        AppLog.Error("PrinterEventMonitor.Start - failed to establish printer notification {0}, {1}", PrinterName, Marshal.GetLastWin32Error());
                        bRet = false;
                    }
                    else
                    {
                        ContinueToMonitor = true;
                        // ownsHandle is false, so closing the wrapper in Stop leaves the
                        // notification handle open for FindClosePrinterChangeNotification to
                        // release.
                        _mrEvent.SafeWaitHandle = new SafeWaitHandle(_changeHandle, false);

                        // executeOnlyOnce is true, so this wait fires once and the callback must
                        // register the next one; with Timeout.Infinite, timedOut never arrives
                        // true.
                        _waitHandle = ThreadPool.RegisterWaitForSingleObject(_mrEvent,
                                                                             new WaitOrTimerCallback(PrinterNotifyCallback),
                                                                             _mrEvent,
                                                                             Timeout.Infinite,
                                                                             true);
                        _activeThread = true;
                    }
                }

                if (!bRet)
                {
                    // _activeThread is still false on this path, so Stop leaves its wait loop at
                    // once and just releases the handles.
                    this.Stop(100);
                }
            }

            return bRet;
        }

        /// <summary>
        /// Shuts down in this order: clear ContinueToMonitor, cancel the wait and close the
        /// notification under the lock, wait for the callback chain, close the printer handle, free
        /// the options block. Returns false only when the chain is still active once timeout
        /// milliseconds have passed; a timeout of 0 or less skips the wait.
        /// </summary>
        public virtual bool Stop (int timeout)
        {
            bool bRet = true;

            // Stop waiting for the change notification
            ContinueToMonitor = false;

            // Tell system to stop monitoring ChangeNotification
            if (IntPtr.Zero != _changeHandle)
            {
                lock (_threadLock)
                {
                    // A wait that has not fired would not fire on the closed handle, so it is
                    // cancelled and its thread counted as finished; a callback already running
                    // ends the chain itself.
                    if ((null != _waitHandle) && _waitHandle.Unregister(null))
                    {
                        _activeThread = false;
                    }
                    // A running callback checks this closed state under the same lock to decide
                    // not to re-register.
                    _mrEvent.SafeWaitHandle.Close();
                    if (!FindClosePrinterChangeNotification(_changeHandle))
                    {
                        AppLog.Error("PrinterEventMonitor.Stop - failed to close printer notification for {0}, {1}", PrinterName, Marshal.GetLastWin32Error());
                    }
                    _changeHandle = IntPtr.Zero;
                }
            }

            // Wait for thread to finish
            if (timeout > 0)
            {
                // Polls in 10 ms steps: a timeout of 100 allows ten sleeps, and at 0 the next pass
                // logs and returns false.
                while (_activeThread)
                {
                    if (timeout <= 0)
                    {
                        AppLog.Error("PrinterEventMonitor.Stop - {0} Monitor thread still active", PrinterName);
                        bRet = false;
                        break;
                    }
                    timeout -= 10;

                    Thread.Sleep(10);
                }
            }

            // Finished with printer, close printer handle
            if (IntPtr.Zero != _printerHandle)
            {
                if (!ClosePrinter(_printerHandle))
                {
                    AppLog.Error("PrinterEventMonitor.Stop - failed to close printer {0}, {1}", PrinterName, Marshal.GetLastWin32Error());
                }
                _printerHandle = IntPtr.Zero;
            }

            if (IntPtr.Zero != _pNotifyOptions)
            {
                Marshal.FreeHGlobal(_pNotifyOptions);
                _pNotifyOptions = IntPtr.Zero;
            }

            return bRet;
        }

        /// <summary>
        /// Runs on a thread-pool thread each time the notification handle signals. It collects the
        /// change bits and any printer or driver name pointers, maps an exact change value to an
        /// event, raises OnEvent, frees the info block and registers the next one-shot wait unless
        /// Stop has closed the wrapper.
        /// </summary>
        private void PrinterNotifyCallback (object state, bool timedOut)
        {
            int pdwChange = 0;
            IntPtr pNotifyInfo = IntPtr.Zero;
            IntPtr pPrinterName = IntPtr.Zero;
            IntPtr pDriverName = IntPtr.Zero;
            PrinterEventArgs printerChangeEvent = null;

            // Also rearms the notification for the next change; on failure the chain ends here,
            // with _activeThread cleared and no further wait registered.
            if (!FindNextPrinterChangeNotification(_changeHandle, out pdwChange, _pNotifyOptions, out pNotifyInfo))
            {
                AppLog.Info("PrinterEventMonitor.PrinterNotifyCallback - {0} Thread Exiting", PrinterName);
                _activeThread = false;
                ContinueToMonitor = false;
                return;
            }

            // Zero when no options were requested, as for a named printer; then only the change
            // bits are used.
            if (IntPtr.Zero != pNotifyInfo)
            {
                // Check if we get a printer deleted or added event
                PRINTER_NOTIFY_INFO info = (PRINTER_NOTIFY_INFO)Marshal.PtrToStructure(pNotifyInfo, typeof(PRINTER_NOTIFY_INFO));
                // PRINTER_NOTIFY_INFO declares one aData element, but the spooler lays Count items
                // end to end from that offset, so the items are walked by address.
                long itemOffset = pNotifyInfo.ToInt64() +
                                  Marshal.OffsetOf(typeof(PRINTER_NOTIFY_INFO), "aData").ToInt64();

                IntPtr dataItemPtr = new IntPtr(itemOffset);

                for (uint i = 0; i < info.Count; i++)
                {
                    PRINTER_NOTIFY_INFO_DATA data = (PRINTER_NOTIFY_INFO_DATA)Marshal.PtrToStructure(dataItemPtr, typeof(PRINTER_NOTIFY_INFO_DATA));

                    // Move the pointer onto the next item.
                    dataItemPtr = IntPtr.Add(dataItemPtr, Marshal.SizeOf(typeof(PRINTER_NOTIFY_INFO_DATA)));
                    // Only printer-type items are used; when several items carry the same field,
                    // the last one wins.
                    if (data.Type == (ushort)PRINTERNOTIFICATIONTYPES.PRINTER_NOTIFY_TYPE)
                    {
                        if (data.Field == (ushort)PRINTERPRINTERNOTIFICATIONTYPES.PRINTER_NOTIFY_FIELD_DRIVER_NAME)
                        {
                            // The pointer stays valid only until FreePrinterNotifyInfo below, so
                            // any string must be copied before then, which the PrinterEventArgs
                            // constructor does.
                            pDriverName = data.NotifyData.Data.pBuf;
                        }

                        if (data.Field == (ushort)PRINTERPRINTERNOTIFICATIONTYPES.PRINTER_NOTIFY_FIELD_PRINTER_NAME)
                        {
                            pPrinterName = data.NotifyData.Data.pBuf;
                        }
                    }
                }
            }

            // With no subscriber nothing is built, but the block is still freed and the wait
            // renewed below.
            if (OnEvent != null)
            {
                try
                {

                    // Matches the whole change word exactly: a word reporting two bits together,
                    // such as 0x5, matches no case and falls to default.
                    switch (pdwChange)
                    {
                        case (int)PRINTER_CHANGES.PRINTER_CHANGE_ADD_PRINTER:
                            printerChangeEvent = new PrinterEventArgs(pDriverName, pPrinterName, PrinterEventArgs.EventType.eAddPrinter);
                            break;

                        case (int)PRINTER_CHANGES.PRINTER_CHANGE_DELETE_PRINTER:
                            // The removed printer is reported by the names in the notification.
                            printerChangeEvent = new PrinterEventArgs(pDriverName, pPrinterName, PrinterEventArgs.EventType.eDeletePrinter);
                            break;

                        case (int)PRINTER_CHANGES.PRINTER_CHANGE_ADD_JOB:
                            // Job events carry only the monitored printer's name; no job number or
                            // user is read.
                            printerChangeEvent = new PrinterEventArgs(PrinterName, PrinterEventArgs.EventType.eStartJob);
                            break;

                        case (int)PRINTER_CHANGES.PRINTER_CHANGE_DELETE_JOB:
                            printerChangeEvent = new PrinterEventArgs(PrinterName, PrinterEventArgs.EventType.eDeleteJob);
                            break;

                        // set job messages can be generated for a number of reasons, need to see the PrinterName to disambiguate the changes
                        default:


                            // With PrinterName empty, a notification naming P1 raises eAddPrinter
                            // and stores P1; a later one naming P1 again raises nothing.
                            if (IntPtr.Zero != pPrinterName)
                            {
                                // handle the toggling of printer online / offline from the same pPrinterDriver
                                if (PrinterName != Marshal.PtrToStringAnsi(pPrinterName))
                                {
                                    PrinterName = Marshal.PtrToStringAnsi(pPrinterName);
                                    printerChangeEvent = new PrinterEventArgs(pDriverName, pPrinterName, PrinterEventArgs.EventType.eAddPrinter);
                                }
                            }
                            break;
                    }

                    if (printerChangeEvent != null)
                    {
                        OnEvent(this, printerChangeEvent);
                    }
                }
                catch (Exception e)
                {
                    // Handler exceptions are only printed, so the block is still freed and the
                    // next wait still registered.
                    Console.WriteLine("ERROR:Exception {0}", e);
                }
            }

            if (pNotifyInfo != IntPtr.Zero)
            {
                // pDriverName and pPrinterName point into this block and are invalid after it is
                // freed.
                FreePrinterNotifyInfo(pNotifyInfo);
                pNotifyInfo = IntPtr.Zero;
            }

            if (_waitHandle != null)
            {
                _waitHandle.Unregister(null);
            }

            lock (_threadLock)
            {
                // Set when Stop closed the wrapper: the chain ends here and Stop's wait loop can
                // finish.
                if (_mrEvent.SafeWaitHandle.IsClosed) 
                {
                    _activeThread = false;
                }
                else 
                {
                    // Each callback registers exactly one successor while the wrapper is open.
                    _waitHandle = ThreadPool.RegisterWaitForSingleObject(_mrEvent,
                                                                         new WaitOrTimerCallback(PrinterNotifyCallback),
                                                                         _mrEvent,
                                                                         Timeout.Infinite,
                                                                         true);
                }
            }
        }

        /// <summary>
        /// Builds one contiguous unmanaged block for FindFirstPrinterChangeNotification: a
        /// PRINTER_NOTIFY_OPTIONS header, one PRINTER_NOTIFY_OPTIONS_TYPE, then two 16-bit field
        /// codes. Any earlier block is freed first; any exception is printed and reported as false.
        /// </summary>
        private bool InitNotifyOptions()
        {
            bool bRet = true;

            try
            {
                if (IntPtr.Zero != _pNotifyOptions)
                {
                    Marshal.FreeHGlobal(_pNotifyOptions);
                    _pNotifyOptions = IntPtr.Zero;
                }

                int TotalSize = Marshal.SizeOf(typeof(PRINTER_NOTIFY_OPTIONS));
                TotalSize += Marshal.SizeOf(typeof(PRINTER_NOTIFY_OPTIONS_TYPE));
                // Room for two Int16 field codes, 2 × 2 bytes; in a 64-bit process the total is 24
                // + 24 + 4 = 52 bytes.
                TotalSize += 4;

                _pNotifyOptions = Marshal.AllocHGlobal(TotalSize);

                IntPtr pData = IntPtr.Add(_pNotifyOptions, Marshal.SizeOf(typeof(PRINTER_NOTIFY_OPTIONS)));
                IntPtr pFields = IntPtr.Add(pData, Marshal.SizeOf(typeof(PRINTER_NOTIFY_OPTIONS_TYPE)));

                PRINTER_NOTIFY_OPTIONS notifyOptions = new PRINTER_NOTIFY_OPTIONS();
                PRINTER_NOTIFY_OPTIONS_TYPE modifiedFields = new PRINTER_NOTIFY_OPTIONS_TYPE();
                notifyOptions.Version = 2;
                notifyOptions.Flags = 0;
                notifyOptions.Count = 1;
                notifyOptions.pTypes = pData;


                modifiedFields.Type = (short)PRINTERNOTIFICATIONTYPES.PRINTER_NOTIFY_TYPE; 
                // Count 2 matches the two codes written next, 1 and 4, at byte offsets 0 and 2.
                modifiedFields.Count = 2;
                modifiedFields.pFields = pFields;

                Marshal.WriteInt16(pFields, 0, (short)PRINTERPRINTERNOTIFICATIONTYPES.PRINTER_NOTIFY_FIELD_PRINTER_NAME);
                Marshal.WriteInt16(pFields, 2, (short)PRINTERPRINTERNOTIFICATIONTYPES.PRINTER_NOTIFY_FIELD_DRIVER_NAME);

                // fDeleteOld is false because freshly allocated memory holds no earlier structure
                // to release.
                Marshal.StructureToPtr(modifiedFields, pData, false);
                Marshal.StructureToPtr(notifyOptions, _pNotifyOptions, false);
            }
            catch (Exception e)
            {
                bRet = false;
                Console.WriteLine("ERROR:Exception {0}", e);
            }
            return bRet;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class PRINTER_NOTIFY_OPTIONS
        {
            public int Version;
            public int Flags;
            public int Count;
            public IntPtr pTypes;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class PRINTER_NOTIFY_OPTIONS_TYPE
        {
            public Int16 Type;
            public Int16 Reserved0;
            public Int32 Reserved1;
            public Int32 Reserved2;
            public int Count;
            public IntPtr pFields;
        }

        public struct PRINTER_NOTIFY_INFO
        {
            public UInt32 Version;
            public UInt32 Flags;
            public UInt32 Count;
            public PRINTER_NOTIFY_INFO_DATA_UNION aData;
        }

        public struct PRINTER_NOTIFY_INFO_DATA
        {
            public UInt16 Type;
            public UInt16 Field;
            public UInt32 Reserved;
            public UInt32 Id;
            public PRINTER_NOTIFY_INFO_DATA_UNION NotifyData;
        }

        /// <summary>
        /// Both views start at offset 0 and overlay the same bytes; adwData builds a new
        /// two-element array on every read.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct PRINTER_NOTIFY_INFO_DATA_UNION
        {
            [FieldOffset(0)] UInt32 adwData0;
            [FieldOffset(4)] UInt32 adwData1;
            public UInt32[] adwData { get { return new UInt32[] { this.adwData0, this.adwData1 }; } }
            [FieldOffset(0)] public PRINTER_NOTIFY_INFO_DATA_DATA Data;
        }

        public struct PRINTER_NOTIFY_INFO_DATA_DATA
        {
            /// <summary>
            /// For the name fields, pBuf addresses the string inside the spooler's block that
            /// PrinterEventArgs reads as ANSI.
            /// </summary>
            public UInt32 cbBuf;
            public IntPtr pBuf;
        }
    }
}
