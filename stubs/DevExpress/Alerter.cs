// Stand-in for DevExpress's Alerter (DevExpress.XtraBars.Alerter): skeleton until issue 4.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DevExpress.XtraBars.Alerter
{
    public class AlertButton
    {
        public bool Down { get { throw new NotImplementedException("issue 4"); } }
    }

    public class AlertForm : Form
    {
        public List<AlertButton> Buttons { get { throw new NotImplementedException("issue 4"); } }
    }
}

namespace DevExpress.Utils
{
    public class ImageCollectionStreamer
    {
    }
}
