using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using ModelExtenderPlugin;

namespace NorviRix
{
  /// <summary>
  /// The configuration window: the printers of each model, and the selected printer's options,
  /// system log and active jobs.
  /// </summary>
  public partial class MainForm : Form
  {
    #region Member Variables
    private ModelExtender _modelExtender;
    /// <summary>
    /// The selected printer; empty for a model or nothing.
    /// </summary>
    private string _strPrinterName = "";
    /// <summary>
    /// The active jobs of each printer, kept on the UI thread.
    /// </summary>
    private Dictionary<string, List<JobParam>> _jobLists = new Dictionary<string, List<JobParam>>();
    #endregion

    /// ---------------------------------------------------------------------
    /// <summary>
    /// Build the window and its printer tree.
    /// </summary>
    public MainForm(ModelExtender modelExtender)
    {
      InitializeComponent();
      _modelExtender = modelExtender;
      // Callbacks arrive on worker threads, also before the window is shown: the handle is made
      // here so that they can be marshalled to this thread.
      CreateHandle();
      LoadPrinterTree();
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// A job's status or removal: update that printer's active jobs.
    /// </summary>
    public void JobManagerCallback(object sender, PrinterEventArgs e)
    {
      if ((e.PrinterEvent != PrinterEventArgs.EventType.eJobStatus) &&
          (e.PrinterEvent != PrinterEventArgs.EventType.eDeleteJob))
      {
        return;
      }

      string strDesc = "";
      if (e.PrinterEvent == PrinterEventArgs.EventType.eJobStatus)
      {
        _modelExtender.GetStatusString(e.PrinterName, e.DeviceID, out strDesc);
      }

      BeginInvoke((Action)(() =>
      {
        List<JobParam> jobList;
        if (!_jobLists.TryGetValue(e.PrinterName, out jobList))
        {
          jobList = new List<JobParam>();
          _jobLists[e.PrinterName] = jobList;
        }

        // Jobs are equal by number and user, so a new status replaces the old.
        JobParam jobParam = new JobParam(e.JobNumber, e.UserID, e.DeviceID, strDesc, ResponseType.Success);
        jobList.Remove(jobParam);
        if (e.PrinterEvent == PrinterEventArgs.EventType.eJobStatus)
        {
          jobList.Add(jobParam);
        }

        if (e.PrinterName == _strPrinterName)
        {
          LoadActiveJobs();
        }
      }));
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// A printer added or removed: build the tree again.
    /// </summary>
    public void PrinterManagerCallback(object sender, PrinterEventArgs e)
    {
      BeginInvoke((Action)LoadPrinterTree);
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// Show the system log of every printer.
    /// </summary>
    public void ShowSystemLog()
    {
      treeListPrinters.FocusedNode = null;
      tabControl.SelectedTab = tabPageLog;
      LoadSystemLog();
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// Select the printer and show its system log.
    /// </summary>
    public void ShowPrinterLog(string printerName)
    {
      FocusPrinter(printerName);
      tabControl.SelectedTab = tabPageLog;
      LoadSystemLog();
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// Select the printer and show its active jobs.
    /// </summary>
    public void ShowActiveJobs(string printerName)
    {
      FocusPrinter(printerName);
      tabControl.SelectedTab = tabPageJobs;
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// Fill the tree with each model's printers, keeping the selected printer.
    /// </summary>
    private void LoadPrinterTree()
    {
      string strPrinterName = _strPrinterName;
      PrinterTreeList printerTreeList = new PrinterTreeList();
      foreach (string strDriverName in _modelExtender.DriverNames)
      {
        PrinterNode driverNode = new PrinterNode(strDriverName, strDriverName, true);
        foreach (string strName in PrinterManager.EnumPrinterInstances(strDriverName))
        {
          driverNode.TreeList.Add(new PrinterNode(strName, strDriverName, false));
        }
        printerTreeList.Add(driverNode);
      }

      treeListPrinters.DataSource = printerTreeList;
      treeListPrinters.ExpandAll();
      FocusPrinter(strPrinterName);
    }

    /// ---------------------------------------------------------------------
    private void FocusPrinter(string strPrinterName)
    {
      FindNodeOperation findNode = new FindNodeOperation(treeListPrinters, new PrinterNode(strPrinterName, "", false));
      treeListPrinters.NodesIterator.DoOperation(findNode);
      treeListPrinters.FocusedNode = findNode.FoundNode;
    }

    /// ---------------------------------------------------------------------
    private void LoadSystemLog()
    {
      ShowLogItems(Program.GetSystemEvents(_strPrinterName));
    }

    /// ---------------------------------------------------------------------
    private void ShowLogItems(List<LogItem> logItems)
    {
      listViewLog.BeginUpdate();
      listViewLog.Items.Clear();
      foreach (LogItem logItem in logItems)
      {
        ListViewItem listItem = new ListViewItem(new string[] { logItem.Level.ToString(),
                                                                logItem.DateTime.ToString(),
                                                                logItem.PrinterName,
                                                                logItem.DeviceID.ToString(),
                                                                logItem.Description });
        listItem.Tag = logItem;
        listViewLog.Items.Add(listItem);
      }
      listViewLog.EndUpdate();
    }

    /// ---------------------------------------------------------------------
    private void LoadActiveJobs()
    {
      listViewJobs.BeginUpdate();
      listViewJobs.Items.Clear();
      List<JobParam> jobList;
      if (_jobLists.TryGetValue(_strPrinterName, out jobList))
      {
        foreach (JobParam jobParam in jobList)
        {
          listViewJobs.Items.Add(new ListViewItem(new string[] { jobParam.JobNumber.ToString(), jobParam.UserID, jobParam.Desc }));
        }
      }
      listViewJobs.EndUpdate();
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// A printer selected shows its options, log and jobs; a model or nothing shows the whole log.
    /// </summary>
    private void treeListPrinters_FocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
    {
      PrinterNode printerNode = (e.Node == null) ? null : (PrinterNode)treeListPrinters.GetDataRecordByNode(e.Node);
      _strPrinterName = ((printerNode != null) && !printerNode.IsDriver) ? printerNode.Name : "";

      propertyGridOptions.SelectedObject = (_strPrinterName.Length > 0) ? _modelExtender.GetPrinterOptions(_strPrinterName) : null;
      LoadSystemLog();
      LoadActiveJobs();
    }

    /// ---------------------------------------------------------------------
    private void propertyGridOptions_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
    {
      _modelExtender.SetPrinterOptions(_strPrinterName, (PrinterOptionGrid)propertyGridOptions.SelectedObject);
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// Clearing the system log needs an administrator; offer to start again as one.
    /// </summary>
    private void buttonClear_Click(object sender, EventArgs e)
    {
      if (Program.IsAdministrator())
      {
        Program.ClearSystemEventLog();
        LoadSystemLog();
      }
      else if (DialogResult.Yes == MessageBox.Show(this, "Clearing the system log needs administrator rights. Start again as administrator?",
                                                   Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
      {
        Program.LaunchElevatedAndExit();
      }
    }

    /// ---------------------------------------------------------------------
    private void buttonExport_Click(object sender, EventArgs e)
    {
      if (DialogResult.OK == saveFileDialog.ShowDialog(this))
      {
        // The user agreed to replace the file, and the export refuses one that exists.
        File.Delete(saveFileDialog.FileName);
        Program.WriteSystemEventsToFile(saveFileDialog.FileName, "*");
      }
    }

    /// ---------------------------------------------------------------------
    private void buttonImport_Click(object sender, EventArgs e)
    {
      if (DialogResult.OK == openFileDialog.ShowDialog(this))
      {
        ShowLogItems(Program.ReadSystemEventsFromFile(openFileDialog.FileName));
      }
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// Show the details of the log entry.
    /// </summary>
    private void listViewLog_DoubleClick(object sender, EventArgs e)
    {
      if (listViewLog.SelectedItems.Count > 0)
      {
        LogItem logItem = (LogItem)listViewLog.SelectedItems[0].Tag;
        using (LogItemForm logItemForm = new LogItemForm(_modelExtender, logItem.DeviceID))
        {
          logItemForm.PrinterName = logItem.PrinterName;
          logItemForm.Description = logItem.Description;
          logItemForm.Cause       = logItem.Cause;
          logItemForm.Resolution  = logItem.Resolution;
          logItemForm.ShowDialog(this);
        }
      }
    }

    /// ---------------------------------------------------------------------
    private void MainForm_VisibleChanged(object sender, EventArgs e)
    {
      if (Visible)
      {
        LoadSystemLog();
      }
    }

    /// ---------------------------------------------------------------------
    /// <summary>
    /// The window button only hides the window; the tray's Quit disposes it.
    /// </summary>
    private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (e.CloseReason == CloseReason.UserClosing)
      {
        e.Cancel = true;
        Hide();
      }
    }
  }
}
