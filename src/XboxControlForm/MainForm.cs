using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using XboxControl;

namespace XboxControlForm
{
    /// <summary>
    /// Loads Scheme.xml from the program's folder, then polls the pads and runs the scheme about 60
    /// times a second. The title tells whether a controller is connected.
    /// </summary>
    public class MainForm : Form
    {
        private XboxControlSchemes scheme = new XboxControlSchemes();
        private Timer timer = new Timer();

        public MainForm()
        {
            this.Text = "XboxControl";
            this.timer.Interval = 16;
            this.timer.Tick += this.Tick;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(Application.StartupPath, "Scheme.xml"));
            this.scheme.FromXml(doc.DocumentElement);
            this.timer.Start();
        }

        private void Tick(object sender, EventArgs e)
        {
            Input.Update();
            this.scheme.Update();
            this.Text = Input.ControllerConnected() ? "XboxControl: controller connected" : "XboxControl: no controller";
        }
    }
}
