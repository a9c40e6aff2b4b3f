using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace NorviRix
{
    /// <summary>
    /// Monitors and enumerates installed printers by model
    /// </summary>
    public class PrinterManager : IDisposable
    {
        // ERROR_INSUFFICIENT_BUFFER
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        #region Win32 - printer operations

        [Flags]
        private enum PrinterEnumFlags
        {
            PRINTER_ENUM_DEFAULT     = 0x00000001,
            PRINTER_ENUM_LOCAL       = 0x00000002,
            PRINTER_ENUM_CONNECTIONS = 0x00000004,
            PRINTER_ENUM_FAVORITE    = 0x00000004,
            PRINTER_ENUM_NAME        = 0x00000008,
            PRINTER_ENUM_REMOTE      = 0x00000010,
            PRINTER_ENUM_SHARED      = 0x00000020,
            PRINTER_ENUM_NETWORK     = 0x00000040,
            PRINTER_ENUM_EXPAND      = 0x00004000,
            PRINTER_ENUM_CONTAINER   = 0x00008000,

            PRINTER_ENUM_ICONMASK    = 0x00FF0000,
            PRINTER_ENUM_ICON1       = 0x00010000,
            PRINTER_ENUM_ICON2       = 0x00020000,
            PRINTER_ENUM_ICON3       = 0x00040000,
            PRINTER_ENUM_ICON4       = 0x00080000,
            PRINTER_ENUM_ICON5       = 0x00100000,
            PRINTER_ENUM_ICON6       = 0x00200000,
            PRINTER_ENUM_ICON7       = 0x00400000,
            PRINTER_ENUM_ICON8       = 0x00800000,

            PRINTER_ENUM_HIDE        = 0x01000000,
            PRINTER_ENUM_CATEGORY_ALL= 0x02000000,
            PRINTER_ENUM_CATEGORY_3D = 0x04000000
        }

        [Flags]
        private enum PRINTER_ACCESS_MASK : uint
        {
            PRINTER_ACCESS_ADMINISTER       = 0x00000004,
            PRINTER_ACCESS_USE              = 0x00000008,
            PRINTER_ACCESS_MANAGE_LIMITED   = 0x00000040,
            PRINTER_ALL_ACCESS              = 0x000F000C
        }

        [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool EnumPrinters(
            PrinterEnumFlags Flags, string Name, UInt32 Level, IntPtr pPrinterEnum,
            UInt32 cbBuf, ref UInt32 pcbNeeded, ref UInt32 pcReturned);

        [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern int OpenPrinter(
            string pPrinterName, out IntPtr phPrinter, ref PRINTER_DEFAULTS pDefault);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern int ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool GetPrinterDriver(
            IntPtr hPrinter, IntPtr pEnvironment, UInt32 dwLevel,
            IntPtr pDriverInfo, UInt32 dwBuf, out UInt32 dwNeeded );

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct PRINTER_DEFAULTS
        {
            public IntPtr pDatatype;
            public IntPtr pDevMode;
            public int DesiredAccess;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct PRINTER_INFO_2
        {
            [MarshalAs(UnmanagedType.LPTStr)]
            public String pServerName;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String pPrinterName;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String pShareName;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String pPortName;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String pDriverName;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String pComment;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String pLocation;

            public IntPtr pDevMode; 

            [MarshalAs(UnmanagedType.LPTStr)]
            public String pSepFile;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String pPrintProcessor;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String pDatatype;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String pParameters;

            public IntPtr pSecurityDescriptor;
            public UInt32 Attributes;
            public UInt32 Priority;
            public UInt32 DefaultPriority;
            public UInt32 StartTime;
            public UInt32 UntilTime;
            public UInt32 Status;
            public UInt32 cJobs;
            public UInt32 AveragePPM;
        }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct _DRIVER_INFO_2
        {
            readonly UInt32 cVersion;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String pName;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String pEnvironment;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String pDriverPath;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String pDataFile;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String pConfigFile;

        }
        #endregion Win32 - printer operations

        #region Declarations

        /// <summary>
        /// Used to monitor printer spool queues
        /// </summary>
        private JobManager _printJobManager = null;

        /// <summary>
        /// Used to monitor printer installation events
        /// </summary>
        private PrinterEventMonitor _eventMonitor = null;

        /// <summary>
        /// The model extender that handles ELBETO XML file or plugin
        /// </summary>
        private ModelExtender _modelExtender = null;

        /// <summary>
        /// The job manager object
        /// </summary>
        public JobManager PrintJobManager
        {
            get
            {
                return _printJobManager;
            }
        }
        #endregion Declarations

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="modelExtender">ModelExtender instance object</param>
        public PrinterManager(ModelExtender modelExtender)
        {
            _modelExtender = modelExtender;
        }
        /// <summary>
        /// Private constructor
        /// </summary>
        private PrinterManager()
        {
        }

        #region Member functions

        /// <summary>
        /// Clean up when the this instance of PrinterManager is no longer needed.
        /// </summary>
        public void Dispose()
        {
            // release the OnPrinterManagerEvent notification event
            if (null != OnPrinterManagerEvent)
            {
                // Copying the invocation list first lets each handler be removed while the list is
                // being walked, which releases client references held by this event.
                foreach (Delegate d in OnPrinterManagerEvent.GetInvocationList())
                {
                    OnPrinterManagerEvent -= d as ChangePrinterEvent;
                }
            }

            // Close the event monitor connection with the print subsystem
            if (null != _eventMonitor)
            {
                // But wait up to a second for the thread to exit
                _eventMonitor.Stop(1000);
            }

            // ...and release the job manager
            if (null != _printJobManager)
            {
                _printJobManager.Dispose();
            }
        }

        /// <summary>
        /// Application entry point that initializes printer monitoring
        /// </summary>
        /// <returns>true on success, false otherwise</returns>
        /// <remarks>This has been decoupled from the constructor to 
        /// give the caller an opportunity determine success for system error reporting</remarks>
        public bool Initialize()
        {
            bool bStatus = true;

            // if no error...
            if (bStatus)
            {
                // get this ball rolling
                if (null == _eventMonitor)
                {
                    try
                    {
                        //  open and start the spool event monitor
                        _eventMonitor = new PrinterEventMonitor();
                        // An empty name is what the installation-event monitor is started with,
                        // while per-printer monitors are given a printer name.
                        if (false == _eventMonitor.Start(""))
                        {
                            _eventMonitor = null;
                            bStatus = false;

                        }
                        else
                        {
                            // register for printer selection notification
                            _eventMonitor.OnEvent += new ChangePrinterEvent(PrinterEventCallback);
                        }
                    }
                    catch (Exception e)
                    {
                        bStatus = false;
                        Console.WriteLine("ERROR:Exception {0}", e);
                    }
                }
            }

            // if no error...
            if (bStatus)
            {
                // get this ball rolling
                if (null == _printJobManager)
                {
                    try
                    {
                        // create an instance object to monitor spool queues
                        _printJobManager = new JobManager(_modelExtender);

                        // get list of printer driver names
                        List<string> names = _modelExtender.DriverNames;

                        // go through the list..
                        foreach (string strDriver in names)
                        {
                            // and get all installed instances
                            foreach (string strPrinter in EnumPrinterInstances(strDriver))
                            {
                                // start the model monitoring jobs
                                if (false == _printJobManager.StartEventMonitor(strPrinter))
                                {
                                    bStatus = false;
                                }
                            }

                        }

                        // Finding monitor instances is not enough: an empty driver-name list also
                        // counts as failure, even though nothing else went wrong.
                        bStatus = (names.Count > 0) ? bStatus : false;
                    }
                    catch (Exception e)
                    {
                        bStatus = false;
                        Console.WriteLine("ERROR:Exception {0}", e);
                    }
                }
            }

            return bStatus;
        }

        /// <summary>
        /// Get a list of printers by model that are accessible
        /// </summary>
        /// <param name="strDriverName">Printer model name recognized by SPOOLER</param>
        /// <returns>A list of printer names, empty if none were found</returns>
        public static List<string> EnumPrinterInstances(string strDriverName)
        {        
            uint cbBuf = 0;
            uint pcReturned = 0;
            List<string> names = new List<string>();

            // First get the buffer size required to complete the get printers call
            if (EnumPrinters(PrinterEnumFlags.PRINTER_ENUM_LOCAL, null, 2, IntPtr.Zero, 0, ref cbBuf, ref pcReturned))
            {
                // if there are no printers installed...
                AppLog.Error("PrinterManager.EnumPrinterInstances - No Available Printers");
            }
            // get the real error
            else
            {
                int nRet;
                // Any error other than insufficient buffer means enumeration failed, and an empty
                // list is returned.
                if (ERROR_INSUFFICIENT_BUFFER != (nRet = System.Runtime.InteropServices.Marshal.GetLastWin32Error()))
                {
                    AppLog.Error("PrinterManager.EnumPrinterInstances - EnumPrinters {0}", nRet);
                }
				// A buffer is required to enumerate printers...
				else
				{
					try
					{
						// ...so we allocate a buffer of the given size
						IntPtr pBuffer = Marshal.AllocHGlobal(Convert.ToInt32(cbBuf));
						// and populate
						if (EnumPrinters(PrinterEnumFlags.PRINTER_ENUM_LOCAL, null, 2, pBuffer, cbBuf, ref cbBuf, ref pcReturned))
						{
							IntPtr offsetBuffer = pBuffer;

							// instantiate a PRINTER_INFO_2 structure to parse returned data
							for (int nStruct = 0; nStruct < pcReturned; nStruct++)
							{
								PRINTER_INFO_2 printerInfo = (PRINTER_INFO_2)Marshal.PtrToStructure(offsetBuffer, typeof(PRINTER_INFO_2));

								// Driver names are compared with an exact, case-sensitive match
								// against the model names from the extender.
								if (strDriverName == printerInfo.pDriverName)
								{
									// Each matching printer is opened briefly, so only printers
									// the current user can open with PRINTER_ACCESS_USE are
									// returned.
									if (IsPrinterAccessible(printerInfo.pPrinterName) == true)
									{
										names.Add(printerInfo.pPrinterName);
									}
								}

								// offset the buffer pointer for Marshal to the next structure
								offsetBuffer = IntPtr.Add(offsetBuffer, Marshal.SizeOf(typeof(PRINTER_INFO_2)));
							}
						}

						// release the buffer
						Marshal.FreeHGlobal(pBuffer);
					}
					catch (Exception e)
					{
						Console.WriteLine("ERROR:Exception {0}", e);
					}
				}
            }
			
            return names;
        }

		/// <summary>
		/// GetDriverName
		/// </summary>
        public static string GetDriverName(string strPrinterName)
        {
            string strDriverName = "";
            IntPtr hPrinter;
            PRINTER_DEFAULTS pd = new PRINTER_DEFAULTS();

            // allocate handle for open printer                    
            pd.DesiredAccess = (int)PRINTER_ACCESS_MASK.PRINTER_ACCESS_USE;

            //call to open printer, we are only after driver, so here we'll have user's access level
            if (0 == (OpenPrinter(strPrinterName, out hPrinter, ref pd)))
            {
                AppLog.Error("PrinterManager.GetDriverName - OpenPrinter Failed with: {0}", Marshal.GetLastWin32Error());
            }
            else
            {
                try
                {
                    UInt32 dwNeeded;

                    //first call, pretty much only to get pcbNeeded
                    bool bRet = GetPrinterDriver(hPrinter, IntPtr.Zero, 2, IntPtr.Zero, 0, out dwNeeded);
                    int nRet = Marshal.GetLastWin32Error();

                    //make sure we are getting buffer should be, and that pcbNeeded is not 0
                    if (((false == bRet) && (nRet != ERROR_INSUFFICIENT_BUFFER)) || (0 == dwNeeded))
                    {
                        AppLog.Error("PrinterManager.GetDriverName - GetPrinterDriver Failed with: {0}", nRet);
                    }
                    else
                    {
                        IntPtr pDriverInfo;

                        pDriverInfo = Marshal.AllocHGlobal((Int32)dwNeeded);

                        //here we gut everything we need, all system drivers info
                        if (!GetPrinterDriver(hPrinter, IntPtr.Zero, 2, pDriverInfo, dwNeeded, out dwNeeded))
                        {
                            nRet = Marshal.GetLastWin32Error();
                            AppLog.Error("PrinterManager.GetDriverName - GetPrinterDriver Failed with: {0}", nRet);
                        }
                        else
                        {
                            // Only pName is used. The other string pointers point into pDriverInfo
                            // and are copied into managed strings here, before the buffer is
                            // freed.
                            _DRIVER_INFO_2 drvInfo = (_DRIVER_INFO_2)Marshal.PtrToStructure(pDriverInfo, typeof(_DRIVER_INFO_2));
                            strDriverName = drvInfo.pName;
                        }

                        Marshal.FreeHGlobal(pDriverInfo);
                    }
                }
                catch (Exception e)
                {
                    AppLog.Error("PrinterManager.GetDriverName Exception caught - {0}", e.Message);
                }

                // The handle is closed whether or not the driver query succeeded. An exception is
                // caught above, so this line is still reached.
                ClosePrinter(hPrinter);

            }

            // An empty string means the printer could not be opened or queried.
            return strDriverName;
        }

        /// <summary>
        /// This function tests to see if the printer can be opened by the current user
        /// </summary>
        /// <param name="printerName">Printer instance name</param>
        /// <returns>True if we have access, False otherwise</returns>
        private static bool IsPrinterAccessible(string printerName)
        {
            IntPtr hPrinter;
            PRINTER_DEFAULTS pd = new PRINTER_DEFAULTS();

            // PRINTER_ACCESS_USE is enough to test that the current user can open the printer.
            pd.DesiredAccess = (int)PRINTER_ACCESS_MASK.PRINTER_ACCESS_USE;

            // Now open the printer.
            if (0 == OpenPrinter(printerName, out hPrinter, ref pd))
            {
                AppLog.Error("The printer instance {0} is not accessible: error {1}",
                    printerName, Marshal.GetLastWin32Error());

                return false;
            }
            else
            {
                // The handle is only opened to test access. A failure to close it is logged but
                // does not change the result.
                if (0 == ClosePrinter(hPrinter))
                {
                    AppLog.Error("Cannot close the {0} printer handle: error {1}",
                        printerName, Marshal.GetLastWin32Error());
                }
            }

            return true;
        }
        #endregion  Member functions

        #region Event handler

        /// <summary>
        /// Handles printer installation events from the print subsystem
        /// </summary>
        /// <param name="Sender">An object that is invoking this callback by way of Delegate</param>
        /// <param name="e">A variable containing event details</param>
        private void PrinterEventCallback(object Sender, PrinterEventArgs e)
        {
            // if a printer has been installed...
            if (PrinterEventArgs.EventType.eAddPrinter == e.PrinterEvent)
            {
                // ...and its model is one we handle, start monitoring its queue
                foreach (string strDriver in _modelExtender.DriverNames)
                {
                    if (strDriver == e.DriverName)
                    {
                        // Until Initialize makes the job manager, its printer enumeration that
                        // follows picks up the change.
                        if ((null != _printJobManager) && (false == _printJobManager.StartEventMonitor(e.PrinterName)))
                        {
                            AppLog.Error("PrinterManager.PrinterEventCallback - Unable to monitor printer model {0}", e.PrinterName);
                        }
                        // Stop after the first matching driver, so a repeated name in DriverNames
                        // does not start the same printer twice.
                        break;
                    }
                }
            }

            // if a printer has been removed, stop monitoring its queue
            else if (PrinterEventArgs.EventType.eDeletePrinter == e.PrinterEvent)
            {
                // A timeout of 0 asks the monitor to stop without waiting for its thread to exit.
                if ((null != _printJobManager) && (false == _printJobManager.EndEventMonitor(e.PrinterName, 0)))
                {
                    AppLog.Error("PrinterManager.PrinterEventCallback - Unable to end monitoring for printer model {0}", e.PrinterName);
                }
            }

            // pass the event on to the client
            if (null != OnPrinterManagerEvent)
            {
                // The event goes to clients for every printer event, including models that are not
                // handled.
                OnPrinterManagerEvent(Sender, e);
            }
        }
        #endregion Event handler

        #region Events

        /// <summary>
        /// Initialize the event for the client
        /// </summary>
        public event ChangePrinterEvent OnPrinterManagerEvent;

        #endregion Events
    }

    /// <summary>
    /// Monitors an installed printer queue for ongoing operations
    /// </summary>
    public class JobManager : IDisposable
    {
        #region Declarations

        /// <summary>
        /// The model extender instance that loads ELBETO data
        /// </summary>
        private ModelExtender _modelExtender;

        /// <summary>
        /// Sets job status query retry count.
        /// </summary>
        private readonly int QUERY_RETRY_COUNT = 3;

        /// <summary>
        /// Status Query List
        /// </summary>
        private List<PrinterEventMonitor> _queryPrinterList = new List<PrinterEventMonitor>();

        /// <summary>
        /// Constructor requires an instance of an opened and loaded ELBETO model extender
        /// </summary>
        /// <param name="modelExtender">A ELBETO model extender</param>
        public JobManager(ModelExtender modelExtender)
        {
            _modelExtender = modelExtender;
        }

        /// <summary>
        /// Private constructor forces caller to provide an instance of an ELBETO model extender
        /// </summary>
        private JobManager()
        {
        }
        #endregion Declarations

        #region Member functions

       /// <summary>
        /// Gets the Device Error Count using the device error for each monitored printer.
        /// </summary>
        public int GetEventCount()
        {
            int Count = 0;

            foreach (PrinterEventMonitor printerMonitor in _queryPrinterList)
            {
                // This counts every entry in each monitor's error list, whatever its response
                // type.
                Count += printerMonitor.DeviceError.Count;
            }

            return Count;
        }

        /// <summary>
        /// If printer error found in list, return true
        /// </summary>
        public bool DeviceError( string strPrinterName)
        {
            bool bDevError = false;
            foreach (PrinterEventMonitor printerMonitor in _queryPrinterList)
            {
                if (printerMonitor.PrinterName == strPrinterName)
                {
                    foreach (ErrorParam errorParam in printerMonitor.DeviceError)
                    {
                        // Only Error responses count here. Warnings, prompts and other responses
                        // do not make this return true.
                        if (ModelExtenderPlugin.ResponseType.Error == errorParam.Response)
                        {
                            bDevError = true;
                            break;
                        }
                    }
                    if (bDevError)
                    {
                        break;
                    }
                }
            }
            return bDevError;
        }

        /// <summary>
        /// If printer error found in list, return true
        /// </summary>
        public bool DeviceError(string strPrinterName, int nID)
        {
            bool bDevError = false;
            foreach (PrinterEventMonitor printerMonitor in _queryPrinterList)
            {
                if (printerMonitor.PrinterName == strPrinterName)
                {
                    // Any entry with a matching DeviceID counts, whatever its response type.
                    ErrorParam errorParam = printerMonitor.DeviceError.FirstOrDefault(x => x.DeviceID == nID);
                    if (null != errorParam)
                    {
                        bDevError = true;
                    }
                    // Only the first monitor with this printer name is checked.
                    break;
                }
            }
            return bDevError;
        }

        /// <summary>
        /// Dispose routine that should be called when this instance is no longer needed.
        /// </summary>
        public void Dispose()
        {
            // release the OnJobManagerEvent notification event
            if (null != OnJobManagerEvent)
            {
                foreach (Delegate d in OnJobManagerEvent.GetInvocationList())
                {
                    OnJobManagerEvent -= d as ChangePrinterEvent;
                }
            }

            // go though all event monitors
            foreach (PrinterEventMonitor printerMonitor in _queryPrinterList)
            {
                // and tell them to shutdown
                if (false == printerMonitor.Stop(30000))
                {
                    AppLog.Error("JobManager.Dispose - failed to end Event Monitor for printer: {0}", printerMonitor.PrinterName);
                }
            }

            // purge the list
            _queryPrinterList.Clear();
        }

        /// <summary>
        /// Start monitoring the installed printer instance for ongoing jobs
        /// </summary>
        /// <param name="strPrinterName">Printer instance name</param>
        /// <returns>True on success, False otherwise</returns>
        public bool StartEventMonitor(string strPrinterName)
        {
            // assume success
            bool bStatus = true;

            // if the caller is calling tis function more than once...
            if (null != _queryPrinterList.FirstOrDefault(x => x.PrinterName == strPrinterName))
            {
                AppLog.Warning("JobManager.StartEventMonitor - Event Monitor object exists for printer: {0}", strPrinterName);
            }
            else
            {
                try
                { 
                    // allocate a monitor class that will query the print subsystem
                    PrinterEventMonitor monitor = new PrinterEventMonitor();
                    if (false == monitor.Start(strPrinterName))
                    {
                        AppLog.Error("JobManager.StartEventMonitor - Starting the Event Monitor failed for printer: {0}", strPrinterName);
                        bStatus = false;
                    }
                    else
                    {
                        // register this handler to propogate the job details to the session host
                        monitor.OnEvent += new ChangePrinterEvent(PrinterEventCallback);

                        // Keep track of which printer queue we are monitoring
                        _queryPrinterList.Add(monitor);
                    }
                }
                catch (Exception e)
                {
                    bStatus = false;
                    AppLog.Error("Exception {0}", e);
                }
            }

            return bStatus;
        }

        /// <summary>
        /// End monitoring printer queue for a named printer
        /// </summary>
        /// <param name="strPrinterName">The name of a printer instance</param>
        /// <param name="nTimeout">Time to wait for thread exit</param>
        /// <returns>True for success or false otherwise.</returns>
        public bool EndEventMonitor(string strPrinterName, int nTimeout)
        {
            bool bStatus = true;

            // find a Printer monitor for the associated printer instance
            PrinterEventMonitor monitor = _queryPrinterList.FirstOrDefault(x => x.PrinterName == strPrinterName);
            if (null == monitor)
            {
                AppLog.Warning("JobManager.EndEventMonitor - Event Monitor does not exist for printer: {0}", strPrinterName);
            }

            // remove it from the list
            else if (false == _queryPrinterList.Remove(monitor))
            {
                AppLog.Error("JobManager.EndEventMonitor - Failed to remove {0} from Monitor list", strPrinterName);
                bStatus = false;
            }

            // tell the event monitor to shutdown
            else if (false == monitor.Stop(nTimeout))
            {
                bStatus = false;
            }

            return bStatus;
        }
        #endregion Member functions

        #region Event handler

        /// <summary>
        /// Handles all events from print queue event monitors
        /// </summary>
        /// <param name="Sender">An object that is invoking this callback by way of Delegate</param>
        /// <param name="e">A variable containing event details</param>
        private void PrinterEventCallback(object Sender, PrinterEventArgs e)
        {
            // if this event is fired when the last event has been consumed from the spooler...
            if (PrinterEventArgs.EventType.eDeleteJob == e.PrinterEvent)
            {
                // ...it is not passed on; removed jobs are reported by the query loop
            }

            // if this event is fired when a new job is spooled up...
            else if (PrinterEventArgs.EventType.eStartJob == e.PrinterEvent)
            {
                // determine if this printer or printer group has strategies for Error, Warning, or Audit Collects
                PrinterOptionGrid OptionsGrid = _modelExtender.GetPrinterOptions(e.PrinterName);
                // Polling only starts if at least one logging or alert option is enabled for the
                // printer. Otherwise the job is not tracked at all and eStartJob is not forwarded.
                if (OptionsGrid.LogError  || OptionsGrid.LogWarning  || OptionsGrid.LogInformation  || 
                    OptionsGrid.LogInformation || OptionsGrid.LogPrintJobs || 
                    OptionsGrid.AlertError || OptionsGrid.AlertWarning || OptionsGrid.AlertInformation ||
                    OptionsGrid.AlertPassword)
                {
                    AppConfig appCfg  = AppConfig.GetConfig(false);
                    // queryInterval is passed straight to Thread.Sleep, so it is in milliseconds.
                    // A value of 0 gives up the time slice without any real wait.
                    int nInterval     = Convert.ToInt32(appCfg.GetOption("queryInterval"));
                    // queryTimeout is read in seconds and turned into milliseconds here. For
                    // example, a setting of 60 gives 60000 ms.
                    int nTimeout      = 1000 * Convert.ToInt32(appCfg.GetOption("queryTimeout"));
                    int nTime         = System.Environment.TickCount;

                    try
                    {
                        // Device state holds queue state - new job instance, same job, job removed
                        DeviceState deviceState = new DeviceState();

                        // loop test
                        bool bLoop = true;
                        int nQueryRetryCount = QUERY_RETRY_COUNT;

                        // Periodically check the job queue counter and the printer error states
                        PrinterEventMonitor mon = Sender as PrinterEventMonitor;
                        while (true == bLoop)
                        {
                            // exit if monitor wants to shutdown
                            if (false == mon.ContinueToMonitor)
                            {
                                AppLog.Info("JobManager:PrinterEventCallback exiting query loop: {0}", mon.PrinterName);
                                break;
                            }

                            bool bJobQueueStatus;

                            // Query the subsystem for job status
                            List<JobParam> jobParams;
                            if (false == _modelExtender.QueryPrinterStatus(e.PrinterName, out bJobQueueStatus, out jobParams))
                            {
                                // The post-decrement tests the old value, so the break happens
                                // once the counter has already reached zero. That gives 3
                                // tolerated failures and a break on the 4th.
                                if (nQueryRetryCount-- <= 0)
                                {
                                    string strMsg = "Unable to communicate with " + e.PrinterName;
                                    AppLog.Error(strMsg);
                                    PrinterEventArgs args = new PrinterEventArgs(e.PrinterName, PrinterEventArgs.EventType.eException, System.Diagnostics.EventLogEntryType.Error, strMsg);
                                    if (null != OnJobManagerEvent)
                                    {
                                        OnJobManagerEvent(Sender, args);
                                    }
                                    break;      // out of query loop
                                }
                            }
                            else
                            {
                                // and update the event count with ELBETO
                                deviceState.UpdateJobStatus(jobParams);

                                // Query the subsystem for printer errors
                                List<ErrorParam> errorParams;
                                if (false == _modelExtender.QueryPrinterError(e.PrinterName, out errorParams))
                                {
                                    if (nQueryRetryCount-- <= 0)
                                    {
                                        string strMsg = "Unable to communicate with " + e.PrinterName;
                                        AppLog.Error(strMsg);
                                        PrinterEventArgs args = new PrinterEventArgs(e.PrinterName, PrinterEventArgs.EventType.eException, System.Diagnostics.EventLogEntryType.Error, strMsg);
                                        if (null != OnJobManagerEvent)
                                        {
                                            OnJobManagerEvent(Sender, args);
                                        }
                                        break;      // out of query loop
                                    }
                                }
                                else
                                {
                                    // reset query retry counter 
                                    nQueryRetryCount = QUERY_RETRY_COUNT;

                                    // Update the ELBETO error list with records from the model (XML or Plugin)
                                    deviceState.UpdatePrintError(errorParams);

                                    // Update the device error list for this printer
                                    if (null != mon)
                                    {
                                        // The monitor's error list is replaced with the latest
                                        // query result. GetEventCount and DeviceError read from
                                        // this list.
                                        mon.DeviceError = errorParams;
                                    }

                                    // Progress events are only built when someone is listening.
                                    // The device state is still updated either way, so the job and
                                    // error tracking stay current.
                                    if (null != OnJobManagerEvent)
                                    {
                                        // Look for track jobs that have gone away
                                        foreach (JobParam jobParam in deviceState.JobRemoveList)
                                        {
                                            // Notify job manager state change
                                            PrinterEventArgs job = new PrinterEventArgs(e.PrinterName, PrinterEventArgs.EventType.eDeleteJob, jobParam.JobNumber, jobParam.UserID);

                                            OnJobManagerEvent(Sender, job);
                                        }

                                        // walk a list any active printer jobs .....
                                        foreach (JobParam jobParam in deviceState.JobList)
                                        {
                                            // assume a success
                                            System.Diagnostics.EventLogEntryType ElType = System.Diagnostics.EventLogEntryType.Information;

                                            // if we have a print failure
                                            switch (jobParam.Response)
                                            {
                                                case ModelExtenderPlugin.ResponseType.Success:
                                                    break;
                                                case ModelExtenderPlugin.ResponseType.Error:
                                                    break;
                                                case ModelExtenderPlugin.ResponseType.Warning:
                                                    break;
                                                case ModelExtenderPlugin.ResponseType.Inform:
                                                    break;

                                                default:
                                                    AppLog.Warning("JobManager:PrinterEventCallback unrecognized job log level using default - {0}", jobParam.Response.ToString());
                                                    break;
                                            }

                                            // ElType is always Information here. The switch above
                                            // only logs response types it does not recognise.
                                            PrinterEventArgs job = new PrinterEventArgs(e.PrinterName, PrinterEventArgs.EventType.eJobStatus, ElType, jobParam.JobNumber, jobParam.UserID, jobParam.DeviceID);
                                            // Job-status events pass this JobManager as sender,
                                            // unlike the other events here, which pass the
                                            // originating monitor.
                                            OnJobManagerEvent(this, job);

                                        }

                                        // Walk error list of device errors for this job
                                        foreach (ErrorParam error in deviceState.ErrorList)
                                        {
                                            // Parse the device error into their perspective events
                                            PrinterEventArgs.EventType ElType = PrinterEventArgs.EventType.eDeviceError;
                                            System.Diagnostics.EventLogEntryType ErrorType = System.Diagnostics.EventLogEntryType.Error;

                                            // if this is an Inform entry - then switch type to User Prompt
                                            switch (error.Response)
                                            {
                                                case ModelExtenderPlugin.ResponseType.Success:
                                                    ErrorType = System.Diagnostics.EventLogEntryType.SuccessAudit;
                                                    break;
                                                case ModelExtenderPlugin.ResponseType.Error:
                                                    ErrorType = System.Diagnostics.EventLogEntryType.Error;
                                                    break;
                                                case ModelExtenderPlugin.ResponseType.Warning:
                                                    ErrorType = System.Diagnostics.EventLogEntryType.Warning;
                                                    break;
                                                case ModelExtenderPlugin.ResponseType.Inform:
                                                    ErrorType = System.Diagnostics.EventLogEntryType.Information;
                                                    break;
                                                // A UserPrompt response changes the event kind from
                                                // eDeviceError to ePromptUser. Every other response
                                                // keeps eDeviceError and only changes the log
                                                // severity.
                                                case ModelExtenderPlugin.ResponseType.UserPrompt:
                                                    ElType = PrinterEventArgs.EventType.ePromptUser;
                                                    ErrorType = System.Diagnostics.EventLogEntryType.Information;
                                                    break;

                                                // For an unknown response, the event still goes out
                                                // with the defaults set above: eDeviceError with
                                                // Error severity.
                                                default:
                                                    AppLog.Warning("JobManager:PrinterEventCallback unrecognized error log level using default - {0}", error.Response.ToString());
                                                    break;
                                            }

                                            PrinterEventArgs errArg = new PrinterEventArgs(e.PrinterName, ElType, ErrorType, error.JobNumber, error.UserID, error.DeviceID);
                                            OnJobManagerEvent(Sender, errArg);
                                        }
                                    }
                                }
                            }

                            // The timeout clock restarts each time the status query reports false
                            // in bJobQueueStatus. The loop then times out only after nTimeout
                            // milliseconds in which that flag never came back false.
                            if (false == bJobQueueStatus)
                            {
                                // If the status query failed, bJobQueueStatus still holds whatever
                                // the out parameter was given, so this branch also runs on a
                                // failed query.
                                nTime = System.Environment.TickCount;
                            }

                            // kill some clock cycles
                            System.Threading.Thread.Sleep(nInterval);

                            // rouge app test
                            if ((System.Environment.TickCount - nTime) > nTimeout)
                            {
                                // break out if job is not complete
                                bLoop = false;
                            }

                            // or break out if this printer is no longer monitored
                            if (null == _queryPrinterList.FirstOrDefault(x => x.PrinterName == e.PrinterName))
                            {
                                // break out if we are no longer monitoring this printer
                                bLoop = false;
                            }
                        }

                        // walk list of jobs that might be left over
                        if (null != OnJobManagerEvent)
                        { 
                            // Jobs still tracked when the loop ends are reported as deleted, so
                            // clients are not left with jobs that never finish. This covers the
                            // timeout, shutdown and removal exits, but not the exception path.
                            foreach (JobParam jobParam in deviceState.JobList)
                            {
                                // Notify job manager state change
                                PrinterEventArgs job = new PrinterEventArgs(e.PrinterName, PrinterEventArgs.EventType.eDeleteJob, jobParam.JobNumber, jobParam.UserID);

                                OnJobManagerEvent(Sender, job);
                            }
                        }

                        // Clear the device error list for this printer
                        if (null != mon)
                        {
                            // Errors are cleared once monitoring of this job stops, so DeviceError
                            // lookups return false until the next job is queried.
                            mon.DeviceError.Clear();
                        }
                    }
                    catch (Exception ex)
                    {
                        AppLog.Error("Exception {0}", ex);

                        if (null != OnJobManagerEvent)
                        {
                            PrinterEventArgs exception = new PrinterEventArgs(e.PrinterName, PrinterEventArgs.EventType.eException, System.Diagnostics.EventLogEntryType.Error, ex.Message);
                            OnJobManagerEvent(Sender, exception);
                        }
                    }
                }
            }
            // pass other events
            else if (null != OnJobManagerEvent)
            {
                OnJobManagerEvent(Sender, e);
            }
        }
        #endregion Event handler

        #region Events
        /// <summary>
        /// Publicise the event to the client
        /// </summary>
        public event ChangePrinterEvent OnJobManagerEvent;
        #endregion Events
    }
}
