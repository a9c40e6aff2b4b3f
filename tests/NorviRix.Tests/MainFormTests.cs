/*
 * Drives MainForm the way a user would while a real PrinterManager feeds it through the same two
 * callbacks. xUnit makes a new instance for each test, so each test gets its own manager and form,
 * but all forms share the one static UI thread. Every reach into a control goes through Ui or Find
 * on that thread, and results come back as plain values such as tree records or row texts. Changes
 * that come from the spooler show up later, so the tests poll them with TestEnv.WaitFor.
 * ClickForFile answers a modal file dialog from the test thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Nodes.Operations;
using Xunit;

namespace NorviRix.Tests
{
    /// <summary>
    /// The configuration window, made and fed by a PrinterManager as TaskTrayApplication joins
    /// them; the windows of all tests live on one UI thread, since Mono's ends badly.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// Started once, when the class is first used, and kept for the whole run; every form is
        /// created through this control's Invoke so that its handle belongs to the UI thread.
        /// </summary>
        private static Control _ui = StartUi();
        private ModelExtender _modelExtender = new ModelExtender();
        private PrinterManager _printerManager;
        private MainForm _form;

        public MainFormTests()
        {
            TestEnv.Init();
            _printerManager = new PrinterManager(_modelExtender);
            // The form is fed only by a manager that started; a failed Initialize fails the test
            // in its constructor.
            Assert.True(_printerManager.Initialize());
            // Because the form is built on the UI thread, the later _form.Invoke calls in Ui run
            // there as well.
            _form = (MainForm)_ui.Invoke((Func<MainForm>)(() => new MainForm(_modelExtender)));
            _printerManager.PrintJobManager.OnJobManagerEvent += _form.JobManagerCallback;
            _printerManager.OnPrinterManagerEvent += _form.PrinterManagerCallback;
            Ui(() => _form.Show());
        }

        /// <summary>
        /// The manager goes first, before the form whose callbacks it raises.
        /// </summary>
        public void Dispose()
        {
            _printerManager.Dispose();
            Ui(() => _form.Dispose());
        }

        /// <summary>
        /// Application.Run with no form keeps a message loop alive on this thread until the process
        /// ends, and IsBackground lets the test run exit without stopping it. WaitOne returns only
        /// after CreateControl has given the control a handle, because Invoke on a control with no
        /// handle throws. STA is the apartment Windows Forms and its dialogs need.
        /// </summary>
        private static Control StartUi()
        {
            Control ui = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread thread = new Thread(() => { ui = new Control(); ui.CreateControl(); ready.Set(); Application.Run(); });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            return ui;
        }

        /// <summary>
        /// Invoke blocks until the delegate has run on the UI thread and hands its result back as
        /// object, which is cast back to T here.
        /// </summary>
        private T Ui<T>(Func<T> func)
        {
            return (T)_form.Invoke(func);
        }

        private void Ui(Action action)
        {
            _form.Invoke(action);
        }

        /// <summary>
        /// searchAllChildren is true, so controls inside panels and tabs are found as well; a name
        /// that matches nothing throws on [0].
        /// </summary>
        private T Find<T>(string name) where T : Control
        {
            return (T)_form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Walks the tree with NodesIterator, so records come parents first, in tree order, the
        /// order the first test compares against.
        /// </summary>
        private List<PrinterNode> TreeRecords()
        {
            return Ui(() =>
            {
                RecordsOperation operation = new RecordsOperation { Tree = Find<TreeList>("treeListPrinters") };
                operation.Tree.NodesIterator.DoOperation(operation);
                return operation.Records;
            });
        }

        /// <summary>
        /// Keeps the tree because a node's record is read through TreeList.GetDataRecordByNode and
        /// not from the node itself.
        /// </summary>
        private class RecordsOperation : TreeListOperation
        {
            public TreeList Tree;
            public List<PrinterNode> Records = new List<PrinterNode>();

            public override void Execute(TreeListNode node)
            {
                Records.Add((PrinterNode)Tree.GetDataRecordByNode(node));
            }
        }

        /// <summary>
        /// One array per row: the item's text first, then each subitem's, so x[2] is the third
        /// column.
        /// </summary>
        private string[][] Rows(string listView)
        {
            return Ui(() => Find<ListView>(listView).Items.Cast<ListViewItem>()
                             .Select(x => x.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToArray());
        }

        private string FocusedPrinter()
        {
            return Ui(() =>
            {
                TreeList tree = Find<TreeList>("treeListPrinters");
                return (tree.FocusedNode == null) ? null : ((PrinterNode)tree.GetDataRecordByNode(tree.FocusedNode)).Name;
            });
        }

        /// <summary>
        /// The new printer reaches the tree only once the manager notices it, so this polls instead
        /// of checking once.
        /// </summary>
        private string AddPrinter()
        {
            string strPrinter = TestEnv.NewPrinterName("Window");
            TestEnv.AddPrinter(strPrinter);
            Assert.True(TestEnv.WaitFor(() => TreeRecords().Any(x => x.Name == strPrinter)));
            return strPrinter;
        }

        /// <summary>
        /// Clicks the button and answers its file dialog with the file, as a user would. The
        /// dialog starts in the test folder: Mono's would start in the last folder of any run.
        /// </summary>
        private void ClickForFile(string button, string fileDialog, string strFile)
        {
            ((FileDialog)typeof(MainForm).GetField(fileDialog, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_form)).InitialDirectory = TestEnv.Root;
            // BeginInvoke and not Invoke: the click opens a modal dialog and does not return until
            // it closes, so Invoke would block the test thread forever.
            _form.BeginInvoke((Action)(() => Find<Button>(button).PerformClick()));
            Form dialog = null;
            // While the modal dialog is open it runs its own message loop on the UI thread, so Ui
            // calls are still served; the dialog is taken to be the open form that is not _form.
            Assert.True(TestEnv.WaitFor(() => (dialog = Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(x => x != _form))) != null));
            _form.BeginInvoke((Action)(() =>
            {
                // The file name is typed into the dialog's first editable (DropDown) combo box,
                // and then its accept button is clicked.
                dialog.Controls.OfType<ComboBox>().First(x => x.DropDownStyle == ComboBoxStyle.DropDown).Text = strFile;
                dialog.AcceptButton.PerformClick();
            }));
            // Waits until the dialog has closed before the caller goes on to check the file or the
            // list.
            Assert.True(TestEnv.WaitFor(() => Ui(() => !dialog.Visible)));
        }

        [Fact]
        public void TreeHoldsEachModelsPrintersAndFollowsAPrinterAdded()
        {
            AddPrinter();

            // Parents come before their children: each model, then its printers.
            List<PrinterNode> records = TreeRecords();
            // The expected order is each driver name followed by that driver's printers: with
            // drivers A and B and printers p1 and p2 under A, it is A, p1, p2, B.
            Assert.Equal(_modelExtender.DriverNames.SelectMany(x => new[] { x }.Concat(PrinterManager.EnumPrinterInstances(x))),
                         records.Select(x => x.Name));
            // IsDriver marks only the model nodes, and those come in DriverNames order.
            Assert.Equal(_modelExtender.DriverNames, records.Where(x => x.IsDriver).Select(x => x.Name));
        }

        [Fact]
        public void PrinterLogFocusesItsNodeAndListsOnlyItsEntries()
        {
            string strPrinter = AddPrinter();
            Program.LogEvent(strPrinter, 64, "Out of cards", "Hopper empty", "Load cards", EventLogEntryType.Warning, LogItem.LogType.eError, true);
            // strPrinter + "0" is a different printer, so its entry must be left out of
            // strPrinter's view.
            Program.LogEvent(strPrinter + "0", 2, "Card jam", "Stuck", "Open", EventLogEntryType.Error, LogItem.LogType.eError, true);

            Ui(() => _form.ShowPrinterLog(strPrinter));
            Assert.Equal(strPrinter, FocusedPrinter());
            Assert.Equal("System Log", Ui(() => Find<TabControl>("tabControl").SelectedTab.Text));
            // Column 2 of the log list holds the printer name, and only strPrinter's single entry
            // is expected.
            Assert.Equal(new[] { strPrinter }, Rows("listViewLog").Select(x => x[2]));

            // The whole log: no printer focused, every printer's entries.
            Ui(() => _form.ShowSystemLog());
            Assert.Null(FocusedPrinter());
            // The row count is compared against the events that Program.GetSystemEvents("")
            // returns.
            Assert.Equal(Program.GetSystemEvents("").Count, Rows("listViewLog").Length);
        }

        [Fact]
        public void SpooledJobComesAndGoesInActiveJobs()
        {
            string strPrinter = AddPrinter();
            Ui(() => _form.ShowActiveJobs(strPrinter));
            Assert.Equal("Active Jobs", Ui(() => Find<TabControl>("tabControl").SelectedTab.Text));

            TestEnv.WriteJob(strPrinter, 7, "alice", "card.prn", 0);
            // A row is job number, user and status text; status 0 shows as Queued.
            Assert.True(TestEnv.WaitFor(() => Rows("listViewJobs").Any(x => x.SequenceEqual(new[] { "7", "alice", "Queued" }))));

            // A new status replaces the row; another printer's job is not listed.
            TestEnv.WriteJob(strPrinter, 7, "alice", "card.prn", 16);
            // Raised directly for another printer (job 8, bob), and the list, which shows
            // strPrinter, must not add it.
            _form.JobManagerCallback(this, new PrinterEventArgs(strPrinter + "0", PrinterEventArgs.EventType.eJobStatus, EventLogEntryType.Information, 8, "bob", 0));
            Assert.True(TestEnv.WaitFor(() => Rows("listViewJobs").Any(x => x[2] == "Printing")));
            // Job 7's new status replaced its row instead of adding a second one, and job 8 is
            // absent.
            Assert.Single(Rows("listViewJobs"));

            TestEnv.RemoveJob(strPrinter, 7);
            Assert.True(TestEnv.WaitFor(() => Rows("listViewJobs").Length == 0));
        }

        [Fact]
        public void OptionChangedInTheGridIsSavedForThatPrinter()
        {
            string strPrinter = AddPrinter();
            // The assignment's value is returned only so that the Func overload of Ui is picked.
            Ui(() => { _form.ShowPrinterLog(strPrinter); return Find<TabControl>("tabControl").SelectedIndex = 0; });

            // A double-click on the value toggles it, as ToggleValue does.
            Ui(() =>
            {
                PropertyGrid grid = Find<PropertyGrid>("propertyGridOptions");
                GridItem item = grid.SelectedGridItem;
                // Climbs to the root so the lookup does not depend on which item happens to be
                // selected.
                while (item.Parent != null) { item = item.Parent; }
                item = item.GridItems["Logging"].GridItems["LogError"];
                // ToggleValue is looked up on the item's runtime type because GridItem does not
                // declare it; its result only makes this a Func for Ui.
                return item.GetType().GetMethod("ToggleValue").Invoke(item, null);
            });

            // The configuration is loaded again, so the asserts read what was saved and not what
            // is held in memory. LogError reads false after the toggle, so it was on before, while
            // LogWarning is untouched.
            AppConfig.GetConfig(true);
            Assert.False(_modelExtender.GetPrinterOptions(strPrinter).LogError);
            Assert.True(_modelExtender.GetPrinterOptions(strPrinter).LogWarning);

            // With no printer selected the grid is empty.
            Ui(() => _form.ShowSystemLog());
            // ShowSystemLog focuses no printer, and the grid then shows no object.
            Assert.Null(Ui(() => Find<PropertyGrid>("propertyGridOptions").SelectedObject));
        }

        [Fact]
        public void ExportThenImportShowsTheSameEntries()
        {
            Program.LogEvent(TestEnv.NewPrinterName("Export"), 2, "Card jam", "Stuck", "Open", EventLogEntryType.Error, LogItem.LogType.eError, true);
            Ui(() => _form.ShowSystemLog());
            string[][] rows = Rows("listViewLog");
            Assert.NotEmpty(rows);

            // A fresh name each run, because ExportLogAndMessages refuses a file that already
            // exists.
            string strFile = Path.Combine(TestEnv.Root, Guid.NewGuid() + ".evtx");
            ClickForFile("buttonExport", "saveFileDialog", strFile);
            Assert.True(File.Exists(strFile));

            // This entry is logged after the export, so rows equal to the earlier ones show that
            // the import reads the file and not the live log.
            Program.LogEvent(TestEnv.NewPrinterName("Export"), 64, "Out of cards", "", "", EventLogEntryType.Warning, LogItem.LogType.eError, true);
            ClickForFile("buttonImport", "openFileDialog", strFile);
            Assert.Equal(rows, Rows("listViewLog"));
        }

        [Fact]
        public void ClearEmptiesTheList()
        {
            Program.LogEvent(TestEnv.NewPrinterName("Clear"), 2, "Card jam", "Stuck", "Open", EventLogEntryType.Error, LogItem.LogType.eError, true);
            Ui(() => _form.ShowSystemLog());
            Assert.NotEmpty(Rows("listViewLog"));

            Ui(() => Find<Button>("buttonClear").PerformClick());
            Assert.Empty(Rows("listViewLog"));
            // The log itself is cleared as well as the list.
            Assert.Empty(Program.GetSystemEvents(""));
        }

        [Fact]
        public void WindowButtonHidesTheWindow()
        {
            // Close leaves the form neither hidden-and-disposed nor visible: it is only hidden.
            Ui(() => _form.Close());
            Assert.False(Ui(() => _form.Visible || _form.IsDisposed));
        }
    }
}
