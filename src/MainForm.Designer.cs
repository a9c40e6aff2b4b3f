namespace NorviRix
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.treeListPrinters = new DevExpress.XtraTreeList.TreeList();
            this.splitter = new System.Windows.Forms.Splitter();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageOptions = new System.Windows.Forms.TabPage();
            this.propertyGridOptions = new System.Windows.Forms.PropertyGrid();
            this.tabPageLog = new System.Windows.Forms.TabPage();
            this.listViewLog = new System.Windows.Forms.ListView();
            this.columnHeaderLevel = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderDate = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderPrinter = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderID = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderDescription = new System.Windows.Forms.ColumnHeader();
            this.panelLogButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonClear = new System.Windows.Forms.Button();
            this.buttonExport = new System.Windows.Forms.Button();
            this.buttonImport = new System.Windows.Forms.Button();
            this.tabPageJobs = new System.Windows.Forms.TabPage();
            this.listViewJobs = new System.Windows.Forms.ListView();
            this.columnHeaderJob = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderUser = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderStatus = new System.Windows.Forms.ColumnHeader();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.tabControl.SuspendLayout();
            this.tabPageOptions.SuspendLayout();
            this.tabPageLog.SuspendLayout();
            this.panelLogButtons.SuspendLayout();
            this.tabPageJobs.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeListPrinters
            // 
            this.treeListPrinters.Dock = System.Windows.Forms.DockStyle.Left;
            this.treeListPrinters.Location = new System.Drawing.Point(0, 0);
            this.treeListPrinters.Name = "treeListPrinters";
            this.treeListPrinters.Size = new System.Drawing.Size(220, 401);
            this.treeListPrinters.TabIndex = 0;
            this.treeListPrinters.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.treeListPrinters_FocusedNodeChanged);
            // 
            // splitter
            // 
            this.splitter.Location = new System.Drawing.Point(220, 0);
            this.splitter.Name = "splitter";
            this.splitter.Size = new System.Drawing.Size(4, 401);
            this.splitter.TabIndex = 1;
            this.splitter.TabStop = false;
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPageOptions);
            this.tabControl.Controls.Add(this.tabPageLog);
            this.tabControl.Controls.Add(this.tabPageJobs);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(224, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(560, 401);
            this.tabControl.TabIndex = 2;
            // 
            // tabPageOptions
            // 
            this.tabPageOptions.Controls.Add(this.propertyGridOptions);
            this.tabPageOptions.Name = "tabPageOptions";
            this.tabPageOptions.Text = "Options";
            // 
            // propertyGridOptions
            // 
            this.propertyGridOptions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridOptions.Name = "propertyGridOptions";
            this.propertyGridOptions.TabIndex = 0;
            this.propertyGridOptions.ToolbarVisible = false;
            this.propertyGridOptions.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propertyGridOptions_PropertyValueChanged);
            // 
            // tabPageLog
            // 
            this.tabPageLog.Controls.Add(this.listViewLog);
            this.tabPageLog.Controls.Add(this.panelLogButtons);
            this.tabPageLog.Name = "tabPageLog";
            this.tabPageLog.Text = "System Log";
            // 
            // listViewLog
            // 
            this.listViewLog.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderLevel,
            this.columnHeaderDate,
            this.columnHeaderPrinter,
            this.columnHeaderID,
            this.columnHeaderDescription});
            this.listViewLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewLog.FullRowSelect = true;
            this.listViewLog.MultiSelect = false;
            this.listViewLog.Name = "listViewLog";
            this.listViewLog.TabIndex = 0;
            this.listViewLog.View = System.Windows.Forms.View.Details;
            this.listViewLog.DoubleClick += new System.EventHandler(this.listViewLog_DoubleClick);
            // 
            // columnHeaderLevel
            // 
            this.columnHeaderLevel.Text = "Level";
            this.columnHeaderLevel.Width = 80;
            // 
            // columnHeaderDate
            // 
            this.columnHeaderDate.Text = "Date";
            this.columnHeaderDate.Width = 140;
            // 
            // columnHeaderPrinter
            // 
            this.columnHeaderPrinter.Text = "Printer";
            this.columnHeaderPrinter.Width = 110;
            // 
            // columnHeaderID
            // 
            this.columnHeaderID.Text = "ID";
            this.columnHeaderID.Width = 50;
            // 
            // columnHeaderDescription
            // 
            this.columnHeaderDescription.Text = "Description";
            this.columnHeaderDescription.Width = 160;
            // 
            // panelLogButtons
            // 
            this.panelLogButtons.AutoSize = true;
            this.panelLogButtons.Controls.Add(this.buttonClear);
            this.panelLogButtons.Controls.Add(this.buttonExport);
            this.panelLogButtons.Controls.Add(this.buttonImport);
            this.panelLogButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelLogButtons.Name = "panelLogButtons";
            // 
            // buttonClear
            // 
            this.buttonClear.Name = "buttonClear";
            this.buttonClear.TabIndex = 1;
            this.buttonClear.Text = "Clear";
            this.buttonClear.Click += new System.EventHandler(this.buttonClear_Click);
            // 
            // buttonExport
            // 
            this.buttonExport.Name = "buttonExport";
            this.buttonExport.TabIndex = 2;
            this.buttonExport.Text = "Export";
            this.buttonExport.Click += new System.EventHandler(this.buttonExport_Click);
            // 
            // buttonImport
            // 
            this.buttonImport.Name = "buttonImport";
            this.buttonImport.TabIndex = 3;
            this.buttonImport.Text = "Import";
            this.buttonImport.Click += new System.EventHandler(this.buttonImport_Click);
            // 
            // tabPageJobs
            // 
            this.tabPageJobs.Controls.Add(this.listViewJobs);
            this.tabPageJobs.Name = "tabPageJobs";
            this.tabPageJobs.Text = "Active Jobs";
            // 
            // listViewJobs
            // 
            this.listViewJobs.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderJob,
            this.columnHeaderUser,
            this.columnHeaderStatus});
            this.listViewJobs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewJobs.FullRowSelect = true;
            this.listViewJobs.Name = "listViewJobs";
            this.listViewJobs.TabIndex = 0;
            this.listViewJobs.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderJob
            // 
            this.columnHeaderJob.Text = "Job";
            this.columnHeaderJob.Width = 60;
            // 
            // columnHeaderUser
            // 
            this.columnHeaderUser.Text = "User";
            this.columnHeaderUser.Width = 120;
            // 
            // columnHeaderStatus
            // 
            this.columnHeaderStatus.Text = "Status";
            this.columnHeaderStatus.Width = 200;
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.DefaultExt = "evtx";
            this.saveFileDialog.Filter = "Event log (*.evtx)|*.evtx|All files (*.*)|*.*";
            // 
            // openFileDialog
            // 
            this.openFileDialog.DefaultExt = "evtx";
            this.openFileDialog.Filter = "Event log (*.evtx)|*.evtx|All files (*.*)|*.*";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 401);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.splitter);
            this.Controls.Add(this.treeListPrinters);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Printer Status Monitor";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.VisibleChanged += new System.EventHandler(this.MainForm_VisibleChanged);
            this.tabControl.ResumeLayout(false);
            this.tabPageOptions.ResumeLayout(false);
            this.tabPageLog.ResumeLayout(false);
            this.tabPageLog.PerformLayout();
            this.panelLogButtons.ResumeLayout(false);
            this.tabPageJobs.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraTreeList.TreeList treeListPrinters;
        private System.Windows.Forms.Splitter splitter;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPageOptions;
        private System.Windows.Forms.PropertyGrid propertyGridOptions;
        private System.Windows.Forms.TabPage tabPageLog;
        private System.Windows.Forms.ListView listViewLog;
        private System.Windows.Forms.ColumnHeader columnHeaderLevel;
        private System.Windows.Forms.ColumnHeader columnHeaderDate;
        private System.Windows.Forms.ColumnHeader columnHeaderPrinter;
        private System.Windows.Forms.ColumnHeader columnHeaderID;
        private System.Windows.Forms.ColumnHeader columnHeaderDescription;
        private System.Windows.Forms.FlowLayoutPanel panelLogButtons;
        private System.Windows.Forms.Button buttonClear;
        private System.Windows.Forms.Button buttonExport;
        private System.Windows.Forms.Button buttonImport;
        private System.Windows.Forms.TabPage tabPageJobs;
        private System.Windows.Forms.ListView listViewJobs;
        private System.Windows.Forms.ColumnHeader columnHeaderJob;
        private System.Windows.Forms.ColumnHeader columnHeaderUser;
        private System.Windows.Forms.ColumnHeader columnHeaderStatus;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
    }
}
