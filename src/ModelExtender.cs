using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using ModelExtenderPlugin;

namespace NorviRix
{
    /// <summary>
    /// The printer models of ELBETO.xml: their status and error texts, the jobs and device errors
    /// of their printers, and each printer's options.
    /// </summary>
    public class ModelExtender
    {
        // ERROR_INSUFFICIENT_BUFFER
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        #region Win32 - job operations

        [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern int OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern int ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool EnumJobs(
            IntPtr hPrinter, UInt32 FirstJob, UInt32 NoJobs, UInt32 Level, IntPtr pJob,
            UInt32 cbBuf, out UInt32 pcbNeeded, out UInt32 pcReturned);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct JOB_INFO_1
        {
            public UInt32 JobId;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String pPrinterName;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String pMachineName;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String pUserName;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String pDocument;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String pDatatype;

            [MarshalAs(UnmanagedType.LPTStr)]
            public String pStatus;

            public UInt32 Status;
            public UInt32 Priority;
            public UInt32 Position;
            public UInt32 TotalPages;
            public UInt32 PagesPrinted;

            // SYSTEMTIME
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public UInt16[] Submitted;
        }
        #endregion Win32 - job operations

        #region Declarations

        /// <summary>
        /// The Model elements of ELBETO.xml
        /// </summary>
        private List<XElement> _models;

        /// <summary>
        /// The models' drivers
        /// </summary>
        public List<string> DriverNames
        {
            get
            {
                return _models.Select(x => (string)x.Attribute("Driver")).ToList();
            }
        }
        #endregion Declarations

        /// ---------------------------------------------------------------------
        /// <summary>
        /// Loads ELBETO.xml from beside the program
        /// </summary>
        public ModelExtender()
        {
            _models = XDocument.Load(Path.Combine(ProgramFolder, "ELBETO.xml")).Root.Elements("Model").ToList();
        }

        #region Member functions

        /// ---------------------------------------------------------------------
        /// <summary>
        /// The Error of the printer's model with that ID: its texts, or false with empty texts
        /// </summary>
        public bool GetErrorString(string printerName, int id, out string desc, out string cause, out string resolve)
        {
            XElement error = FindElement(printerName, "Error", id);
            desc = (string)error?.Attribute("Desc") ?? "";
            cause = (string)error?.Attribute("Cause") ?? "";
            resolve = (string)error?.Attribute("Resolve") ?? "";
            return (null != error);
        }

        /// ---------------------------------------------------------------------
        /// <summary>
        /// The Status of the printer's model with that ID: its text, or false with empty text
        /// </summary>
        public bool GetStatusString(string printerName, int id, out string desc)
        {
            XElement status = FindElement(printerName, "Status", id);
            desc = (string)status?.Attribute("Desc") ?? "";
            return (null != status);
        }

        /// ---------------------------------------------------------------------
        /// <summary>
        /// The printer's jobs, their status less the model's error bits; bJobQueueStatus is true
        /// when the queue holds no job. False when the printer can't be read.
        /// </summary>
        public bool QueryPrinterStatus(string printerName, out bool bJobQueueStatus, out List<JobParam> jobParams)
        {
            int nErrorBits = ModelErrors(printerName).Aggregate(0, (nBits, x) => nBits | (int)x.Attribute("ID"));
            List<JOB_INFO_1> jobs;
            bool bRet = EnumJobInfo(printerName, out jobs);

            jobParams = jobs.Select(x => new JobParam((int)x.JobId, x.pUserName, (int)x.Status & ~nErrorBits, x.pDocument, ResponseType.Success)).ToList();
            bJobQueueStatus = (0 == jobParams.Count);
            return bRet;
        }

        /// ---------------------------------------------------------------------
        /// <summary>
        /// For each job and each model Error whose ID bit is set in the job's status, an error.
        /// False when the printer can't be read.
        /// </summary>
        public bool QueryPrinterError(string printerName, out List<ErrorParam> errorParams)
        {
            List<XElement> errors = ModelErrors(printerName);
            List<JOB_INFO_1> jobs;
            bool bRet = EnumJobInfo(printerName, out jobs);

            errorParams = new List<ErrorParam>();
            foreach (JOB_INFO_1 job in jobs)
            {
                foreach (XElement error in errors.Where(x => 0 != (job.Status & (int)x.Attribute("ID"))))
                {
                    ResponseType eResponse = (ResponseType)Enum.Parse(typeof(ResponseType), (string)error.Attribute("Response"));
                    errorParams.Add(new ErrorParam((int)job.JobId, job.pUserName, (int)error.Attribute("ID"), (string)error.Attribute("Desc"), eResponse));
                }
            }
            return bRet;
        }

        /// ---------------------------------------------------------------------
        /// <summary>
        /// The printer's options from AppConfig; a printer never saved has every option on.
        /// </summary>
        public PrinterOptionGrid GetPrinterOptions(string printerName)
        {
            AppConfig appConfig = AppConfig.GetConfig(false);
            PrinterOptionGrid options = new PrinterOptionGrid();

            foreach (var property in typeof(PrinterOptionGrid).GetProperties())
            {
                string strValue = appConfig.GetOption(printerName + ":" + property.Name);
                property.SetValue(options, (null == strValue) || Convert.ToBoolean(strValue));
            }
            return options;
        }

        /// ---------------------------------------------------------------------
        /// <summary>
        /// Saves the printer's options in AppConfig, one option "printer:property" each.
        /// </summary>
        public void SetPrinterOptions(string printerName, PrinterOptionGrid options)
        {
            AppConfig appConfig = AppConfig.GetConfig(false);

            foreach (var property in typeof(PrinterOptionGrid).GetProperties())
            {
                appConfig.SetOption(printerName + ":" + property.Name, property.GetValue(options).ToString());
            }
            AppConfig.SetConfig(appConfig);
        }

        /// ---------------------------------------------------------------------
        /// <summary>
        /// A message box with the Error's texts; its DialogResult, or -1 when the model has no
        /// such Error.
        /// </summary>
        public int ShowErrorDlg(Control owner, string printerName, int id)
        {
            string strDesc, strCause, strResolve;
            if (!GetErrorString(printerName, id, out strDesc, out strCause, out strResolve))
            {
                return -1;
            }
            return (int)MessageBox.Show(owner, ErrorText(strDesc, strCause, strResolve), printerName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// ---------------------------------------------------------------------
        /// <summary>
        /// An OK/Cancel box with the Error's texts on owner's UI thread; (int)DialogResult.OK when
        /// answered OK, -1 when cancelled or the model has no such Error.
        /// </summary>
        public int PromptUserDlg(Control owner, string printerName, int id)
        {
            string strDesc, strCause, strResolve;
            if (!GetErrorString(printerName, id, out strDesc, out strCause, out strResolve))
            {
                return -1;
            }

            Func<DialogResult> showPrompt = () => MessageBox.Show(owner, ErrorText(strDesc, strCause, strResolve), printerName, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            DialogResult eResult = owner.InvokeRequired ? (DialogResult)owner.Invoke(showPrompt) : showPrompt();
            return (DialogResult.OK == eResult) ? (int)DialogResult.OK : -1;
        }

        /// ---------------------------------------------------------------------
        /// <summary>
        /// Opens the Error's Help topic in the model's HelpFile; nothing when the model has none.
        /// </summary>
        public void ShowHelpTopic(Control owner, string printerName, int id)
        {
            string strHelpFile = (string)FindModel(printerName)?.Attribute("HelpFile");
            if (null != strHelpFile)
            {
                string strTopic = (string)FindElement(printerName, "Error", id)?.Attribute("Help");
                Help.ShowHelp(owner, Path.Combine(ProgramFolder, strHelpFile), HelpNavigator.Topic, strTopic);
            }
        }
        #endregion Member functions

        #region Helpers

        /// <summary>
        /// The folder of the program, which holds ELBETO.xml and the help files
        /// </summary>
        private static string ProgramFolder
        {
            get { return Path.GetDirectoryName(typeof(ModelExtender).Assembly.Location); }
        }

        private static string ErrorText(string strDesc, string strCause, string strResolve)
        {
            return strDesc + "\n\nCause: " + strCause + "\n\nResolution: " + strResolve;
        }

        /// <summary>
        /// The Model of the printer's driver, or null
        /// </summary>
        private XElement FindModel(string printerName)
        {
            string strDriver = PrinterManager.GetDriverName(printerName);
            return _models.FirstOrDefault(x => (string)x.Attribute("Driver") == strDriver);
        }

        /// <summary>
        /// The Status or Error element of the printer's model with that ID, or null
        /// </summary>
        private XElement FindElement(string printerName, string strElement, int id)
        {
            return FindModel(printerName)?.Elements(strElement).FirstOrDefault(x => (int)x.Attribute("ID") == id);
        }

        private List<XElement> ModelErrors(string printerName)
        {
            XElement model = FindModel(printerName);
            return (null == model) ? new List<XElement>() : model.Elements("Error").ToList();
        }

        /// <summary>
        /// The printer's jobs (EnumJobs level 1); false, with none, when the printer can't be read
        /// </summary>
        private static bool EnumJobInfo(string printerName, out List<JOB_INFO_1> jobs)
        {
            bool bRet = false;
            IntPtr hPrinter;
            jobs = new List<JOB_INFO_1>();

            if (0 == OpenPrinter(printerName, out hPrinter, IntPtr.Zero))
            {
                AppLog.Error("ModelExtender.EnumJobInfo - OpenPrinter {0} failed with: {1}", printerName, Marshal.GetLastWin32Error());
                return false;
            }

            UInt32 cbNeeded, nReturned;
            if (EnumJobs(hPrinter, 0, UInt32.MaxValue, 1, IntPtr.Zero, 0, out cbNeeded, out nReturned))
            {
                bRet = true;
            }
            else if (ERROR_INSUFFICIENT_BUFFER == Marshal.GetLastWin32Error())
            {
                IntPtr pBuffer = Marshal.AllocHGlobal((int)cbNeeded);
                if (EnumJobs(hPrinter, 0, UInt32.MaxValue, 1, pBuffer, cbNeeded, out cbNeeded, out nReturned))
                {
                    for (int nJob = 0; nJob < nReturned; nJob++)
                    {
                        IntPtr pJob = IntPtr.Add(pBuffer, nJob * Marshal.SizeOf(typeof(JOB_INFO_1)));
                        jobs.Add((JOB_INFO_1)Marshal.PtrToStructure(pJob, typeof(JOB_INFO_1)));
                    }
                    bRet = true;
                }
                Marshal.FreeHGlobal(pBuffer);
            }

            ClosePrinter(hPrinter);
            return bRet;
        }
        #endregion Helpers
    }
}
