using System;
using System.Windows.Forms;

namespace NorviRix
{
    /// <summary>
    /// The details of one log entry: skeleton until issue 5.
    /// </summary>
    public partial class LogItemForm : Form
    {
        public LogItemForm(ModelExtender modelExtender, int deviceID)
        {
        }

        public string PrinterName { get; set; }
        public string Description { get; set; }
        public string Cause { get; set; }
        public string Resolution { get; set; }
    }
}
