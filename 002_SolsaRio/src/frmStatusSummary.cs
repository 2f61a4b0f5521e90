/*
 * Shows a matter's HTML summary, fetched from the office service, in a WebView2 control, with a
 * button that puts the same summary into a new Outlook mail. Loading the form starts InitWebView.
 * It creates a WebView2 environment with its user data in the temp folder, then shows either the
 * HTML or a fallback message. The mail fetches the summary again rather than reusing what the view
 * shows.
 */
using Galsator.Common.Rest.Model;
using Galsator.Common.Rest.Service;
using Galsator.Common.Utility;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Web.WebView2.Core;
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Application = Microsoft.Office.Interop.Outlook.Application;


namespace SolsaRio
{
    public class frmStatusSummary : System.Windows.Forms.Form
    {

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger
            (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Matter and service come from the constructor; every summary request uses both.
        /// </summary>
        Matter matter;
        IOfficeService officeService;

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Button emailButton;
        private Microsoft.Web.WebView2.WinForms.WebView2 webView;
        private System.ComponentModel.IContainer components = null;

        public frmStatusSummary(Matter matter, IOfficeService officeService)
        {
            this.matter = matter;
            this.officeService = officeService;
            InitializeComponent();
        }

        private async void InitWebView()
        {
            string tempFolderPath = "";
            // The summary is fetched before the environment exists, and an empty string selects
            // the fallback message.
            string htmlContent = officeService.GetSummary(matter);

            tempFolderPath = Path.GetTempPath();
            CoreWebView2EnvironmentOptions options = null;
            // Nothing awaits this method, so a failure here (no WebView2 runtime, or the form closed
            // before the control was ready) is logged instead of escaping on the UI thread.
            try
            {
                // A null browser folder uses the installed WebView2 runtime, and the temp path
                // becomes the user data folder.
                var webView2Environment = await CoreWebView2Environment.CreateAsync(null, tempFolderPath, options);
                await webView.EnsureCoreWebView2Async(webView2Environment);

                if (!htmlContent.Equals(""))
                {
                    // NavigateToString loads the HTML directly, without writing a file.
                    webView.NavigateToString(htmlContent);
                }
                else
                {
                    webView.NavigateToString("<p>Matter Summary cannot be loaded, check logs for more information</p>");
                }
            }
            catch (Exception ex)
            {
                log.Error("Matter Summary cannot be loaded", ex);
            }
        }

        private void StatusSummary_Load(object sender, EventArgs e)
        {
            InitWebView();
        }

        private void sendEmail(object sender, EventArgs e)
        {
            // The mail is shown modally. The cast to _MailItem is needed because MailItem also
            // exposes a Display event, which makes the call ambiguous.
            MailItem mailItem = (MailItem)Integration.Application().CreateItem(OlItemType.olMailItem);
            mailItem.Subject = "Matter Summary";
            string htmlContent = officeService.GetSummary(matter);
            mailItem.HTMLBody = htmlContent;
            ((_MailItem)mailItem).Display(true);
        }

        private void openItem_Click(object sender, EventArgs e)
        {

            string openItemUrl = matter.Url;

            System.Diagnostics.Process.Start(openItemUrl);
        }

        /// <summary>
        /// Any URL with a host opens in the default browser, and the in-control navigation is
        /// cancelled.
        /// </summary>
        private void webBrowser1_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            if (e.Url.Host != "")
            {
                System.Diagnostics.Process.Start(e.Url.AbsoluteUri);
                e.Cancel = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// A fixed 60-pixel top panel holds the email button, and the WebView fills the rest. Load
        /// is wired to StatusSummary_Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.webView = new Microsoft.Web.WebView2.WinForms.WebView2();
            this.panel1 = new System.Windows.Forms.Panel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.emailButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.webView)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // webView
            // 
            this.webView.CreationProperties = null;
            this.webView.DefaultBackgroundColor = System.Drawing.Color.White;
            this.webView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webView.Location = new System.Drawing.Point(0, 0);
            this.webView.Margin = new System.Windows.Forms.Padding(10);
            this.webView.MinimumSize = new System.Drawing.Size(20, 20);
            this.webView.Name = "webView";
            this.webView.Size = new System.Drawing.Size(850, 684);
            this.webView.TabIndex = 0;
            this.webView.ZoomFactor = 1D;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.splitContainer1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(850, 749);
            this.panel1.TabIndex = 2;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.BackColor = System.Drawing.SystemColors.Control;
            this.splitContainer1.Panel1.Controls.Add(this.emailButton);
            this.splitContainer1.Panel1.Margin = new System.Windows.Forms.Padding(5);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.webView);
            this.splitContainer1.Panel2.Margin = new System.Windows.Forms.Padding(5);
            this.splitContainer1.Size = new System.Drawing.Size(850, 749);
            this.splitContainer1.SplitterDistance = 60;
            this.splitContainer1.SplitterWidth = 5;
            this.splitContainer1.TabIndex = 1;
            // 
            // emailButton
            // 
            this.emailButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.emailButton.Location = new System.Drawing.Point(12, 12);
            this.emailButton.Name = "emailButton";
            this.emailButton.Padding = new System.Windows.Forms.Padding(5);
            this.emailButton.Size = new System.Drawing.Size(105, 35);
            this.emailButton.TabIndex = 0;
            this.emailButton.Text = "Send as Email";
            this.emailButton.UseVisualStyleBackColor = true;
            this.emailButton.Click += new System.EventHandler(this.sendEmail);
            // 
            // frmStatusSummary
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(850, 749);
            this.Controls.Add(this.panel1);
            this.Name = "frmStatusSummary";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Matter Summary";
            this.Load += new System.EventHandler(this.StatusSummary_Load);
            ((System.ComponentModel.ISupportInitialize)(this.webView)).EndInit();
            this.panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
