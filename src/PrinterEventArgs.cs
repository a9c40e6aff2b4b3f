/*
 * Carries one printer notification to event subscribers; each constructor fills a different subset
 * of the properties and leaves the rest at their defaults, null for strings and zero for numbers.
 */
using System;
using System.Diagnostics;

namespace NorviRix
{
    public class PrinterEventArgs : EventArgs
    {
        // enum to distinguish different printer events
        public enum EventType
        {
            eNone = 0,
            eAddPrinter = 1,
            eDeletePrinter = 2,
            eStartJob = 3,
            eDeleteJob = 4,
            eDeviceError = 5,
            eJobStatus = 6,
            ePromptUser = 7,
            eException = -1
        };

        public string DriverName { get; private set; }
        public string PrinterName { get; private set; }
        public EventType PrinterEvent { get; private set; }
        public EventLogEntryType LogLevel { get; private set; }
        public int DeviceID { get; private set; }
        public int JobNumber { get; private set; }
        public string UserID { get; private set; }
        public string EventMsg { get; private set; }

        /// <summary>
        /// Copies the ANSI strings out of unmanaged memory at construction, so these args stay
        /// valid after the notification buffer is freed; a zero pointer yields null.
        /// </summary>
        public PrinterEventArgs (IntPtr pDriverName, IntPtr pPrinterName, EventType ePrinterEvent)
        {
            DriverName = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(pDriverName);
            PrinterName = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(pPrinterName);
            PrinterEvent = ePrinterEvent;
        }

        /// <summary>
        /// The monitor uses this for job start and delete events, which name only the monitored
        /// printer.
        /// </summary>
        public PrinterEventArgs (string strPrinterName, EventType ePrinterEvent)
        {
            PrinterName = strPrinterName;
            PrinterEvent = ePrinterEvent;
        }

        /// <summary>
        /// Adds job identity but leaves LogLevel, DeviceID, DriverName and EventMsg unset.
        /// </summary>
        public PrinterEventArgs (string strPrinterName, EventType ePrinterEvent, int jobNumber, string userID)
        {
            PrinterName = strPrinterName;
            PrinterEvent = ePrinterEvent;
            JobNumber = jobNumber;
            UserID = userID;
        }

        /// <summary>
        /// Also sets LogLevel and DeviceID; DriverName and EventMsg stay null.
        /// </summary>
        public PrinterEventArgs(string strPrinterName, EventType ePrinterEvent, EventLogEntryType eLogLevel, int jobNumber, string userID, int deviceID)
        {
            PrinterName = strPrinterName;
            PrinterEvent = ePrinterEvent;
            LogLevel = eLogLevel;
            JobNumber = jobNumber;
            UserID = userID;
            DeviceID = deviceID;
        }

        /// <summary>
        /// Message form: no job or device fields are set, so JobNumber and DeviceID read 0.
        /// </summary>
        public PrinterEventArgs (string strPrinterName, EventType ePrinterEvent, EventLogEntryType eLogLevel, string strEventMsg) 
        {
            PrinterName = strPrinterName;
            PrinterEvent = ePrinterEvent;
            EventMsg = strEventMsg;
            LogLevel = eLogLevel;
        }
    }
}
