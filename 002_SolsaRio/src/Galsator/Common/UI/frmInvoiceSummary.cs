/*
 * Shows one invoice at a time in a WebView2 control, driven by the tree node passed in; the
 * invoice property reads that node's Tag, so replacing invoiceNode is all it takes to switch
 * invoices. Load starts InitWebView, which prepares the browser and then calls showSummary. Every
 * later action returns to showSummary, which sets the title, fetches fresh HTML from the service
 * and resets the Previous and Next buttons. The status buttons call the service for the current
 * invoice, then statusChanged clears the comments, runs the caller's refresh delegate and reloads
 * the page.
 */
using Galsator.Common.Helpers;
using Galsator.Common.Rest.Model;
using Galsator.Common.Rest.Service;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Galsator.Common.UI
{
    /// <summary>
    /// Shows an invoice's summary with Approve, Reject (with the comments typed) and On Hold.
    /// Previous and Next step through the invoice nodes beside it; paging nodes are skipped.
    /// </summary>
    public class frmInvoiceSummary : Form
    {
        /// <summary>
        /// The node now shown; Previous and Next replace it with another entry of siblings.
        /// </summary>
        private TreeNode invoiceNode;
        /// <summary>
        /// The collection the node sits in, which may also hold paging nodes whose Tag is a string
        /// rather than an Invoice.
        /// </summary>
        private TreeNodeCollection siblings;
        private IOfficeService officeService;
        /// <summary>
        /// Supplied by the caller and run after every status change, before the summary is fetched
        /// again.
        /// </summary>
        private Action refresh;

        private Panel topPanel;
        private Button cbPrevious;
        private Button cbNext;
        private Button cbApprove;
        private Button cbReject;
        private Button cbOnHold;
        private Label lblComments;
        private TextBox txtComments;
        private WebView2 webView;

        public frmInvoiceSummary(TreeNode invoiceNode, TreeNodeCollection siblings, IOfficeService officeService, Action refresh)
        {
            this.invoiceNode = invoiceNode;
            this.siblings = siblings;
            this.officeService = officeService;
            this.refresh = refresh;
            InitializeComponent();
        }

        private Invoice invoice
        {
            // The cast expects an Invoice in the Tag; sibling only returns nodes that hold one, so
            // stepping keeps this true.
            get { return (Invoice)invoiceNode.Tag; }
        }

        /// <summary>
        /// As in the matter summary, the browser data folder goes in the temp path and the page is
        /// shown only once the control is ready.
        /// </summary>
        private async void InitWebView()
        {
            // Nothing awaits this method, so a failure here (no WebView2 runtime, or the form closed
            // before the control was ready) is logged instead of escaping on the UI thread.
            try
            {
                CoreWebView2Environment environment = await CoreWebView2Environment.CreateAsync(null, Path.GetTempPath(), null);
                await webView.EnsureCoreWebView2Async(environment);
            }
            catch (Exception ex)
            {
                Global.HandleError(ex);
                return;
            }
            showSummary();
        }

        private void showSummary()
        {
            Text = "Invoice Summary - " + invoice.Name;
            string htmlContent = officeService.GetInvoiceSummary(invoice);
            // A null or empty reply shows a fixed message instead of a blank page.
            webView.NavigateToString(string.IsNullOrEmpty(htmlContent) ? "<p>Invoice Summary cannot be loaded, check logs for more information</p>" : htmlContent);
            // The buttons are enabled from the same search the click handlers use, so a click only
            // happens when sibling has a node to return.
            cbPrevious.Enabled = sibling(-1) != null;
            cbNext.Enabled = sibling(1) != null;
        }

        private TreeNode sibling(int step)
        {
            // Example: siblings are [Invoice A, Invoice B, next paging node] with B at index 1;
            // sibling(1) checks index 2, whose Tag is a string, stops at 3 and returns null, while
            // sibling(-1) returns A at index 0.
            for (int i = siblings.IndexOf(invoiceNode) + step; i >= 0 && i < siblings.Count; i += step)
            {
                if (siblings[i].Tag is Invoice)
                {
                    return siblings[i];
                }
            }
            return null;
        }

        private void cbPrevious_Click(object sender, EventArgs e)
        {
            invoiceNode = sibling(-1);
            showSummary();
        }

        private void cbNext_Click(object sender, EventArgs e)
        {
            invoiceNode = sibling(1);
            showSummary();
        }

        private void cbApprove_Click(object sender, EventArgs e)
        {
            officeService.ApproveInvoice(invoice);
            statusChanged();
        }

        private void cbReject_Click(object sender, EventArgs e)
        {
            // Only Reject sends the typed text; Approve and On Hold leave the box untouched until
            // statusChanged clears it.
            officeService.RejectInvoice(invoice, new RejectionComments { Comments = txtComments.Text });
            statusChanged();
        }

        private void cbOnHold_Click(object sender, EventArgs e)
        {
            officeService.OnHoldInvoice(invoice);
            statusChanged();
        }

        private void statusChanged()
        {
            txtComments.Clear();
            // The caller's refresh runs first; showSummary then asks the service again for the
            // same node, so the page shows the invoice after the change.
            refresh();
            showSummary();
        }

        private void frmInvoiceSummary_Load(object sender, EventArgs e)
        {
            // Browser setup starts on Load; InitWebView is async void, so Load returns before the
            // summary appears.
            InitWebView();
        }

        private void InitializeComponent()
        {
            topPanel = new Panel();
            cbPrevious = new Button();
            cbNext = new Button();
            cbApprove = new Button();
            cbReject = new Button();
            cbOnHold = new Button();
            lblComments = new Label();
            txtComments = new TextBox();
            webView = new WebView2();
            ((System.ComponentModel.ISupportInitialize)webView).BeginInit();
            topPanel.SuspendLayout();
            SuspendLayout();
            // 
            // topPanel
            // 
            topPanel.Controls.Add(cbPrevious);
            topPanel.Controls.Add(cbNext);
            topPanel.Controls.Add(cbApprove);
            topPanel.Controls.Add(cbReject);
            topPanel.Controls.Add(cbOnHold);
            topPanel.Controls.Add(lblComments);
            topPanel.Controls.Add(txtComments);
            topPanel.Dock = DockStyle.Top;
            topPanel.Name = "topPanel";
            topPanel.Size = new Size(850, 75);
            topPanel.TabIndex = 0;
            // 
            // cbPrevious
            // 
            cbPrevious.Location = new Point(12, 12);
            cbPrevious.Name = "cbPrevious";
            cbPrevious.Size = new Size(75, 23);
            cbPrevious.TabIndex = 0;
            cbPrevious.Text = "< Previous";
            cbPrevious.Click += cbPrevious_Click;
            // 
            // cbNext
            // 
            cbNext.Location = new Point(93, 12);
            cbNext.Name = "cbNext";
            cbNext.Size = new Size(75, 23);
            cbNext.TabIndex = 1;
            cbNext.Text = "Next >";
            cbNext.Click += cbNext_Click;
            // 
            // cbApprove
            // 
            cbApprove.Location = new Point(200, 12);
            cbApprove.Name = "cbApprove";
            cbApprove.Size = new Size(75, 23);
            cbApprove.TabIndex = 2;
            cbApprove.Text = "Approve";
            cbApprove.Click += cbApprove_Click;
            // 
            // cbReject
            // 
            cbReject.Location = new Point(281, 12);
            cbReject.Name = "cbReject";
            cbReject.Size = new Size(75, 23);
            cbReject.TabIndex = 3;
            cbReject.Text = "Reject";
            cbReject.Click += cbReject_Click;
            // 
            // cbOnHold
            // 
            cbOnHold.Location = new Point(362, 12);
            cbOnHold.Name = "cbOnHold";
            cbOnHold.Size = new Size(75, 23);
            cbOnHold.TabIndex = 4;
            cbOnHold.Text = "On Hold";
            cbOnHold.Click += cbOnHold_Click;
            // 
            // lblComments
            // 
            lblComments.AutoSize = true;
            lblComments.Location = new Point(12, 47);
            lblComments.Name = "lblComments";
            lblComments.Text = "Rejection comments:";
            // 
            // txtComments
            // 
            txtComments.Location = new Point(130, 44);
            txtComments.Name = "txtComments";
            txtComments.Size = new Size(708, 20);
            txtComments.TabIndex = 5;
            // 
            // webView
            // 
            webView.CreationProperties = null;
            webView.DefaultBackgroundColor = Color.White;
            webView.Dock = DockStyle.Fill;
            webView.Name = "webView";
            webView.TabIndex = 1;
            webView.ZoomFactor = 1D;
            // 
            // frmInvoiceSummary
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(850, 749);
            Controls.Add(webView);
            Controls.Add(topPanel);
            Name = "frmInvoiceSummary";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Invoice Summary";
            Load += frmInvoiceSummary_Load;
            ((System.ComponentModel.ISupportInitialize)webView).EndInit();
            topPanel.ResumeLayout(false);
            topPanel.PerformLayout();
            ResumeLayout(false);
        }
    }
}
