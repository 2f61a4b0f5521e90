using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SolsaRio.Properties;

namespace Galsator.Common.UI
{
    /// <summary>
    /// Shows the user guide (a PDF held in the resources), written to the temp folder first
    /// because the browser control opens files, not byte arrays.
    /// </summary>
    public class frmHelpBrowser : Form
    {
        private WebBrowser webBrowser;

        public frmHelpBrowser()
        {
            InitializeComponent();
            string guide = Path.Combine(Path.GetTempPath(), "GalsatorOfficeLinkGuide.pdf");
            File.WriteAllBytes(guide, Resources.GalsatorOfficeLinkGuide);
            webBrowser.Navigate(guide);
        }

        private void InitializeComponent()
        {
            webBrowser = new WebBrowser();
            SuspendLayout();
            // 
            // webBrowser
            // 
            webBrowser.Dock = DockStyle.Fill;
            webBrowser.Location = new Point(0, 0);
            webBrowser.MinimumSize = new Size(20, 20);
            webBrowser.Name = "webBrowser";
            webBrowser.Size = new Size(900, 700);
            webBrowser.TabIndex = 0;
            // 
            // frmHelpBrowser
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(900, 700);
            Controls.Add(webBrowser);
            Name = "frmHelpBrowser";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Help";
            ResumeLayout(false);
        }
    }
}
