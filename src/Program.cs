/*
 * Printer Status Monitor.
 *
 * Program.cs:
 *   Applications entry point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using System.ComponentModel;
using aResources = NorviRix.Properties.Resources;
using Microsoft.Win32;
using System.Resources;
using DevExpress.XtraBars.Alerter;
using System.Diagnostics.Eventing.Reader;
using SingleInstance;


namespace NorviRix
{
  /// <summary>
  /// Static hub for the printer event log: entries go either to the Windows event log under this
  /// app's source or to an in-memory list, and the export, import, clear and startup helpers are
  /// also here.
  /// </summary>
  public static class Program
  {

    #region Member Variables
    private static EventLog _eventLog              = new EventLog();
    /// <summary>
    /// In-memory log used when system logging is off for an event. It is shared across threads, so
    /// every access takes a lock on the list itself.
    /// </summary>
    private static List<LogItem> _localEventLog    = new List<LogItem>();
    private static ModelExtender _modelExtender    = new ModelExtender();

    /// <summary>
    /// Argument passed to the elevated relaunch, so Main can tell a self-launched instance from a
    /// user launch.
    /// </summary>
    private static readonly string _cmdLineLaunchInternal      = "LaunchInternal";
    #endregion

    /// ---------------------------------------------------------------------
    /// <summary>
    /// Entry point for the application.
    /// 1. First attempt to create the event-logger.
    /// 2. Acquire the single interlock.  If it's not acquired, exit because
    ///    an instance of the application is already running.
    /// 3. Create the main application objects (e.g. AppManager)
    /// 4. Initialize
    /// 5. Run per Windows ApplicationContext
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      string appName = Assembly.GetExecutingAssembly().GetName().Name;

      /// <summary>
      /// This is the first thing the application do so we can
      /// create the log entries as we go along.
      /// </summary>
      AppLog.Info("The {0} application is running.", appName);

      // Creating an event source needs admin rights the first time. Any failure here ends the app
      // before the tray context starts, because later logging depends on _eventLog.Source being
      // set.
      try
      {
        /// <summary>
        /// Create the Event Log
        /// </summary>
        string EventSource = appName + ":Printer Event";
        if (!EventLog.SourceExists(EventSource))
        {
          // The log is named after the assembly. The source "<app>:Printer Event" is registered
          // into it.
          EventLog.CreateEventSource(EventSource, appName);
        }
        _eventLog.Source = EventSource;
      }
      catch (System.Exception e1)
      {
        Console.WriteLine("{0} Error!: {1}", appName, e1.Message);
        MessageBox.Show(e1.Message);
        return;
      }

      /// Determine if we're launching per admin message from launchOnStartup().
      if ((args.Count() > 0) && (args[0] == _cmdLineLaunchInternal))
      {
        // Read by SingleApplication.Run. Only the first argument is checked, and it must match
        // exactly.
        SingleInstance.SingleApplication.bLaunchInternal = true;
      }

      try
      {
        TaskTrayApplication applicationContext = new TaskTrayApplication(_modelExtender);
        // Blocks until the message loop ends, so Dispose runs only on a normal shutdown. An
        // exception skips it.
        SingleInstance.SingleApplication.Run(applicationContext);
        applicationContext.Dispose();
      }
      catch (System.Exception e2)
      {
        Console.WriteLine("{0} Error!: {1}", appName, e2.Message);
        MessageBox.Show(e2.Message);
      }
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// Write a log entry for an event.
    /// </summary>
    private static void LogSystemEvent(string   printerName, 
                                       int      deviceID, 
                                       string   desc, 
                                       string   cause, 
                                       string   resolve, 
                                       EventLogEntryType eLogType, 
                                       LogItem.LogType eCategory)
    {
      try
      {
        // The message layout "printer \ desc ; cause ; resolve" is parsed back by GetSystemEvents
        // and ReadSystemEventsFromFile. For example, "P1 \ Jam ; Tray 2 ; Open door" splits into a
        // desc, cause and resolve of " Jam ", " Tray 2 " and " Open door". A semicolon inside
        // any part, or " \" inside the printer name, shifts the fields when read back.
        string str = printerName + @" \ " + desc + " ; " + cause + " ; " + resolve;
        // The device ID is stored as the event ID and the LogType as the category number. Readers
        // cast these back, so the enum values must stay stable.
        _eventLog.WriteEntry(str, eLogType, deviceID, (short)eCategory);
      }

      catch (System.Exception e)
      {
        Console.WriteLine("{0}", e.Message);
      }
    }

    /// ---------------------------------------------------------------------
    public static void LogEvent(string   printerName, 
                                int      deviceID, 
                                string   desc, 
                                string   cause, 
                                string   resolve, 
                                EventLogEntryType eLogType, 
                                LogItem.LogType eCategory,
                                bool     bSystemEvent)
    {
      // bSystemEvent comes from the per-printer "log enabled" option. Events that are not logged
      // to the system are still kept locally, so the error dialog can find their text.
      if (bSystemEvent)
      {
        LogSystemEvent(printerName, deviceID, desc, cause, resolve, eLogType, eCategory);
      }

      else
      {
        try
        {
          lock (_localEventLog)
          {
            LogItem logItem = new LogItem(printerName, eLogType, eCategory, deviceID, DateTime.Now, desc, cause, resolve);
            _localEventLog.Add(logItem);
          }
        }
        catch (System.Exception e)
        {
          Console.WriteLine("{0}", e.Message);
        }
      }
    }
    /// ---------------------------------------------------------------------
    /// <summary>
    /// Surrogate for the NotifyArgs.LogItem
    /// </summary>
    public static LogItem GetLocalEvent(string printerName, int deviceID)
    {
      LogItem foundItem = null;

      lock (_localEventLog)
      {
        // Returns the last match, which is the newest entry for that printer and device. The list
        // is never trimmed.
        foundItem = _localEventLog.LastOrDefault(x => (x.PrinterName == printerName && x.DeviceID == deviceID));
      }

      return foundItem;
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    ///  Get the log list given the printer name.
    /// </summary>
    public static List<LogItem> GetSystemEvents(string printerName)
    {
      List<LogItem> logList = new List<LogItem>();
      try
      {
        foreach (EventLogEntry eLogEntry in _eventLog.Entries)
        {
          // Splits once at the " \ " separator written by LogSystemEvent, so a network printer's
          // backslashes stay in its name. Entries from other sources in the same log parse to
          // partial or empty fields rather than failing.
          string[] strMsgArray      = eLogEntry.Message.Split(new string[] { @" \" }, 2, StringSplitOptions.None);
          string strPrinterName     = (strMsgArray.Count() > 0) ? strMsgArray[0] : "";

          string[] strMsgDescArray  = ((strMsgArray.Count() > 1) ? strMsgArray[1] : "").Split(';');
          string strDesc            = (strMsgDescArray.Count() > 0) ? strMsgDescArray[0] : "";
          string strCause           = (strMsgDescArray.Count() > 1) ? strMsgDescArray[1] : "";
          string strResolve         = (strMsgDescArray.Count() > 2) ? strMsgDescArray[2] : "";
          // CategoryNumber holds the LogType written as the category. Values outside the enum are
          // cast without a check.
          LogItem.LogType eLogType  = (LogItem.LogType)eLogEntry.CategoryNumber;

          if (printerName.Length > 0)
          {
            // The whole trimmed name must match. An empty name returns every entry.
            if (strPrinterName.Trim() == printerName)
            {
              logList.Add(new LogItem(strPrinterName.Trim(),
                                      eLogEntry.EntryType,
                                      eLogType,
                                      (int) eLogEntry.InstanceId,
                                      eLogEntry.TimeGenerated,
                                      strDesc, strCause, strResolve)); 
            }
          }
          else
          {
            logList.Add(new LogItem(strPrinterName.Trim(),
                                    eLogEntry.EntryType,
                                    eLogType,
                                    (int)eLogEntry.InstanceId,
                                    eLogEntry.TimeGenerated,
                                    strDesc, strCause, strResolve));
          }
        }
      }
      catch (System.Exception e)
      {
        // A failure partway through returns the entries gathered so far, not an empty list.
        Console.WriteLine("{0}", e.Message);
      }

      return logList;
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// Clear the system event logs.
    /// </summary>
    public static void ClearSystemEventLog()
    {
      // Resolves the log that the source was registered into on the local machine ("."). Clearing
      // it removes every entry in that log, not only this source's.
      string strLogName = EventLog.LogNameFromSourceName(_eventLog.Source, ".");
      try
      {
        using (EventLogSession session = new EventLogSession())
        {
          session.ClearLog(strLogName);
        }
      }
      catch (System.Exception e)
      {
        Console.WriteLine("{0}", e.Message);
      }
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// Save the system events to a file.
    /// </summary>
    public static void WriteSystemEventsToFile(string fileName, string query)
    {
      string strLogName = EventLog.LogNameFromSourceName(_eventLog.Source, ".");
      try
      {
        using (EventLogSession session = new EventLogSession())
        {
          // The query is an XPath event filter. A null or "*" query exports all events. The target
          // file must not already exist.
          session.ExportLogAndMessages(strLogName, PathType.LogName, query, fileName);
        }
      }
      catch (System.Exception e)
      {
        Console.WriteLine("{0}", e.Message);
      }
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// Load the system events from a file.
    /// </summary>
    public static List<LogItem> ReadSystemEventsFromFile(string fileName)
    {
      List<LogItem> logList = new List<LogItem>();
      EventLogReader logReader = null;
      EventRecord eventDesc = null;
      try
      {
        logReader = new EventLogReader(fileName, PathType.FilePath);
        eventDesc = logReader.ReadEvent();

        while (eventDesc != null)
        {
          EventLogRecord eLogEntry = (EventLogRecord)eventDesc;

          // FormatDescription uses the message resources in the file, so it is parsed the same way
          // as a live entry. It can return null, which reads as an empty message.
          string[] strMsgArray = (eLogEntry.FormatDescription() ?? "").Split(new string[] { @" \" }, 2, StringSplitOptions.None);
          string strPrinterName = (strMsgArray.Count() > 0) ? strMsgArray[0] : "";

          string[] strMsgDescArray = ((strMsgArray.Count() > 1) ? strMsgArray[1] : "").Split(';');
          string strDesc = (strMsgDescArray.Count() > 0) ? strMsgDescArray[0] : "";
          string strCause = (strMsgDescArray.Count() > 1) ? strMsgDescArray[1] : "";
          string strResolve = (strMsgDescArray.Count() > 2) ? strMsgDescArray[2] : "";
          // The category is not recovered from the file. It is inferred instead: a non-empty
          // resolve means eError, otherwise eStatus, so ePromptUser entries come back as eError or
          // eStatus.
          LogItem.LogType eLogType = (strResolve.Length > 0) ? LogItem.LogType.eError : LogItem.LogType.eStatus;

          // Verbose, LogAlways and unknown levels stay SuccessAudit. Critical maps to FailureAudit
          // so it still reads as a failure.
          EventLogEntryType eEventLevel = EventLogEntryType.SuccessAudit;
          switch ((StandardEventLevel)eLogEntry.Level)
          {
            case StandardEventLevel.Critical:       eEventLevel = EventLogEntryType.FailureAudit;   break;
            case StandardEventLevel.Error:          eEventLevel = EventLogEntryType.Error;          break;
            case StandardEventLevel.Warning:        eEventLevel = EventLogEntryType.Warning;        break;
            case StandardEventLevel.Informational:  eEventLevel = EventLogEntryType.Information;    break;
            case StandardEventLevel.LogAlways:      break;
            case StandardEventLevel.Verbose:        break;
          }

          logList.Add(new LogItem(strPrinterName.Trim(),
                                  eEventLevel,
                                  eLogType,
                                  eLogEntry.Id,
                                  (DateTime)eLogEntry.TimeCreated,
                                  strDesc, strCause, strResolve));

          eventDesc.Dispose();
          eventDesc = logReader.ReadEvent();
        }
      }
      catch (System.Exception e)
      {
        Console.WriteLine("{0}", e.Message);
      }
      finally
      {
        // The reader and the record in hand hold native event log handles.
        if (null != eventDesc)
        {
          eventDesc.Dispose();
        }
        if (null != logReader)
        {
          logReader.Dispose();
        }
      }

      return logList;
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// Set/remove from the launch on startup.  For now, if this app is
    /// contained in the installer shortcut or not.  Could add Registry option.
    /// </summary>
    public static void SetLaunchOnStartup(bool bEnable)
    {
      try
      {
        string appName = Assembly.GetExecutingAssembly().GetName().Name;
        // Per-user Run key, so no elevation is needed. If OpenSubKey returns null, the
        // NullReferenceException is caught and only written to the console.
        RegistryKey startupKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
        if (bEnable)
        {
          // Stores the full current command line, including any LaunchInternal argument from an
          // elevated launch.
          startupKey.SetValue(appName, Environment.CommandLine);
        }
        else
        {
          // Passing false makes removal a no-op when the value is absent.
          startupKey.DeleteValue(appName, false);
        }
        startupKey.Close();
      }
      catch (System.Exception e)
      {
        Console.WriteLine("{0}", e.Message);
      }
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// Launch UAC/Elevated instance of ourself and exit the calling instance.
    /// </summary>
    public static void LaunchElevatedAndExit()
    {
      ProcessStartInfo processInfo = new ProcessStartInfo();
      processInfo.Verb = "runas";
      processInfo.FileName = Application.ExecutablePath;
      // Marks the new process as a self-launch, so SingleApplication can allow it past the
      // single-instance check.
      processInfo.Arguments = _cmdLineLaunchInternal;
      try
      {
        Process.Start(processInfo);
        // The exit is reached only if the start succeeds. A cancelled UAC prompt throws first and
        // keeps this instance running.
        Application.Exit();
      }
      catch (Win32Exception)
      {
        // This is expected if the user cancels the UAC/Admin attempt.
      }
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// Determine if we're running elevated admin mode.
    /// </summary>
    public static bool IsAdministrator()
    {
      return (new WindowsPrincipal(WindowsIdentity.GetCurrent())).IsInRole(WindowsBuiltInRole.Administrator);
    }

  } // public static class Program
} // namespace NorviRix
