/*
 * Checks that both fields are filled in, posts the credentials as form fields through ApiClient,
 * and sorts the reply by status code. On success the access_token from the JSON body is stored in
 * the shared UserSettings instance and written to disk before the office service receives it. Both
 * buttons set DialogResult before closing, so that property carries the outcome of the dialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using Galsator.Common.Helpers;
using Galsator.Common.Rest.Client;
using Galsator.Common.Rest.Service;
using Newtonsoft.Json.Linq;
using RestSharp;
using SolsaRio.Properties;

namespace Galsator.Common.UI
{
    /// <summary>
    /// Login: the user name and password are exchanged for a bearer token at {Url}/oauth/token
    /// (grant_type=password). The token is saved in UserSettings and handed to the service.
    /// A refused login keeps the dialog open; Cancel leaves the token empty.
    /// </summary>
    public class frmAuthentication : Form
    {
        private IOfficeService officeService;

        private Label lblUserName;
        private TextBox txtUserName;
        private Label lblPassword;
        private TextBox txtPassword;
        private Label lblMessage;
        private Button btnLogin;
        private Button btnCancel;

        public frmAuthentication(IOfficeService officeService)
        {
            this.officeService = officeService;
            InitializeComponent();
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            // The user name is trimmed, so spaces alone count as empty; the password is neither
            // trimmed here nor in the form sent below.
            if (txtUserName.Text.Trim().Length == 0)
            {
                lblMessage.Text = Resources.ValidateUserName;
                return;
            }
            if (txtPassword.Text.Length == 0)
            {
                lblMessage.Text = Resources.ValidateUserPassword;
                return;
            }

            // getInstance(false) returns the cached instance, so the token set below is seen by
            // everything else holding that same object.
            UserSettings settings = UserSettings.getInstance(false);
            Dictionary<string, string> form = new Dictionary<string, string>
            {
                { "grant_type", "password" },
                { "username", txtUserName.Text.Trim() },
                { "password", txtPassword.Text }
            };
            Cursor.Current = Cursors.WaitCursor;
            // No token is sent with this request; the proxy settings apply as for every call.
            IRestResponse response = (IRestResponse)new ApiClient("", "galsator-outlook", settings.Url, settings.proxyParams).CallApi("/oauth/token", Method.POST,
                new Dictionary<string, string>(), null, new Dictionary<string, string>(), form, new Dictionary<string, FileParameter>(), null);
            Cursor.Current = Cursors.Default;

            // Only 200 counts as success; 400 and 401 are taken as wrong credentials, and any
            // other status is logged and gets a general message.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // The token is saved to the settings file first and only then pushed to the
                // service together with the current URL and proxy settings.
                settings.AccessToken = (string)JObject.Parse(response.Content)["access_token"];
                settings.save(true);
                officeService.UpdateSettings(settings.AccessToken, settings.Url, settings.proxyParams);
                DialogResult = DialogResult.OK;
                Close();
            }
            else if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.Unauthorized)
            {
                lblMessage.Text = Resources.InValidCredential;
                // Selecting the old password lets the user retype it at once while the user name
                // stays as entered.
                txtPassword.SelectAll();
                txtPassword.Focus();
            }
            else
            {
                // For a server error the log line reads "Login failed: 500 " followed by the
                // client's error message.
                Global.HandleError("Login failed: " + (int)response.StatusCode + " " + response.ErrorMessage);
                lblMessage.Text = Resources.ValidCredential;
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void InitializeComponent()
        {
            lblUserName = new Label();
            txtUserName = new TextBox();
            lblPassword = new Label();
            txtPassword = new TextBox();
            lblMessage = new Label();
            btnLogin = new Button();
            btnCancel = new Button();
            SuspendLayout();
            // 
            // lblUserName
            // 
            lblUserName.AutoSize = true;
            lblUserName.Location = new Point(12, 15);
            lblUserName.Name = "lblUserName";
            lblUserName.Size = new Size(60, 13);
            lblUserName.TabIndex = 0;
            lblUserName.Text = "User Name";
            // 
            // txtUserName
            // 
            txtUserName.Location = new Point(90, 12);
            txtUserName.Name = "txtUserName";
            txtUserName.Size = new Size(220, 20);
            txtUserName.TabIndex = 1;
            // 
            // lblPassword
            // 
            lblPassword.AutoSize = true;
            lblPassword.Location = new Point(12, 45);
            lblPassword.Name = "lblPassword";
            lblPassword.Size = new Size(53, 13);
            lblPassword.TabIndex = 2;
            lblPassword.Text = "Password";
            // 
            // txtPassword
            // 
            txtPassword.Location = new Point(90, 42);
            txtPassword.Name = "txtPassword";
            txtPassword.PasswordChar = '*';
            txtPassword.Size = new Size(220, 20);
            txtPassword.TabIndex = 3;
            // 
            // lblMessage
            // 
            lblMessage.ForeColor = Color.Red;
            lblMessage.Location = new Point(12, 72);
            lblMessage.Name = "lblMessage";
            lblMessage.Size = new Size(298, 30);
            lblMessage.TabIndex = 4;
            // 
            // btnLogin
            // 
            btnLogin.Location = new Point(154, 108);
            btnLogin.Name = "btnLogin";
            btnLogin.Size = new Size(75, 23);
            btnLogin.TabIndex = 5;
            btnLogin.Text = "Login";
            btnLogin.UseVisualStyleBackColor = true;
            btnLogin.Click += btnLogin_Click;
            // 
            // btnCancel
            // 
            btnCancel.Location = new Point(235, 108);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 23);
            btnCancel.TabIndex = 6;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += btnCancel_Click;
            // 
            // frmAuthentication
            // 
            AcceptButton = btnLogin;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(324, 143);
            Controls.Add(lblUserName);
            Controls.Add(txtUserName);
            Controls.Add(lblPassword);
            Controls.Add(txtPassword);
            Controls.Add(lblMessage);
            Controls.Add(btnLogin);
            Controls.Add(btnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmAuthentication";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Login";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
