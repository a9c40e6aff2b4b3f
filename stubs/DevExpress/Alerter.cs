// Stand-in for DevExpress's Alerter (DevExpress.XtraBars.Alerter), written from this program's
// callers: desktop alerts as small borderless always-on-top forms near the bottom-right of the
// screen. Also DevExpress.Utils.ImageCollectionStreamer, a type that a resource class names.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraBars.Alerter
{
    /// <summary>
    /// A button on each alert; every alert gets its own copy.
    /// </summary>
    public class AlertButton
    {
        public AlertButton(string strCaption) { Caption = strCaption; }
        public string Caption { get; private set; }
        public bool Down { get; internal set; }
        internal AlertButton Copy() { return (AlertButton)MemberwiseClone(); }
    }

    /// <summary>
    /// A click toggles Down; a pinned alert does not close by itself.
    /// </summary>
    public class AlertPinButton : AlertButton
    {
        public AlertPinButton() : base("Pin") { }
    }

    public class AlertButtonClickEventArgs : EventArgs
    {
        public AlertForm AlertForm { get; internal set; }
        public AlertButton Button { get; internal set; }
    }

    public class AlertClickEventArgs : EventArgs
    {
        public AlertForm AlertForm { get; internal set; }
    }

    /// <summary>
    /// One alert: a caption, a text and a row of buttons.
    /// </summary>
    public class AlertForm : Form
    {
        private Timer _closeTimer = new Timer();
        public List<AlertButton> Buttons { get; private set; }

        internal AlertForm(AlertControl alertControl, string strCaption, string strText, object tag)
        {
            Tag = tag;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            ShowInTaskbar = false;
            BackColor = SystemColors.Info;
            Size = new Size(340, 110);
            Opacity = alertControl.FormOpacity;

            Controls.Add(new Label { Text = strCaption, Location = new Point(8, 6), AutoSize = true, Font = new Font(Font, FontStyle.Bold) });
            Label labelText = new Label { Text = strText, Location = new Point(8, 28), Size = new Size(324, 40), Cursor = Cursors.Hand };
            labelText.Click += (s, e) => alertControl.OnAlertClick(new AlertClickEventArgs { AlertForm = this });
            Controls.Add(labelText);

            Buttons = new List<AlertButton>();
            int nLeft = 8;
            foreach (AlertButton alertButton in alertControl.Buttons)
            {
                AlertButton button = alertButton.Copy();
                Buttons.Add(button);
                ButtonBase control;
                if (button is AlertPinButton)
                {
                    CheckBox checkBox = new CheckBox { Appearance = Appearance.Button, TextAlign = ContentAlignment.MiddleCenter };
                    checkBox.CheckedChanged += (s, e) => button.Down = checkBox.Checked;
                    control = checkBox;
                }
                else
                {
                    control = new Button();
                    control.Click += (s, e) => alertControl.OnButtonClick(new AlertButtonClickEventArgs { AlertForm = this, Button = button });
                }
                control.Text = button.Caption;
                control.Bounds = new Rectangle(nLeft, 74, 76, 26);
                Controls.Add(control);
                nLeft += 80;
            }

            _closeTimer.Interval = Math.Max(1, alertControl.FormDelay);
            _closeTimer.Tick += (s, e) => { if (!Buttons.Exists(b => b.Down)) { Close(); } };
            _closeTimer.Start();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawRectangle(SystemPens.WindowFrame, 0, 0, Width - 1, Height - 1);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _closeTimer.Dispose();
            base.OnFormClosed(e);
        }
    }

    /// <summary>
    /// Shows alerts; AlertFormList is the list of the open ones itself, which a form leaves as
    /// it closes, so it is read on the UI thread or copied.
    /// </summary>
    public class AlertControl : Component
    {
        private List<AlertForm> _forms = new List<AlertForm>();

        public List<AlertButton> Buttons { get; private set; }
        /// <summary>
        /// Milliseconds before an unpinned alert closes.
        /// </summary>
        public int FormDelay { get; set; }
        public double FormOpacity { get; set; }
        public event EventHandler<AlertButtonClickEventArgs> ButtonClick;
        public event EventHandler<AlertClickEventArgs> AlertClick;

        public AlertControl()
        {
            Buttons = new List<AlertButton>();
            FormDelay = 10000;
            FormOpacity = 1.0;
        }

        public List<AlertForm> AlertFormList
        {
            get { return _forms; }
        }

        /// <summary>
        /// Shows an alert above the open ones; call on the UI thread.
        /// </summary>
        public AlertForm Show(string strCaption, string strText, object tag)
        {
            AlertForm alertForm = new AlertForm(this, strCaption, strText, tag);
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            alertForm.Location = new Point(area.Right - alertForm.Width - 8, area.Bottom - (alertForm.Height + 8) * (_forms.Count + 1));
            _forms.Add(alertForm);
            alertForm.FormClosed += (s, e) => { _forms.Remove(alertForm); };
            alertForm.Show();
            return alertForm;
        }

        internal void OnButtonClick(AlertButtonClickEventArgs e)
        {
            if (ButtonClick != null) { ButtonClick(this, e); }
        }

        internal void OnAlertClick(AlertClickEventArgs e)
        {
            if (AlertClick != null) { AlertClick(this, e); }
        }
    }
}

namespace DevExpress.Utils
{
    public class ImageCollectionStreamer
    {
    }
}
