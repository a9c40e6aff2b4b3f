using System;
using System.Timers;
using System.Windows.Forms;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using NorviRix.Src;
using DevExpress.XtraBars.Alerter;
using NorviRix.Properties;

namespace NorviRix
{
  /// <summary>
  /// Tray lifetime owner. It wires PrinterManager events to alerts, logging and MainForm, and runs
  /// two timers: a 1 s icon flash and a 5 s alert sweep.
  /// </summary>
  public class TaskTrayApplication : ApplicationContext
  {
    private NotifyIcon _notifyIcon      = new NotifyIcon();
    /// <summary>
    /// System.Timers.Timer raises Elapsed on thread-pool threads, so both handlers run off the UI
    /// thread.
    /// </summary>
    private System.Timers.Timer _iconTimer            = new System.Timers.Timer();
    private System.Timers.Timer _alertTimer           = new System.Timers.Timer();
    private MainForm _mainForm;
    private PrinterManager _printerManager;
    private AlertUserControl _alertControl = new AlertUserControl();
    private ModelExtender _modelExtender;
    private SynchronizationContext _uiContext;
    private bool _bIconToggle;
    private System.Drawing.Icon _toggleIcon;

    /// ---------------------------------------------------------------------
    /// <summary>
    /// Per IDE/Compiler set the default constructor as private.
    /// </summary>
    private TaskTrayApplication()
    {
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// Constructor sets-up the menu and icon events.
    /// </summary>
    public TaskTrayApplication(ModelExtender ModelExtender)
    {
      _modelExtender = ModelExtender;

      _printerManager = new PrinterManager(ModelExtender);
      if (!_printerManager.Initialize())
      {
        // Ends the process at once if printer setup fails. No tray icon or form has been created
        // yet.
        Environment.Exit(0);
      }

      _mainForm = new MainForm(ModelExtender);

      // PrinterManager.JobManagerCallback -> TaskTray
      _printerManager.PrintJobManager.OnJobManagerEvent += this.JobManagerCallback;

      // Capture the synchronization context for cross-thread alerts/messaging
      _uiContext = SynchronizationContext.Current;

      // PrinterManager.CheckJobEventStatus -> MainForm
      _printerManager.PrintJobManager.OnJobManagerEvent += _mainForm.JobManagerCallback;

      // PrinterManger.DeviceStateChange -> MainForm
      _printerManager.OnPrinterManagerEvent += _mainForm.PrinterManagerCallback;

      /// <summary>
      /// Set-up our notify icon a little
      /// </summary>
      _notifyIcon.Icon              = Resources.AppIcon;
      _notifyIcon.Text              = Resources.MainFormText;
      _notifyIcon.DoubleClick       += notifyIcon__doubleClick;
      _notifyIcon.ContextMenu       = new ContextMenu();
      _notifyIcon.ContextMenu.Popup += notifyIcon_contextPopup;
      _notifyIcon.Visible           = true;

      /// <summary>
      /// Set-up icon/notify polling to detect/raise error conditions.
      /// </summary>
      _iconTimer.Elapsed += notifyIcon_onTimer;
      // The flash toggles once per second, so a full red and normal cycle takes 2 s.
      _iconTimer.Interval = 1000;
      _iconTimer.Enabled = false;

      _alertControl.On_ButtonClick_activeJobs += alertControl_ButtonClick_activeJobs;
      _alertControl.On_ButtonClick_sysLog     += alertControl_ButtonClick_syslog;
      _alertControl.On_ButtonClick_logItem    += alertControl_ButtonClick_logItem;
      _alertControl.On_AlertClick             += alertControl_AlertClick;

      _alertTimer.Elapsed += notifyAlert_onTimer;
      // Every 5 s, unpinned device-error alerts are closed once their error clears or the alert
      // timer stops.
      _alertTimer.Interval = 5000;
      _alertTimer.Enabled = false;
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// Release the notify icon.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        _notifyIcon.Dispose();
      }  
      base.Dispose(disposing);
    }

