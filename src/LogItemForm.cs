using System;
using System.Windows.Forms;

namespace NorviRix
{
  /// <summary>
  /// The details of one log entry, read-only, with its help topic.
  /// </summary>
  public partial class LogItemForm : Form
  {
    private ModelExtender _modelExtender;
    private int _deviceID;

    /// ---------------------------------------------------------------------
    /// <summary>
    /// The device ID picks the help topic of the entry's error.
    /// </summary>
    public LogItemForm(ModelExtender modelExtender, int deviceID)
    {
      InitializeComponent();
      _modelExtender = modelExtender;
      _deviceID = deviceID;
    }

    public string PrinterName { get { return textBoxPrinterName.Text; } set { textBoxPrinterName.Text = value; } }
    public string Description { get { return textBoxDescription.Text; } set { textBoxDescription.Text = value; } }
    public string Cause       { get { return textBoxCause.Text; }       set { textBoxCause.Text = value; } }
    public string Resolution  { get { return textBoxResolution.Text; }  set { textBoxResolution.Text = value; } }

    /// ---------------------------------------------------------------------
    private void buttonHelp_Click(object sender, EventArgs e)
    {
      _modelExtender.ShowHelpTopic(this, PrinterName, _deviceID);
    }
  }
}
