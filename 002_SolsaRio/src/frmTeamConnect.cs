/*
 * Hosts a web page in an Outlook add-in form whose browser fills the form. On load the title comes
 * from the user's system name and, once the add-in is Ready, the browser opens the URL built for
 * the current project ID, or for null when none is set; navigate reuses that URL builder.
 */
using AddinExpress.OL;
using AddinExpress.ToolbarControls;
using Galsator.Common.Helpers;
using Galsator.Common.Rest.Service;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SolsaRio
{
    public class frmTeamConnect : AddinExpress.OL.ADXOlForm
    {
        public static string projectID = null;
        public static bool refresh = false;

        private IOfficeService officeService;

        private WebBrowser browser;
        private ADXWordControlAdapter adxWordControlAdapter1;
        private IContainer components = null;

        /// <summary>
        /// Chains to the injected constructor with the shared service instance.
        /// </summary>
        public frmTeamConnect() : this(OfficeServiceImpl.GetInstance()) { }

        public frmTeamConnect(IOfficeService officeService)
        {
            InitializeComponent();
            this.officeService = officeService;           
        }

        private void ApplyBranding()
        {
            UserSettings us = UserSettings.getInstance();
            string systemName = us.GetSystemName();
            this.Text = systemName;
        }

        private void frmTeamConnect_Load(object sender, EventArgs e)
        {
            ApplyBranding();
            // In any other add-in state the browser stays blank, though the title is already set.
            if (Global.AddInState == Global.AddinState.Ready)
            {
                if (Integration.currentProjectID != null)
                {
                    navigate(Integration.currentProjectID);
                }
                else
                {
                    string url = Integration.GetInstance().GetTeamConnectURL(null);
                    browser.Navigate(url);
                }
            }
        }

        public void navigate(string projectID)
        {              
            string url = Integration.GetInstance().GetTeamConnectURL(projectID);
            browser.Navigate(url);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing components also releases the adapter, which was created inside that
            // container.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmTeamConnect));
            this.browser = new WebBrowser();
            this.adxWordControlAdapter1 = new ADXWordControlAdapter(this.components);
            this.SuspendLayout();
            // 
            // browser
            // 
            this.browser.Dock = DockStyle.Fill;
            this.browser.Location = new Point(0, 0);
            this.browser.MinimumSize = new Size(20, 20);
            this.browser.Name = "browser";
            this.browser.ScriptErrorsSuppressed = true;
            this.browser.Size = new Size(300, 300);
            this.browser.TabIndex = 0;
            // 
            // frmTeamConnect
            // 
            this.ClientSize = new Size(300, 300);
            this.Controls.Add(this.browser);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Location = new Point(0, 0);
            this.Name = "frmTeamConnect";
            this.Text = "TeamConnect";
            this.Load += new EventHandler(this.frmTeamConnect_Load);
            this.ResumeLayout(false);
        }
    }
}