    /// ---------------------------------------------------------------------
    private void MenuEventHandler_enableLaunchOnStartup(
                                                        object      sender,
                                                        System.EventArgs    e)
    {
      MenuItem menuItem = (MenuItem)sender;
      menuItem.Checked = !menuItem.Checked;

      /// Write the option and the startup entry.
      AppConfig appConfig = AppConfig.GetConfig(false);
      appConfig.SetOption("launchOnStartup", menuItem.Checked.ToString());
      AppConfig.SetConfig(appConfig);
      Program.SetLaunchOnStartup(menuItem.Checked);
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// When the Enable Desktop Alert context menu item is clicked, it has
    /// already be checked, so the config option needs to be written.
    /// </summary>
    private void MenuEventHandler_enableDesktopAlert(
                                        object      sender,
                                        System.EventArgs    e)
    {
      MenuItem menuItem = (MenuItem)sender;
      // The menu is rebuilt on every popup from the config, so the toggle here is written straight
      // to config. The Checked flag is not kept between popups.
      menuItem.Checked = !menuItem.Checked;

      /// Write the option of enabling or disable our alert.
      AppConfig appConfig = AppConfig.GetConfig(false);
      appConfig.SetOption("alertMsgEnable", menuItem.Checked.ToString());
      AppConfig.SetConfig(appConfig);
    }
    private void MenuEventHandler_enableAudibleAlert(
                                    object      sender,
                                    System.EventArgs    e)
    {
      MenuItem menuItem = (MenuItem)sender;
      menuItem.Checked = !menuItem.Checked;

      /// Write the option of enabling or disable our alert.
      AppConfig appConfig = AppConfig.GetConfig(false);
      appConfig.SetOption("alertAudible", menuItem.Checked.ToString());
      AppConfig.SetConfig(appConfig);
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// When the Enable Icon Alert context menu item is clicked, it has already
    /// been checked, so write the state of the config option.
    /// </summary>
    private void MenuEventHandler_enableFlashIcon(
                                      object      sender,
                                      System.EventArgs     e)
    {
      MenuItem menuItem = (MenuItem)sender;
      menuItem.Checked = !menuItem.Checked;

      /// Write the option of enabling or disable our alert.
      AppConfig appConfig = AppConfig.GetConfig(false);
      appConfig.SetOption("alertFlashIcon", menuItem.Checked.ToString());
      AppConfig.SetConfig(appConfig);
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// Hide the config dialog and put us back in the task tray.
    /// </summary>
    private void MenuEventHandler_configExit(
                                object      sender,
                                System.EventArgs    e)
    {
      _mainForm.Hide();
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// Bring the app all the way out of the task tray.
    /// </summary>
    private void MenuEventHandler_stopStatusMonitor(
                                    object      sender,
                                    System.EventArgs    e)
    {
      // The timers' ticks read the printer manager, which is disposed below.
      _iconTimer.Stop();
      _alertTimer.Stop();
      _mainForm.Close();
      _notifyIcon.Visible = false;
      // The printer manager is disposed before the form so callbacks stop before the form they
      // target goes away.
      _printerManager.Dispose();
      _mainForm.Dispose();
      Application.Exit();
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// If the icon image is toggling for an alert, clear it and stop
    /// the timer when the icon is clicked.
    /// </summary>
    private void notifyIcon__doubleClick(
                          object      sender,
                          EventArgs      e)
    {
      // Acknowledges the alert. The flash stops even if errors remain, until the next alert turns
      // it back on.
      _iconTimer.Enabled = false;
      _notifyIcon.Icon = Resources.AppIcon;
      ShowMainForm(null, null);
      _mainForm.ShowSystemLog();
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// This part of the alert toggles the icon image between a modified red
    /// icon image and the normal application icon.
    /// </summary>
    private void notifyIcon_onTimer(
                      object            source, 
                      ElapsedEventArgs  e)
    {
      // The flash alternates on a flag. If there is no _toggleIcon, the icon stays normal.
      if (_bIconToggle)
      {
        _uiContext.Send(_ => { _notifyIcon.Icon = Resources.AppIcon; }, null);
        _bIconToggle = false;
      }
      else
      {
        if (_toggleIcon != null)
        {
          _uiContext.Send(_ => { _notifyIcon.Icon = _toggleIcon; }, null);
          _bIconToggle = true;
        }
      }

      /// Stop the timer when there is no longer any device errors.
      if (_printerManager.PrintJobManager.GetEventCount() == 0)
      {
        _iconTimer.Enabled = false;
        _uiContext.Send(_ => { _notifyIcon.Icon = Resources.AppIcon; }, null);
      }
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// This part of the alert toggles the window display of the alert message
    /// in synchronization with icon event timer.  It's critical that the
    /// desktop alert finalizes prior to the icon change although,
    /// functionally, either could lead the other.
    /// </summary>
    private void notifyAlert_onTimer(
                          object      source, 
                          ElapsedEventArgs   e)
    {
      // The timer is turned off before the sweep. The sweep below then sees it as off and closes
      // every unpinned device-error alert.
      if (_printerManager.PrintJobManager.GetEventCount() == 0)
      {
        _alertTimer.Enabled = false;
      }

      /// Close all desktop messages that are not pinned/sticky!  A copy is
      /// walked, since a closed form leaves the list on the UI thread.
      foreach (AlertForm alertForm in _alertControl.AlertFormList.ToList())
      {
        /// Only close non-pinned alerts.
        bool bPinned = false;
        foreach (AlertButton alertButton in alertForm.Buttons)
        {
          // The pinned state is found through the DevExpress button type's name, because no other
          // marker is used.
          if ("AlertPinButton" == alertButton.GetType().Name)
          {
            if (alertButton.Down) { bPinned = true; }
          }
        }

        if (!bPinned)
        {
          PrinterEventArgs printerArgs = (alertForm.Tag as PrinterEventArgs);
          if ((printerArgs != null) && (PrinterEventArgs.EventType.eDeviceError == printerArgs.PrinterEvent))
          {
            // An alert stays open while the timer runs and the device still reports the error.
            if (!_alertTimer.Enabled || !_printerManager.PrintJobManager.DeviceError(printerArgs.PrinterName, printerArgs.DeviceID))
            {
              // Send blocks this timer thread until the UI thread has closed the form.
              _uiContext.Send(_ => { alertForm.Close(); }, null);
            }
          }
        }
      }
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// Whenever the context menu is open/popup by mouse right-click, set
    /// the config options for the items on the context menu and any other
    /// menus from each-state.
    /// </summary>
    private void notifyIcon_contextPopup(object sender, EventArgs e)
    {
      AppConfig appConfig = AppConfig.GetConfig(false);

      MenuItem menuAlertDesktopMenuItem = new MenuItem(Resources.EnableDesktopAlert, MenuEventHandler_enableDesktopAlert);
      menuAlertDesktopMenuItem.Checked = Convert.ToBoolean(appConfig.GetOption("alertMsgEnable"));

      MenuItem menuAlertIconMenuItem = new MenuItem(Resources.EnableIconAlert, MenuEventHandler_enableFlashIcon);
      menuAlertIconMenuItem.Checked = Convert.ToBoolean(appConfig.GetOption("alertFlashIcon"));

      MenuItem menuAlertAudibleMenuItem = new MenuItem(Resources.EnableAudibleAlert, MenuEventHandler_enableAudibleAlert);
      menuAlertAudibleMenuItem.Checked = Convert.ToBoolean(appConfig.GetOption("alertAudible"));

      MenuItem menuLaunchOnStartupMenuItem = new MenuItem(Resources.EnableLaunchOnStartup, MenuEventHandler_enableLaunchOnStartup);
      menuLaunchOnStartupMenuItem.Checked = Convert.ToBoolean(appConfig.GetOption("launchOnStartup"));

      // Cleared and rebuilt on each popup, so checked states always match the saved config.
      _notifyIcon.ContextMenu.MenuItems.Clear();
      if (!_mainForm.Visible)
      {
        _notifyIcon.ContextMenu.MenuItems.Add(Resources.MainFormText);
        _notifyIcon.ContextMenu.MenuItems.Add("-");
        _notifyIcon.ContextMenu.MenuItems.Add(menuAlertDesktopMenuItem);
        _notifyIcon.ContextMenu.MenuItems.Add(menuAlertIconMenuItem);
        _notifyIcon.ContextMenu.MenuItems.Add(menuAlertAudibleMenuItem);
        _notifyIcon.ContextMenu.MenuItems.Add(menuLaunchOnStartupMenuItem);
        _notifyIcon.ContextMenu.MenuItems.Add(new MenuItem(Resources.Configuration, ShowMainForm));
      }
      else
      {
        _notifyIcon.ContextMenu.MenuItems.Add(new MenuItem(Resources.ExitConfiguration, MenuEventHandler_configExit));
      }

      _notifyIcon.ContextMenu.MenuItems.Add(new MenuItem(Resources.QuitStatusMonitor, MenuEventHandler_stopStatusMonitor));
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// When the user clicks on a desktop message alert, take ownersip to
    /// ensure our app stays open.
    /// </summary>
    private void alertControl_ButtonClick_syslog(object sender, PrinterEventArgs printerArgs)
    {
      ShowMainForm(null, null);
      _mainForm.ShowPrinterLog(printerArgs.PrinterName);
    }
    private void alertControl_ButtonClick_logItem(object sender, PrinterEventArgs printerArgs)
    {
      alertControl_ButtonClick_syslog(sender, printerArgs);

      int ret = _modelExtender.ShowErrorDlg(_mainForm, printerArgs.PrinterName, printerArgs.DeviceID);
      // -1 means the extender showed no dialog. The logged text is shown instead, local entries
      // first, then the system log.
      if (-1 == ret)
      {
        LogItem logItem = Program.GetLocalEvent(printerArgs.PrinterName, printerArgs.DeviceID);
        if (null == logItem)
        {
          logItem = Program.GetSystemEvents(printerArgs.PrinterName).FirstOrDefault(x => (x.DeviceID == printerArgs.DeviceID));
        }
        if (null != logItem)
        {
          LogItemForm logItemForm = new LogItemForm(_modelExtender, printerArgs.DeviceID)
          {
            PrinterName = printerArgs.PrinterName,
            Description = logItem.Description,
            Cause       = logItem.Cause,
            Resolution  = logItem.Resolution
          };

          logItemForm.ShowDialog(_mainForm);
        }
      }
    }
    private void alertControl_ButtonClick_activeJobs(object sender, PrinterEventArgs printerArgs)
    {
      ShowMainForm(null, null);
      _mainForm.ShowActiveJobs(printerArgs.PrinterName);
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// When the user clicks on a Desktop Alert Message, launch the Help.
    /// This is more for testing than a production feature, but will provide
    /// the option of not closing the application when the user clicks issues
    /// the desktop message/alert.
    /// </summary>
    private void alertControl_AlertClick(object sender, PrinterEventArgs printerArgs)
    {
      _modelExtender.ShowHelpTopic(_mainForm, printerArgs.PrinterName, printerArgs.DeviceID);
    }
    /// ---------------------------------------------------------------------
    /// <summary>
    /// Bring the main form into view.
    /// </summary>
    private void ShowMainForm(object sender, EventArgs e)
    {
      if (_mainForm.Visible)
      {
        if (_mainForm.WindowState == FormWindowState.Minimized)
        {
          _mainForm.WindowState = FormWindowState.Normal;
        }
        _mainForm.Focus();
        return;
      }

      _mainForm.Show();
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// Issue the desktop messages for the device.
    /// </summary>
    public void ShowDesktopMessage(PrinterEventArgs printerArgs, string strDesc)
    {
      // Runs on the UI thread and waits for it. Callers from worker threads block until the alert
      // is shown.
      _uiContext.Send(s => 
                      {
                        bool bAlert = true;
                        foreach (AlertForm alertForm in _alertControl.AlertFormList)
                        {
                          PrinterEventArgs printerAlertArgs = (alertForm.Tag as PrinterEventArgs);
                          if ((printerAlertArgs != null) &&
                              (printerArgs.PrinterName == printerAlertArgs.PrinterName) &&
                              (printerArgs.DeviceID == printerAlertArgs.DeviceID))
                          {
                            bAlert = false;
                            break;
                          }
                        }

                        if (bAlert)
                        {
                          AppConfig appConfig = AppConfig.GetConfig(false);
                          _alertControl.Opacity = Convert.ToInt32(appConfig.GetOption("alertMsgOpacity"));
                          _alertControl.Duration = Convert.ToInt32(appConfig.GetOption("alertMsgDuration"));
                          _alertControl.AudibleAlert = Convert.ToBoolean(appConfig.GetOption("alertAudible"));
                          _alertControl.DisplayDesktopMessage(printerArgs, strDesc);
                        }
                      }, null);
    }

    private void JobManagerCallback(object Sender, PrinterEventArgs e)
    {
      string strDesc = "";
      string strCause = "";
      string strResolve = "";
      int iEventStatus = -1;
      LogItem.LogType eLogType = LogItem.LogType.eNone;

      AppConfig appConfig = AppConfig.GetConfig(false);

      if (e.PrinterEvent == PrinterEventArgs.EventType.eDeviceError)
      {
        if (!_modelExtender.GetErrorString(e.PrinterName, e.DeviceID, out strDesc, out strCause, out strResolve))
        {
          AppLog.Error("TaskTrayApplication.JobManagerCallback - GetErrorString() failed for {0}!", e.PrinterName);
        }
        eLogType = LogItem.LogType.eError;
      }

      else if (e.PrinterEvent == PrinterEventArgs.EventType.ePromptUser)
      {
        if (!_modelExtender.GetErrorString(e.PrinterName, e.DeviceID, out strDesc, out strCause, out strResolve))
        {
          AppLog.Error("TaskTrayApplication.JobManagerCallback - GetErrorString()/ePromptUser failed for {0}!", e.PrinterName);
        }

        // This is a blocking dialog. Its result decides below whether an alert is still needed,
        // and -1 means no answer was given.
        iEventStatus = _modelExtender.PromptUserDlg(_mainForm, e.PrinterName, e.DeviceID);
  
        eLogType = LogItem.LogType.ePromptUser;
      }

      else if (e.PrinterEvent == PrinterEventArgs.EventType.eJobStatus)
      {
        if (!_modelExtender.GetStatusString(e.PrinterName, e.DeviceID, out strDesc))
        {
          AppLog.Error("TaskTrayApplication.JobManagerCallback - GetStatusString() failed for {0}!", e.PrinterName);
        }

        eLogType = LogItem.LogType.eStatus;
      }

      // Job status events are neither logged nor alerted. Only device errors and prompts are.
      if ((e.PrinterEvent == PrinterEventArgs.EventType.eDeviceError) ||
          (e.PrinterEvent == PrinterEventArgs.EventType.ePromptUser))
      {
        bool    bLogEnable    = false;
        bool    bAlertEnable  = false;
        PrinterOptionGrid printerOptions = _modelExtender.GetPrinterOptions(e.PrinterName);
        if (e.PrinterEvent == PrinterEventArgs.EventType.ePromptUser)
        {
          /// It's not related to the options... but, better than blank.
          if (printerOptions.LogInformation)
          {
            bLogEnable = true;
          }

          // Alerts for a prompt only if the user did not answer it in the dialog.
          if ((iEventStatus == -1) && (printerOptions.AlertInformation))
          {
            bAlertEnable = true;
          }
        }
        else
        { 
          switch (e.LogLevel)
          {
            case System.Diagnostics.EventLogEntryType.Error:
              if (printerOptions.LogError) { bLogEnable = true; }
              if (printerOptions.AlertError)
              {
                bAlertEnable = true;
                // The last alerting level chosen sets the flash icon for all printers.
                _toggleIcon = System.Drawing.SystemIcons.Exclamation;
              }
            break;

            case System.Diagnostics.EventLogEntryType.Warning:
              if (printerOptions.LogWarning) { bLogEnable = true; }
              if (printerOptions.AlertWarning)
              {
                bAlertEnable = true;
                _toggleIcon = System.Drawing.SystemIcons.Warning;
              }
            break;

            case System.Diagnostics.EventLogEntryType.Information:
              if (printerOptions.LogInformation) { bLogEnable = true; }
              if (printerOptions.AlertInformation)
              {
                bAlertEnable = true;
                _toggleIcon = System.Drawing.SystemIcons.Information;
              }
            break;

            default:
              AppLog.Warning("Unrecognizable EventType({0}) for {1} in log configuration!", e.LogLevel.ToString(), e.PrinterName);
            break;
          }
        }

        // Always called. bLogEnable only picks system versus local logging, so the text stays
        // reachable for the error dialog.
        Program.LogEvent(e.PrinterName, e.DeviceID, strDesc, strCause, strResolve, e.LogLevel, eLogType, bLogEnable);
        if (bAlertEnable)
        {
          bool bAlertMsgEnable = Convert.ToBoolean(appConfig.GetOption("alertMsgEnable"));
          if (bAlertMsgEnable)
          {
            if ((strDesc == null) || (strDesc.Length == 0))
            {
              // Falls back to the device ID so the pop-up is never blank.
              strDesc = Convert.ToString(e.DeviceID);
            }

            ShowDesktopMessage(e, strDesc);
            _alertTimer.Enabled = true;
          }

          if (Convert.ToBoolean(appConfig.GetOption("alertFlashIcon")))
          {
            _iconTimer.Enabled = true;
          }
        }
      }
    }
  }  // public class TaskTrayApplication : ApplicationContext
} // namespace NorviRix
